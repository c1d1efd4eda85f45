namespace VeldeFen.Highwater.UI
{
    public class UIManagerPC : UIManagerBase<UIManagerPC>
    {
    }
}
