namespace VeldeFen.Highwater.BattleSystem.Core
{
    public interface IActivate
    {
    }
}
