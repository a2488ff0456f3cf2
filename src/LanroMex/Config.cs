/*
 * Holds compile-time login settings: the key mixed into the client signature, plus the login and
 * redirect addresses.
 */
namespace LanroMex
{
    internal class Config
    {
        internal const string clientLoginKey = "YOUR_CLIENT_LOGIN_KEY";

        internal const string redirectUri = "http://bridge.example/bridge_sw/sw/login";

        internal const string loginUri = "https://gamesite.swjoy.com/oauth2/YOUR_APP_ID?redirectUri=http://bridge.example/bridge_sw/sw/login"; // shun wang login
    }
}
