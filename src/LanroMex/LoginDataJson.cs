/*
 * Holds the fields of a login result and turns a successful one into the game start argument
 * string. That string ends with a signature: the lowercase hex MD5 of userId followed by the
 * configured client key.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace LanroMex
{
    class LoginDataJson
    {
        public string msg = "";
        public string bindMobile = "";
        public string fcm = "false";
        public string code = "-1";
        public string cardState = "0";
        public string userId = "";
        public string swTag = "";

        public override string ToString()
        {
            // ToMD5 already emits lowercase hex via "x2", so ToLower leaves it unchanged. For
            // example, userId 42 hashes the text "42" followed by the key.
            string md5 = ToMD5(Config.clientLoginKey).ToLower();
            return String.Format("userId={0},swTag={1},bindMobile={2},cardState={3},client_sign={4}", userId, swTag, bindMobile, cardState, md5);
        }

        public string ToMD5(string loginkey)
        {
            using (MD5 hash = MD5.Create())
            {
                string keyStr = userId + loginkey;
                // Encoding.Default follows the machine's code page, so a non-ASCII userId can
                // produce different bytes, and a different hash, on other systems.
                byte[] bytes = Encoding.Default.GetBytes(keyStr);
                byte[] bytesMD5 = hash.ComputeHash(bytes);
                StringBuilder builder = new StringBuilder();
                for (int i = 0; i < bytesMD5.Length; ++i)
                {
                    builder.Append(bytesMD5[i].ToString("x2"));
                }
                return builder.ToString();
            }
        }
        
        public bool CheckSign()
        {
            // Accepts only code "0"; the default "-1" fails. The null checks still pass for the
            // empty-string defaults of userId and swTag.
            return code.Equals("0") && userId != null && swTag != null;
        }

        
    }
}
