/*
 * Parses the login response text into a LoginDataJson. When that result passes its check, this
 * records the logged-in state and the game start arguments in static fields. IsLoggedIn is only
 * ever set to true here, so a later failed parse still returns true after an earlier success.
 */
using System;
using System.Security.Cryptography;

namespace LanroMex
{
    static class LoginManager
    {
        public static string GameStartArgs = "";

        public static bool IsLoggedIn { get; private set; }

        public static bool ParseLoginData(string loginData)
        {
            try
            {
                LoginDataJson data = new LoginDataJson();
                // Braces are removed and the text is split on commas and colons rather than parsed
                // as JSON. A pair whose value holds a colon splits into three pieces and is
                // skipped; a comma inside a value cuts it short.
                loginData = loginData.Replace("{", "");
                loginData = loginData.Replace("}", "");
                string[] pairs = loginData.Split(',');
                foreach (string pair in pairs)
                {
                    string[] keyAndValue = pair.Split(':');
                    if (keyAndValue.Length == 2)
                    {
                        // Quotes and spaces are trimmed from both ends, so "\"userId\": \"42\""
                        // yields key userId and value 42.
                        string key = keyAndValue[0].Trim(new[] {'\"', ' '});
                        string value = keyAndValue[1].Trim(new[] {'\"', ' '});
                        // Unknown keys are ignored, and for a repeated key the last value wins.
                        switch (key)
                        {
                            case "msg":
                                data.msg = value;
                                break;
                            case "bindMobile":
                                data.bindMobile = value;
                                break;
                            case "fcm":
                                data.fcm = value;
                                break;
                            case "code":
                                data.code = value;
                                break;
                            case "cardState":
                                data.cardState = value;
                                break;
                            case "userId":
                                data.userId = value;
                                break;
                            case "swTag":
                                data.swTag = value;
                                break;
                        }
                    }
                }

                if (data.CheckSign())
                {
                    IsLoggedIn = true;
                    GameStartArgs = data.ToString();
                }
            }
            catch (Exception e)
            {
                // Any exception, such as one from a null loginData, is printed, and the previous
                // IsLoggedIn value is returned.
                Console.WriteLine(e.Message);
            }
            return IsLoggedIn;
        }
    }
}
