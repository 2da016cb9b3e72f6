using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Linq;

namespace PRFDB
{
    /// <summary>
    /// User Template class
    /// </summary>
    public class UserTemplate
    {
        /// <summary>
        /// The constructor of UserTemplate.
        /// </summary>
        /// <param name="reqaccid">Requested account id.</param>
        /// <param name="reqname">Requested profile name.</param>
        /// <param name="reqpwd">Requested account password.</param>
        /// <param name="reqpathtoavatar">Path to requested avatar file.</param>
        /// <param name="reqbio">Requested profile bio.</param>
        /// <param name="reqregion">Requested profile region.</param>
        /// <param name="reqlvl">Requested profile level.</param>
        /// <param name="req14h">Requested profile is member of RENVIMEX and allowed to download.</param>
        /// <param name="reqban">Requested profile banned and removed from the game.</param>
        /// <param name="reqelevated">Requested profile elevated status.</param>
        /// <param name="reqapps">Requested list of owned apps so user can access the software.</param>
        /// <param name="reqaward">Requested list of user awards.</param>
        /// <param name="reqfriend">Requested friends list of the profile.</param>
        /// <param name="reqinv">Requested inventory list of the profile.</param>
        public UserTemplate(string reqaccid, string reqname, string reqpwd, string reqpathtoavatar, string reqbio, string reqregion, string reqlvl, bool req14h, bool reqban, bool reqelevated, List<string> reqapps, List<string> reqaward, List<string> reqfriend = null, List<string> reqinv = null)
        {
            AccID = reqaccid;
            Name = reqname;
            Bio = reqbio;
            Level = reqlvl;
            PathToAvatar = reqpathtoavatar;
            Password = reqpwd;
            IsBanned = reqban;
            IsElevated = reqelevated;
            hMember = req14h;
            Region = reqregion;
            // readonly fixes only the references; these lists are the caller's own instances and
            // stay mutable.
            AppsOwned = reqapps;
            Awards = reqaward;
            Friends = reqfriend;
            Inventory = reqinv;
        }

        public readonly string Name;
        public readonly string Bio;
        public readonly string AccID;
        public readonly string FormattedAccID;
        public readonly string PathToAvatar;
        public readonly string Level;
        public readonly string Region;
        public readonly bool hMember;
        
        public readonly bool IsBanned;
        public readonly bool IsInCooldown;
        public readonly bool IsElevated;
        public readonly string ClanTag;
        public readonly float Trust;
        
        public readonly List<string> AppsOwned;
        public readonly List<string> Awards;
        public readonly List<string> Friends;
        public readonly List<string> Inventory;
        
        
        private string Password;
        
        /// <summary>
        /// Function that check if password equals.
        /// </summary>
        /// <param name="pwd">Password variable to check.</param>
        /// <returns>True if password is correct.</returns>
        public bool CheckPassword(string pwd)
        {
            // Ordinal, case-sensitive comparison; a null stored password matches only a null
            // argument.
            return Password == pwd;
        }
        
    }

    /// <summary>
    /// ProfilesDB Class. Load users by each request all the time to prevent hacking the PRFDB variable.
    /// </summary>
    public static class ProfilesDB
    {
        private const string TemplateAvatarPath = @"C:\RENVIMEX\PLATFORM\profiler\resources\hnet\search\dbase\templates\avatars\";
        private const string AvatarDBPath = @"C:\RENVIMEX\PLATFORM\profiler\resources\hnet\search\dbase\avatarsdb\";

        private const string DBPath = @"C:\RENVIMEX\PLATFORM\profiler\config\profiler";
        
        private static List<UserTemplate> UsersList = new List<UserTemplate>();
        
        /// <summary>
        /// Try catch fix.
        /// </summary>
        /// <param name="accid">Account ID.</param>
        /// <param name="pwd">Password to login.</param>
        /// <returns></returns>
        public static UserTemplate TryLogin(string accid, string pwd)
        {
            // Every failure, including a missing or undecryptable database and malformed lines,
            // becomes null.
            try
            {
                return Login(accid, pwd);
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Try to find a user.
        /// </summary>
        /// <param name="accid">Account id of the user to search.</param>
        /// <returns>Usertemplate or null.</returns>
        public static UserTemplate TrySearch(string accid)
        {
            try
            {
                return Search(accid);
            }
            catch (Exception)
            {
                return null;
            }
        }
        
        /// <summary>
        /// Parse the PRFDB variable into a list of usertemplates.
        /// </summary>
        private static List<UserTemplate> ParseDB()
        {
            // A missing database throws here; TryLogin and TrySearch turn that into null.
            if (!File.Exists(DBPath)) throw new Exception("File 'file://profiler/config/reg/profiler' is damaged or missing!");
            var users = new List<UserTemplate>();
            var decrypted = AesEncryption.Decrypt(File.ReadAllText(DBPath));
            // Split the input by \r\n.
            var lines = decrypted.Split(new[] { "\r", "\n", "\r\n", "\n\r" }, StringSplitOptions.RemoveEmptyEntries);
            // With "\r" and "\n" listed first, a CRLF leaves an empty piece between them, which
            // RemoveEmptyEntries drops along with blank lines.
            foreach (var line in lines)
            {
                // Comment markers must be the first characters; an indented "//" or "#" line is
                // parsed as data.
                if (line.StartsWith("//") | line.StartsWith("#")) continue;
                var eachUserData = line.Split(new [] {';'});
                // Fields by index: 0 accid, 1 name, 2 password, 3 bio, 4 level, 5 region, 6
                // avatar, 7 elevated, 8 hMember, 9 banned, 10 apps, 11 awards, 12 friends. A line
                // with fewer than 13 fields throws, flags are true only for exactly "1", and
                // Inventory stays null. Split(',') never yields an empty list: an empty field
                // gives [""], and "a,b" gives ["a","b"].
                users.Add(new UserTemplate(eachUserData[0], eachUserData[1], eachUserData[2], GetAvatarPath(eachUserData[6]), eachUserData[3], eachUserData[5], eachUserData[4], eachUserData[8] == "1", eachUserData[9] == "1", eachUserData[7] == "1",
                    eachUserData[10].Split(',').ToList(), eachUserData[11].Split(',').ToList(), eachUserData[12].Split(',').ToList()));
            }

            return users;
        }

        /// <summary>
        /// Reads and decrypts the whole file on every call, so edits to it take effect at once;
        /// returns null when no line matches.
        /// </summary>
        private static UserTemplate FastGetUser(string accid)
        {
            if (!File.Exists(DBPath)) throw new Exception("File 'file://profiler/config/reg/profiler' is damaged or missing!");
            var decrypted = AesEncryption.Decrypt(File.ReadAllText(DBPath));
            var lines = decrypted.Split(new[] { "\r", "\n", "\r\n", "\n\r" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var line in lines)
            {
                if (line.StartsWith("//") | line.StartsWith("#")) continue;
                // The trailing ";" keeps id "12" from matching a line for "123"; the first
                // matching line wins over later duplicates.
                if (!line.StartsWith(accid + ";")) continue;
                var eachUserData = line.Split(new[] { ';' });
                return new UserTemplate(eachUserData[0], eachUserData[1], eachUserData[2], GetAvatarPath(eachUserData[6]), eachUserData[3], eachUserData[5], eachUserData[4],
                    eachUserData[8] == "1", eachUserData[9] == "1", eachUserData[7] == "1",
                    eachUserData[10].Split(',').ToList(), eachUserData[11].Split(',').ToList(), eachUserData[12].Split(',').ToList());
            }

            return null;
        }

        
        /// <summary>
        /// Gets avatar handler.
        /// </summary>
        /// <param name="input">Input data.</param>
        /// <returns></returns>
        private static string GetAvatarPath(string input)
        {
            var path = "";
            if (input != null)
            {
                    // Replace strips every "@", not just the leading one: "@ab" maps to
                    // AvatarDBPath + "ab.prfav", while "ab" maps to TemplateAvatarPath +
                    // "ab.prfav".
                    if(input.StartsWith("@"))  path = AvatarDBPath + input.Replace("@", "") + ".prfav";
                    else path = TemplateAvatarPath + input + ".prfav";
            }

            return path;
        }
        
        /// <summary>
        /// Function that logins the user.
        /// It actually relies on a FastGetUser function.
        /// Accepts accid and pwd arguments.
        /// Records accid as the logged in user.
        /// Returns UserTemplate type.
        /// Throws an ArgumentException if either user is not presented or password is not correct.
        /// </summary>
        /// <param name="accid">AccID to login.</param>
        /// <param name="pwd">Password to login.</param>
        public static UserTemplate Login(string accid, string pwd)
        {
            var userTemplate = FastGetUser(accid);
            if(userTemplate == null) throw new ArgumentException("Failed to find a user.");
            // Both failures throw the same message, so callers cannot tell an unknown id from a
            // wrong password.
            if (!userTemplate.CheckPassword(pwd)) throw new ArgumentException("Failed to find a user.");
            // Written only after the password check; overwrites any earlier login and is read back
            // by CheckAppIDOwned(appid) and GetLoginedUser.
            File.WriteAllText(@"C:\RENVIMEX\PLATFORM\profiler\config\user", AesEncryption.Encrypt(accid));
            return userTemplate;
        }
        /// <summary>
        /// Function that lookup a user by its acc id.
        /// It actually relies on a FastGetUser function.
        /// Accepts accid argument.
        /// Returns UserTemplate type.
        /// Throws an ArgumentException if either user is not presented.
        /// </summary>
        /// <param name="accid">AccId to search.</param>
        public static UserTemplate Search(string accid)
        {
            var userTemplate = FastGetUser(accid);
            if (userTemplate == null) throw new ArgumentException("Failed to find a user.");
            return userTemplate;
        }
        /// <summary>
        /// Function that determinates if an app id is owned by an accid provided.
        /// </summary>
        /// <param name="accid">AccID to check ownership.</param>
        /// <param name="appid">AppID to check ownership.</param>
        /// <returns></returns>
        public static bool CheckAppIDOwned(string accid, string appid)
        {
            var userTemplate = FastGetUser(accid);
            if (userTemplate == null) return false;
            // An "all" entry grants ownership of every app id.
            if (userTemplate.AppsOwned.Contains("all")) return true;
            return userTemplate.AppsOwned.Contains(appid);
        }
        /// <summary>
        /// Function that determinates if an app id is owned by the logged in user.
        /// Doesn't require account ID; uses logged in user.
        /// </summary>
        /// <param name="appid">AppID to check ownership.</param>
        /// <returns></returns>
        public static bool CheckAppIDOwned(string appid)
        {
            // Throws if no login has been recorded yet, since the user file is read without an
            // existence check.
            var userTemplate = FastGetUser(AesEncryption.Decrypt(File.ReadAllText(@"C:\RENVIMEX\PLATFORM\profiler\config\user")));
            if (userTemplate == null) return false;
            if (userTemplate.AppsOwned.Contains("all")) return true;
            return userTemplate.AppsOwned.Contains(appid);
        }
        /// <summary>
        /// Gets a logged in user profile.
        /// </summary>
        /// <returns>UserTemplate of an account that is logged in.</returns>
        public static UserTemplate GetLoginedUser()
        {
            // Null when the recorded accid is no longer in the database; throws when no login has
            // been recorded.
            return FastGetUser(AesEncryption.Decrypt(File.ReadAllText(@"C:\RENVIMEX\PLATFORM\profiler\config\user")));
        }
    }

    /// <summary>
    /// Encryption Class. Uses AES.
    /// </summary>
    static class AesEncryption
    {
        private static readonly byte[] AesKey = Encoding.UTF8.GetBytes("PLACEHOLDER_KEY!");
        private static readonly byte[] AesIV = Encoding.UTF8.GetBytes("PLACEHOLDER_IV!!");
        
        /// <summary>
        /// Encrypt the plain text.
        /// </summary>
        /// <param name="plainText">String to encrypt.</param>
        public static string Encrypt(string plainText)
        {
            using (var aes = Aes.Create())
            {
                // Encrypt and Decrypt must share this key and IV, or stored files fail to decrypt.
                aes.Key = AesKey;
                aes.IV = AesIV;
                var encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

                using (var ms = new MemoryStream())
                {
                    using (var cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                    using (var sw = new StreamWriter(cs))
                        sw.Write(plainText);

                    // The CryptoStream is disposed before ToArray so its final padded block is
                    // flushed into ms; reading earlier would return truncated ciphertext.
                    return Convert.ToBase64String(ms.ToArray());
                }
            }
        }
        /// <summary>
        /// Decrypt the cipher text.
        /// </summary>
        /// <param name="cipherText">String to decrypt.</param>
        public static string Decrypt(string cipherText)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = AesKey;
                aes.IV = AesIV;
                var decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

                // Non-base64 input throws FormatException; text encrypted under another key
                // usually fails padding with CryptographicException.
                using (var ms = new MemoryStream(Convert.FromBase64String(cipherText)))
                using (var cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                using (var sr = new StreamReader(cs))
                    return sr.ReadToEnd();
            }
        }
    }
}
