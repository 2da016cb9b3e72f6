/*
 * Checks ProfilesDB against a database file that the constructor rewrites before every test, since
 * xUnit builds a new instance of the class per test. The rows cover a normal account, an account
 * whose apps column is all, a row hidden by a leading #, and a header line starting with //. The
 * tests cover column mapping, failed lookups, the login state kept between calls, and a missing
 * database.
 */
using System;
using System.IO;
using Xunit;

namespace PRFDB.Tests
{
    /// <summary>
    /// Tests of ProfilesDB. One class, so its tests never run in parallel over the database file.
    /// </summary>
    public class ProfilesDBTests
    {
        private const string DBPath = @"C:\RENVIMEX\PLATFORM\profiler\config\profiler";
        private const string UserPath = @"C:\RENVIMEX\PLATFORM\profiler\config\user";

        /// <summary>
        /// Writes the encrypted profile database where the library reads it, as the platform does, with no one logged in.
        /// </summary>
        public ProfilesDBTests()
        {
            // Clearing this file leaves no logged-in user from an earlier test, which
            // LoggedInUser_IsTheLastSuccessfulLogin needs.
            File.Delete(UserPath);
            File.WriteAllText(DBPath, AesEncryption.Encrypt(string.Join("\r\n",
                "// accid;name;password;bio;level;region;avatar;elevated;member;banned;apps;awards;friends",
                "1001;Alice;pw1;Hello;12;EU;@alice;0;1;0;app1,app2;gold,silver;1002",
                "1002;Bob;pw2;Hi;3;US;default;0;0;1;all;;1001",
                "#1003;Ghost;pw3;Boo;1;EU;default;0;0;0;app1;;")));
        }

        [Fact]
        public void Login_RightPassword_GivesProfileFromColumns()
        {
            var user = ProfilesDB.Login("1001", "pw1");

            Assert.Equal("1001", user.AccID);
            Assert.Equal("Alice", user.Name);
            Assert.Equal("Hello", user.Bio);
            Assert.Equal("12", user.Level);
            Assert.Equal("EU", user.Region);
            // An avatar value starting with @ becomes a file named after the rest in the avatar
            // folder, while default maps to a template file instead, as the Search test checks.
            Assert.Equal(@"C:\RENVIMEX\PLATFORM\profiler\resources\hnet\search\dbase\avatarsdb\alice.prfav", user.PathToAvatar);
            Assert.False(user.IsElevated);
            Assert.True(user.hMember);
            Assert.False(user.IsBanned);
            Assert.Equal(new[] { "app1", "app2" }, user.AppsOwned);
            Assert.Equal(new[] { "gold", "silver" }, user.Awards);
            Assert.Equal(new[] { "1002" }, user.Friends);
        }

        [Fact]
        public void Login_WrongPasswordOrUnknownAccount_Fails()
        {
            // A wrong password and an unknown account throw the same exception type, so a caller
            // cannot tell them apart by it.
            Assert.Throws<ArgumentException>(() => ProfilesDB.Login("1001", "pw2"));
            Assert.Throws<ArgumentException>(() => ProfilesDB.Login("9999", "pw1"));
            Assert.Null(ProfilesDB.TryLogin("1001", "pw2"));
            Assert.Null(ProfilesDB.TryLogin("9999", "pw1"));
        }

        [Fact]
        public void Search_MatchesExactAccountIdAndSkipsComments()
        {
            var user = ProfilesDB.Search("1002");

            Assert.Equal("Bob", user.Name);
            Assert.Equal(@"C:\RENVIMEX\PLATFORM\profiler\resources\hnet\search\dbase\templates\avatars\default.prfav", user.PathToAvatar);
            Assert.True(user.IsBanned);
            Assert.False(user.hMember);
            // Searching for a prefix of 1001 and 1002 shows that IDs match only whole, and the
            // #1003 search shows the hidden row is not found by its raw text either.
            Assert.Throws<ArgumentException>(() => ProfilesDB.Search("100"));
            Assert.Throws<ArgumentException>(() => ProfilesDB.Search("#1003"));
            Assert.Null(ProfilesDB.TrySearch("100"));
        }

        [Fact]
        public void CheckAppIDOwned_AnswersFromTheAccountsApps()
        {
            Assert.True(ProfilesDB.CheckAppIDOwned("1001", "app2"));
            Assert.False(ProfilesDB.CheckAppIDOwned("1001", "app3"));
            // Account 1002 names no app3, but its apps column is all, which counts as owning any
            // app.
            Assert.True(ProfilesDB.CheckAppIDOwned("1002", "app3"));
            Assert.False(ProfilesDB.CheckAppIDOwned("9999", "app1"));
        }

        [Fact]
        public void LoggedInUser_IsTheLastSuccessfulLogin()
        {
            Assert.NotNull(ProfilesDB.TryLogin("1001", "pw1"));

            Assert.Equal("1001", ProfilesDB.GetLoginedUser().AccID);
            Assert.True(ProfilesDB.CheckAppIDOwned("app1"));
            Assert.False(ProfilesDB.CheckAppIDOwned("app3"));

            // Neither a failed login nor a Search replaces the logged-in account.
            Assert.Null(ProfilesDB.TryLogin("1002", "pw1"));
            ProfilesDB.Search("1002");
            Assert.Equal("1001", ProfilesDB.GetLoginedUser().AccID);
        }

        [Fact]
        public void NoDatabase_LoginThrowsDamagedOrMissing_TryMethodsReturnNull()
        {
            File.Delete(DBPath);

            // Assert.Throws needs the exact type Exception here, so a subclass such as
            // ArgumentException would fail the test.
            var error = Assert.Throws<Exception>(() => ProfilesDB.Login("1001", "pw1"));
            Assert.Contains("damaged or missing", error.Message);
            Assert.Null(ProfilesDB.TryLogin("1001", "pw1"));
            Assert.Null(ProfilesDB.TrySearch("1001"));
        }
    }
}
