using System;

namespace VeldeFen.Highwater.BattleSystem
{
    public class BattleManager : BattleControlSystem
    {
        public static event Action<BattleManager> BattleStarted;

        private void Start()
        {
            BattleStarted?.Invoke(this);
            StartHumanTurn();
        }
    }
}
