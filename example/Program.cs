/*
 * Writes a three-account profile database, encrypted with AesEncryption, to the path the library
 * reads, then calls each lookup of ProfilesDB and the version check of Profiler and prints the
 * results. Each row holds the semicolon-separated columns named above it, with lists
 * comma-separated. Login must run before GetLoginedUser and the one-argument CheckAppIDOwned,
 * which answer for the last account logged in.
 */
using System;
using System.IO;
using PRFDB.Platform;

namespace PRFDB.Example
{
    /// <summary>
    /// The library's example: writes a profile database as the platform does, then asks each job of it.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // accid;name;password;bio;level;region;avatar;elevated;member;banned;apps;awards;friends
            File.WriteAllText(@"C:\RENVIMEX\PLATFORM\profiler\config\profiler", AesEncryption.Encrypt(
                "1001;Alice;secret;Hello there;12;EU;@alice;1;1;0;app1,app2;gold;1002\r\n" +
                "1002;Bob;hunter2;Just Bob;3;US;default;0;1;0;all;;1001\r\n" +
                "1003;Carol;pass;Banned;1;EU;default;0;0;1;app1;;"));

            // A wrong password makes TryLogin give null, where Login would throw.
            Console.WriteLine("TryLogin(1001, wrong): " + (ProfilesDB.TryLogin("1001", "wrong") == null ? "null" : "profile"));
            var user = ProfilesDB.Login("1001", "secret");
            Console.WriteLine("Login(1001): " + user.Name + ", level " + user.Level + ", " + user.Region + ", avatar " + user.PathToAvatar);
            var found = ProfilesDB.TrySearch("1003");
            Console.WriteLine("TrySearch(1003): " + found.Name + ", banned " + found.IsBanned);
            Console.WriteLine("Search(1002): " + ProfilesDB.Search("1002").Bio);
            // Account 1002 lists all as its apps, so this prints True for an app it never names.
            Console.WriteLine("CheckAppIDOwned(1002, app9): " + ProfilesDB.CheckAppIDOwned("1002", "app9"));
            Console.WriteLine("GetLoginedUser(): " + ProfilesDB.GetLoginedUser().Name);
            Console.WriteLine("CheckAppIDOwned(app2): " + ProfilesDB.CheckAppIDOwned("app2"));
            Console.WriteLine("CheckAppIDOwned(app9): " + ProfilesDB.CheckAppIDOwned("app9"));
            Console.WriteLine("IsSupported(1.21.3.1): " + Profiler.IsSupported("1.21.3.1"));
            Console.WriteLine("IsSupported(1.20.0.0): " + Profiler.IsSupported("1.20.0.0"));
        }
    }
}
