using System;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.Units
{
    [Serializable]
    public class Unit : IUnit
    {
        [SerializeField] private string unitName;
        [SerializeField] private string node;
        [SerializeField] private bool isEnemy;

        public string UnitName => unitName;
        public string Node { get => node; set => node = value; }
        public bool IsEnemy => isEnemy;
        public bool IsStanding { get; set; } = true;
        public bool HasActed { get; set; }
    }
}
