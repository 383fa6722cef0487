/*
 * Persists the signed-in session as one encrypted JSON object in the application setting
 * RalmetoAppSettings. Each save decrypts and parses the whole setting, replaces one key, then
 * re-serializes, encrypts it with TripleDES under a key read from the SecurityKey app setting, and
 * saves. Each load decrypts and parses the setting and reads one key. SaveUserObject and
 * GetUserObject store and read the four session fields through these methods, and
 * ClearIsolatedStorage resets the setting. The text {} passes through Decrypt unchanged, so an
 * empty object reads without decryption.
 */
using DorveDex.Properties;
using DorveDex.DTO;
using System;
using System.Configuration;
using System.Security.Cryptography;
using System.Text;
using DorveDex.Helpers;
using Newtonsoft.Json.Linq;

namespace DorveDex.Utils
{
    class IsolatedStorageUtils
    {
        /// <summary>
        /// Appended to each session key; changing it leaves values saved under the old keys
        /// unread, so saved sessions are lost.
        /// </summary>
        private const string LOCAL_STORAGE_KEY_SUFFIX = "62";
        private const string LOCAL_STORAGE_USERNAME_KEY = "UserName" + LOCAL_STORAGE_KEY_SUFFIX;
        private const string LOCAL_STORAGE_RALMETOURL_KEY = "RalmetoUrl" + LOCAL_STORAGE_KEY_SUFFIX;
        private const string LOCAL_STORAGE_APITOKEN_KEY = "ApiToken" + LOCAL_STORAGE_KEY_SUFFIX;
        private const string LOCAL_STORAGE_USERID_KEY = "UserId" + LOCAL_STORAGE_KEY_SUFFIX;
        private const string SECURITY_KEY_CONFIG_KEY = "SecurityKey";
        private const string EMPTY_JSON_CONTENT = "{}";

        /// <summary>
        /// Despite its name, keyArray holds the UTF-8 plaintext, not key material. With useHashing,
        /// the key text is hashed by MD5 to 16 bytes, a valid TripleDES key length. Without
        /// hashing, the raw UTF-8 bytes must be 16 or 24 long, or setting Key throws.
        /// </summary>
        public static string Encrypt(string toEncrypt, bool useHashing)
        {
            var keyArray = Encoding.UTF8.GetBytes(toEncrypt);
            var settingsReader = new AppSettingsReader();
            var key = (string)settingsReader.GetValue(SECURITY_KEY_CONFIG_KEY, typeof(String));
            byte[] keyBytes;
            if (useHashing)
            {
                var hashMd5 = new MD5CryptoServiceProvider();
                keyBytes = hashMd5.ComputeHash(Encoding.UTF8.GetBytes(key));
                hashMd5.Clear();
            }
            else
            {
                keyBytes = Encoding.UTF8.GetBytes(key);
            }
            var tdes = new TripleDESCryptoServiceProvider();
            tdes.Key = keyBytes;
            // Mode and padding must match Decrypt exactly, or saved data cannot be read back.
            tdes.Mode = CipherMode.ECB;
            tdes.Padding = PaddingMode.PKCS7;

            ICryptoTransform cTransform = tdes.CreateEncryptor();
            byte[] resultArray = cTransform.TransformFinalBlock(keyArray, 0, keyArray.Length);
            tdes.Clear();
            return Convert.ToBase64String(resultArray, 0, resultArray.Length);
        }

        /// <summary>
        /// A null cipherString throws on Equals. Text that is not base64, or that was encrypted
        /// under another key, throws from FromBase64String or TransformFinalBlock. Nothing here
        /// catches these exceptions, so the load and save methods below throw too.
        /// </summary>
        public static string Decrypt(string cipherString, bool useHashing)
        {
            if (!cipherString.Equals(EMPTY_JSON_CONTENT))
            {
                var keyArray = Convert.FromBase64String(cipherString);

                var settingsReader = new AppSettingsReader();
                var key = (string)settingsReader.GetValue(SECURITY_KEY_CONFIG_KEY, typeof(String));
                byte[] keyBytes;
                if (useHashing)
                {
                    var hashMd5 = new MD5CryptoServiceProvider();
                    keyBytes = hashMd5.ComputeHash(Encoding.UTF8.GetBytes(key));

                    hashMd5.Clear();
                }
                else
                {
                    keyBytes = Encoding.UTF8.GetBytes(key);
                }

                var tdes = new TripleDESCryptoServiceProvider();
                tdes.Key = keyBytes;
                tdes.Mode = CipherMode.ECB;
                tdes.Padding = PaddingMode.PKCS7;

                ICryptoTransform cTransform = tdes.CreateDecryptor();
                byte[] resultArray = cTransform.TransformFinalBlock(keyArray, 0, keyArray.Length);
                tdes.Clear();
                return Encoding.UTF8.GetString(resultArray);
            }
            return EMPTY_JSON_CONTENT;
        }

        public static void EncryptAndSaveString(String key, string input)
        {
            // If the decrypted text does not parse, CreateJObjectFromString returns null and the
            // save is skipped without any error.
            JObject oldObject = JsonHelper.CreateJObjectFromString(Decrypt(Settings.Default.RalmetoAppSettings, true));
            if (oldObject != null)
            {
                // The key is removed first because JObject.Add throws on a duplicate property. A
                // null input is stored as JSON null, which ContainsKey treats as absent, so it
                // later loads as the default.
                oldObject.Remove(key);
                oldObject.Add(key, input);
                Settings.Default.RalmetoAppSettings = Encrypt(oldObject.ToString(), true);
                Settings.Default.Save();
            }
        }

        public static String DecryptAndLoadString(String key, String defaultValue)
        {
            JObject oldObject = JsonHelper.CreateJObjectFromString(Decrypt(Settings.Default.RalmetoAppSettings, true));
            if (oldObject != null && JsonHelper.ContainsKey(oldObject, key))
            {
                return JsonHelper.GetStringValue(oldObject, key);
            }
            return defaultValue;
        }

        /// <summary>
        /// Resets every property of Settings.Default to its default value, not just the session
        /// setting.
        /// </summary>
        public static void ClearIsolatedStorage()
        {
            Settings.Default.Reset();
        }

        /// <summary>
        /// Runs four full decrypt, re-encrypt and save cycles, one per field. A null currentUser
        /// throws.
        /// </summary>
        public static void SaveUserObject(UserObject currentUser)
        {
            EncryptAndSaveString(LOCAL_STORAGE_USERNAME_KEY, currentUser.UserName);
            EncryptAndSaveString(LOCAL_STORAGE_RALMETOURL_KEY, currentUser.RalmetoUrl);
            EncryptAndSaveString(LOCAL_STORAGE_APITOKEN_KEY, currentUser.ApiToken);
            EncryptAndSaveString(LOCAL_STORAGE_USERID_KEY, currentUser.UserId);
        }

        /// <summary>
        /// All four fields must load, or the result is null. A UserObject built only from a login
        /// reply has null UserName and RalmetoUrl unless they were set before saving, so it would
        /// not load back.
        /// </summary>
        public static UserObject GetUserObject()
        {
            String userName = DecryptAndLoadString(LOCAL_STORAGE_USERNAME_KEY, null);
            String ralmetoUrl = DecryptAndLoadString(LOCAL_STORAGE_RALMETOURL_KEY, null);
            String apiToken = DecryptAndLoadString(LOCAL_STORAGE_APITOKEN_KEY, null);
            String userId = DecryptAndLoadString(LOCAL_STORAGE_USERID_KEY, null);

            if (userName != null && ralmetoUrl != null && apiToken != null && userId != null)
            {
                return new UserObject { UserName = userName, RalmetoUrl = ralmetoUrl, ApiToken = apiToken, UserId = userId };
            }
            return null;
        }
    }
}
