namespace VeldeFen.Highwater.BattleSystem.Units
{
    public interface IUnit
    {
        string UnitName { get; }
    }
}
