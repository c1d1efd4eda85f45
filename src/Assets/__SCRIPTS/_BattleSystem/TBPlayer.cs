namespace VeldeFen.Highwater.BattleSystem
{
    public class TBPlayer
    {
        public enum PlayerSelectedAction
        {
            MOVE,
            ATTACK
        }
    }
}
