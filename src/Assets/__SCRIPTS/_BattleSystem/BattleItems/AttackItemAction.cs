using System;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    [Serializable]
    public class AttackItemAction
    {
        [SerializeField] private string name;

        public string Name => name;
    }
}
