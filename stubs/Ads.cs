// Stand-in for the rewarded-video ad network: an ad is always ready, plays at once and counts as watched.
using System;

namespace Advertising
{
    public static class AdNetwork
    {
        public static bool IsReady()
        {
            return true;
        }

        public static void Show(Action<bool> finished)
        {
            if (finished != null)
                finished(true);
        }
    }
}
