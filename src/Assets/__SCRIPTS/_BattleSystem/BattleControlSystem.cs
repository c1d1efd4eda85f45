using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Units;

namespace VeldeFen.Highwater.BattleSystem
{
    public class BattleControlSystem : MonoBehaviour
    {
        private static readonly WaitForSeconds _ENEMY_ACTION_TIME = new WaitForSeconds(1f);

        public event Action<bool, Action> OnPlayerTurnStarted;
        public event Action OnUnitTurnFinished;
        public event Action OnUnitMoveFinished;
        public event Action<bool> OnGameResult;
        public event Action<IUnit, string> OnUnitMove;
        public event Action<IUnit, string> OnUnitDo;
        public event Action<IUnit> OnSkip;
        public event Action<IUnit, AttackItemAction> OnBoosterItemUsed;
        public event Action<IUnit, IActivate> OnPropInteraction;
        public event Action<IUnit, string, string> OnActivate;

        [SerializeField] private string battleName;
        [SerializeField] private string battleVersion;
        [SerializeField] private List<Unit> units;
        [SerializeField] private List<AttackItemAction> items;
        [SerializeField] private List<Prop> props;

        private Unit selectedUnit;
        private string selectedActionName;
        private string selectedMoveType;

        public string SelectedUnitName => selectedUnit.UnitName;
        public TBPlayer.PlayerSelectedAction SelectedPhase { get; private set; }

        public string GetBattleName()
        {
            return battleName;
        }

        public string GetBattleVersion()
        {
            return battleVersion;
        }

        public void SelectUnitByName(string unitName)
        {
            Unit unit = ReadyUnit(unitName);
            if (unit != null)
            {
                Select(unit);
            }
        }

        public void SelectMovePhase()
        {
            SelectedPhase = TBPlayer.PlayerSelectedAction.MOVE;
        }

        public void SelectAttackPhase()
        {
            SelectedPhase = TBPlayer.PlayerSelectedAction.ATTACK;
        }

        public void SelectActionByName(string actionName)
        {
            selectedActionName = actionName;
        }

        public void SelectMoveTypeByName(string moveType)
        {
            selectedMoveType = moveType;
        }

        public void MoveToNode(string node)
        {
            selectedUnit.Node = node;
            OnUnitMove?.Invoke(selectedUnit, node);
            OnUnitMoveFinished?.Invoke();
        }

        public void AttackToNode(string node)
        {
            OnUnitDo?.Invoke(selectedUnit, node);
            Unit target = units.Find(unit => unit.IsEnemy && unit.IsStanding && unit.Node == node);
            if (target != null)
            {
                target.IsStanding = false;
            }
            FinishUnitTurn();
        }

        public void SkipTurn()
        {
            OnSkip?.Invoke(selectedUnit);
            FinishUnitTurn();
        }

        public void ActivateBoosterItem(string itemName)
        {
            AttackItemAction item = items.Find(candidate => candidate.Name == itemName);
            if (item != null)
            {
                items.Remove(item);
                OnBoosterItemUsed?.Invoke(selectedUnit, item);
            }
        }

        public void ActivateProp(string node, string actionName)
        {
            Prop prop = props.Find(candidate => candidate.Node == node);
            if (prop != null)
            {
                OnPropInteraction?.Invoke(selectedUnit, prop);
                OnActivate?.Invoke(selectedUnit, actionName, node);
                FinishUnitTurn();
            }
        }

        protected void StartHumanTurn()
        {
            units.ForEach(unit => unit.HasActed = false);
            Select(ReadyUnit(null));
            OnPlayerTurnStarted?.Invoke(true, null);
        }

        private void FinishUnitTurn()
        {
            selectedUnit.HasActed = true;
            OnUnitTurnFinished?.Invoke();
            if (FirstStanding(true) == null)
            {
                OnGameResult?.Invoke(true);
                return;
            }

            Unit next = ReadyUnit(null);
            if (next != null)
            {
                Select(next);
                return;
            }

            OnPlayerTurnStarted?.Invoke(false, null);
            StartCoroutine(PlayEnemyTurn());
        }

        private IEnumerator PlayEnemyTurn()
        {
            foreach (Unit enemy in units.FindAll(unit => unit.IsEnemy && unit.IsStanding))
            {
                yield return _ENEMY_ACTION_TIME;
                Unit target = FirstStanding(false);
                if (target != null)
                {
                    target.IsStanding = false;
                }
            }

            if (FirstStanding(false) == null)
            {
                OnGameResult?.Invoke(false);
            }
            else
            {
                StartHumanTurn();
            }
        }

        private void Select(Unit unit)
        {
            selectedUnit = unit;
            SelectedPhase = TBPlayer.PlayerSelectedAction.MOVE;
        }

        private Unit ReadyUnit(string unitName)
        {
            return units.Find(unit => !unit.IsEnemy && unit.IsStanding && !unit.HasActed && (unitName == null || unit.UnitName == unitName));
        }

        private Unit FirstStanding(bool isEnemy)
        {
            return units.Find(unit => unit.IsEnemy == isEnemy && unit.IsStanding);
        }
    }
}
