using System;
using UnityEngine;
using VeldeFen.Highwater.BattleSystem;

namespace VeldeFen.Highwater.UI
{
    public abstract class UIManagerBase<T> : MonoBehaviour
    {
        public static event Action<string> OnActionSelected;
        public static event Action<string> OnMoveTypeSelected;

        [SerializeField] private BattleControlSystem battleSystem;

        public void SelectAction(string actionName)
        {
            battleSystem.SelectActionByName(actionName);
            OnActionSelected?.Invoke(actionName);
        }

        public void SelectMoveType(string moveType)
        {
            battleSystem.SelectMoveTypeByName(moveType);
            OnMoveTypeSelected?.Invoke(moveType);
        }
    }
}
