using GameSparks.Api.Requests;
using GameSparks.Api.Responses;

namespace meldenex.control.platforms
{
    /// <summary>
    /// The phone's side of the login: platform sign-in first, then the game server's
    /// authentication with the signed-in player id.
    /// </summary>
    public class DevicePlatform
    {
        public void Login()
        {
            PlatformServices.SignIn.Authenticate((success, playerId) =>
            {
                if (!success) return;
                new AuthenticationRequest().SetPlayerId(playerId).Send(OnAuthenticated);
            });
        }

        void OnAuthenticated(AuthenticationResponse response)
        {
            if (!response.HasErrors) GameControl.game.GameSparksLoggedIn();
        }

        public void Minimize()
        {
            PlatformServices.Device.Minimize();
        }
    }
}
