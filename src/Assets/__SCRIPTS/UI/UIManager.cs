namespace VeldeFen.Highwater.UI
{
    public class UIManager : UIManagerBase<UIManager>
    {
    }
}
