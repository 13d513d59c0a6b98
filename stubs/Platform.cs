// Stand-in for the phone platform services: sign-in always succeeds, minimizing only records the request.
using System;

namespace PlatformServices
{
    public static class SignIn
    {
        public static void Authenticate(Action<bool, string> done)
        {
            if (done != null)
                done(true, "local-player");
        }
    }

    public static class Device
    {
        public static bool minimizeRequested;

        public static void Minimize()
        {
            minimizeRequested = true;
        }
    }
}
