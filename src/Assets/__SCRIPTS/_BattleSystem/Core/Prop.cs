using System;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.Core
{
    [Serializable]
    public class Prop : IActivate
    {
        [SerializeField] private string node;

        public string Node => node;
    }
}
