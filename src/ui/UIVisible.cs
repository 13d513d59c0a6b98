namespace meldenex.ui
{
    /// <summary>
    /// A panel that stays part of the screen (lists, the create panel, the TV boost badge) but
    /// still opens and closes like a window.
    /// </summary>
    public class UIVisible : UIWindow
    {
    }
}
