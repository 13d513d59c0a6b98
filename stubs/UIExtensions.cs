// Stand-in for Unity UI Extensions' scroll-rect occlusion (hides off-screen rows in Unity; nothing to hide here).
namespace UnityEngine.UI.Extensions
{
    public class UI_ScrollRectOcclusion : MonoBehaviour
    {
        public void Init()
        {
        }
    }
}
