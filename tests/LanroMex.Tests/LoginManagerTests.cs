/*
 * Checks that LoginManager refuses a failing reply (code 1) and an empty string, leaving
 * GameStartArgs empty. It then checks that a code 0 reply is accepted and that userId, swTag,
 * bindMobile, cardState and a client_sign are joined into the start arguments.
 */
using Xunit;

namespace LanroMex.Tests
{
    public class LoginManagerTests
    {
        [Fact]
        public void ParseLoginDataRefusesBadDataThenBuildsTheGameStartArgs()
        {
            Assert.False(LoginManager.ParseLoginData("{\"msg\":\"fail\",\"code\":\"1\",\"userId\":\"10001\",\"swTag\":\"abc\"}"));
            Assert.False(LoginManager.ParseLoginData(""));
            Assert.Equal("", LoginManager.GameStartArgs);

            Assert.True(LoginManager.ParseLoginData("{\"msg\":\"ok\",\"bindMobile\":\"138\",\"fcm\":\"false\",\"code\":\"0\",\"cardState\":\"1\",\"userId\":\"10001\",\"swTag\":\"abc\"}"));
            Assert.Equal("userId=10001,swTag=abc,bindMobile=138,cardState=1,client_sign=c1291418c433086b3faf7a84d0471b4d", LoginManager.GameStartArgs);
        }
    }
}
