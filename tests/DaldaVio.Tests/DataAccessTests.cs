/*
 * Runs the data layer against a live database, using unique Guid-based keys so that rows from
 * other runs never match. Some tests also touch the licence and login files that DatabaseTest
 * points at a temp folder. A test that writes a file or shared setting removes or restores it
 * before it ends, so the next test starts clean.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using ArmorSecurity;
using Xunit;

namespace DaldaVio.Tests
{
    public class DataAccessTests : DatabaseTest
    {
        [Fact]
        public void PasswordIsSavedListedDecryptedAndDeleted()
        {
            // A fresh Guid in the URL lets the later lookups pick out only this test's row.
            string url = "https://mail.example.com/" + Guid.NewGuid();
            // A login file must exist before the insert: InsertNewPassword takes the logged-in
            // user as UserID, as the UserID assertion below confirms.
            ApplicationUsers.WriteLogInFileToSystem("anna@example.com", CriptoGraphy.Encrypt("pw"), "Anna");
            ClientPass.InsertNewPassword(new userpass { Url = url, UserName = "anna", Password = "p@ss word" });
            // Removing the login file straight away keeps later tests unauthenticated, since
            // IsAuthonticated depends on the file being present.
            File.Delete(ApplicationUsers.LoggedInFile);

            // Matching on the machine MAC as well as the URL shows that the row is stamped with
            // this machine's address.
            ClientPass saved = ClientPass.GetAllClientPass().Single(cp => cp.Url == url && cp.MacAddress == SystemConfiguartion.MachineMac);
            Assert.Equal("p@ss word", saved.Password);
            Assert.Equal("anna", saved.UserName);
            Assert.Equal("anna@example.com", saved.UserID);
            // The raw column differs from the plain text while GetAllClientPass returns it plain,
            // so the password is transformed on write and restored on read.
            Assert.NotEqual("p@ss word", Sql("select Password from tblClientPass where AutoID=@p0", saved.AutoID));

            ClientPass.DeletePassword(saved.AutoID.ToString());
            Assert.DoesNotContain(ClientPass.GetAllClientPass(), cp => cp.Url == url);
        }

        [Fact]
        public void UnknownLicenceKeyIsRefusedAndLeavesTheTrial()
        {
            Assert.False(LicenceKeys.IsValidLicenceKey("NO-SUCH-KEY"));
            // The same unknown key is refused both on its own and when paired with this machine's
            // MAC.
            Assert.False(BusinessAccessLayer.IsValidLicenceKey("NO-SUCH-KEY", SystemConfiguartion.MachineMac));

            // With no licence file the build counts as unregistered.
            File.Delete(LicenceKeys.LicenceFile);
            Assert.False(BusinessAccessLayer.IsRegisteredVersion());

            // The file claims Registered=true with a 365-day validity, but its key is unknown, so
            // a registered result needs the key check too, not just the flag.
            File.WriteAllText(LicenceKeys.LicenceFile, "<ArmorLicence><Registered>true</Registered><RegisteredDate>"
                + DateTime.Now + "</RegisteredDate><key>NO-SUCH-KEY</key><Validity>365</Validity></ArmorLicence>");
            Assert.False(BusinessAccessLayer.IsRegisteredVersion());
            File.Delete(LicenceKeys.LicenceFile);
        }

        [Fact]
        public void ErrorLoggerWritesTheError()
        {
            string message = "logged " + Guid.NewGuid();
            // The exception is actually thrown so that it carries a stack trace naming this
            // method, which the logged row must contain.
            try
            {
                throw new InvalidOperationException(message);
            }
            catch (Exception ex)
            {
                DataAccessLayer.ErrorLogger(ex);
            }
            // The Guid in the message makes it a unique key for finding the logged row.
            Assert.Contains("ErrorLoggerWritesTheError", (string)Sql("select StackTrace from tblAppError where Message=@p0", message));
        }

        [Fact]
        public void SqlErrorReachesTheCaller()
        {
            // an exception never thrown has no stack trace: the parameter is not supplied
            var ex = Assert.Throws<SqlException>(() => DataAccessLayer.ErrorLogger(new Exception("never thrown")));
            // Number holds the server's own error code, so the SqlException passes out of
            // ErrorLogger unchanged.
            Assert.Equal(8178, ex.Number);

            // so does a server that can't be reached, at once
            Assert.Throws<SqlException>(() => DataAccessLayer.openSqlConnection(new SqlConnection("Data Source=127.0.0.1,1;Connect Timeout=1;User ID=sa;Password=pw")));
        }

        [Fact]
        public void SoftwareConfigurationIsReadAndUpdated()
        {
            SoftwareConfiguaration sc = SoftwareConfiguaration.softwareConfig();
            // The unregistered number must already be present in the configuration row.
            Assert.Equal("1-800-555-0100", sc.Un_Reg_Number);

            string old = sc.Reg_Number;
            sc.Reg_Number = "1-800-555-0142";
            Assert.True(new DataAccessLayer().UpdateConfiguaration(sc));
            Assert.Equal("1-800-555-0142", SoftwareConfiguaration.softwareConfig().Reg_Number);
            // The configuration is shared by every test, so the old value is written back; the
            // result of this second update is not checked.
            sc.Reg_Number = old;
            new DataAccessLayer().UpdateConfiguaration(sc);
        }

        [Fact]
        public void NewApplicationUserIsPendingOnceOnly()
        {
            string email = Guid.NewGuid() + "@example.com";
            var user = new ApplicationUsers { UserID = email, EmailID = email, FullName = "New User", Password = "pw", MacAddressess = BusinessAccessLayer.GetMacAddress("AABBCC") };

            Assert.Equal("Please Verify your Email Address.", ApplicationUsers.NewAppUser(user));
            // A second registration with the same user returns a different message, and the count
            // below shows no duplicate row is added.
            Assert.NotEqual("Please Verify your Email Address.", ApplicationUsers.NewAppUser(user));
            Assert.Equal(1, Convert.ToInt32(Sql("select count(*) from tblApplicationUsers where UserID=@p0 and Status=0", email)));
            // A pending user (Status 0) is left out of AllApplicationUsers.
            Assert.DoesNotContain(ApplicationUsers.AllApplicationUsers(), u => u.UserID == email);
        }

        [Fact]
        public void ActiveUsersAreListedAndTheirProfileUpdated()
        {
            string email = Guid.NewGuid() + "@example.com";
            // The row is inserted directly with a comma-separated MAC column and an encrypted
            // password; the test expects it to read back as an active user.
            Sql("insert into tblApplicationUsers values(@p0,'AABBCC,DDEEFF',@p0,'Old Name',@p1,1,getdate(),1)", email, CriptoGraphy.Encrypt("old"));

            ApplicationUsers user = ApplicationUsers.AllApplicationUsers().Single(u => u.UserID == email);
            Assert.Equal("old", user.Password);
            // The comma-separated MAC column is split into an array in its stored order.
            Assert.Equal(new[] { "AABBCC", "DDEEFF" }, user.MacAddressess);
            Assert.Equal(UserStatus.Active, user.Status);

            // The arguments are the full name, then the email, then the plain new password, which
            // reads back decrypted.
            Assert.True(ApplicationUsers.UpdateUserProfile("New Name", email, "new"));
            user = ApplicationUsers.AllApplicationUsers().Single(u => u.UserID == email);
            Assert.Equal("New Name", user.FullName);
            Assert.Equal("new", user.Password);
        }

        [Fact]
        public void LoginFileRoundTrips()
        {
            // The password is passed already encrypted, and ApplicationUser returns it decrypted.
            ApplicationUsers.WriteLogInFileToSystem("anna@example.com", CriptoGraphy.Encrypt("pw"), "Anna");
            Assert.True(BusinessAccessLayer.IsAuthonticated());
            ApplicationUsers user = BusinessAccessLayer.ApplicationUser();
            Assert.Equal("anna@example.com", user.EmailID);
            Assert.Equal("pw", user.Password);
            Assert.Equal("Anna", user.FullName);

            File.Delete(ApplicationUsers.LoggedInFile);
            Assert.False(BusinessAccessLayer.IsAuthonticated());
        }

        [Fact]
        public void SocialUserIsAddedThenItsTokenUpdated()
        {
            string email = Guid.NewGuid() + "@example.com";
            // The arguments are the name, then the email, then the token.
            ApplicationUsersSocial.NewSocialUser("Social", email, "token-1");
            Assert.Equal("token-1", ApplicationUsersSocial.socialUsers().Single(u => u.EmailID == email).AccessTocken);

            ApplicationUsersSocial.UpdateAccessTocken(email, "token-2");
            Assert.Equal("token-2", ApplicationUsersSocial.socialUsers().Single(u => u.EmailID == email).AccessTocken);
        }

        [Fact]
        public void NewestVersionAndAllUpdateUrls()
        {
            string product = "Product" + Guid.NewGuid();
            Sql("insert into tblApplicationUpdate values(@p0,'1.0.0.0','http://127.0.0.1/1.zip')", product);
            Sql("insert into tblApplicationUpdate values(@p0,'1.1.0.0','http://127.0.0.1/2.zip')", product);

            Assert.Equal("1.1.0.0", DataAccessLayer.NewVersion(product));
            // The URLs come back in the order the rows were inserted.
            Assert.Equal(new[] { "http://127.0.0.1/1.zip", "http://127.0.0.1/2.zip" }, DataAccessLayer.ListOFUpdateUrls(product));
            // An unknown product yields an empty string, not null.
            Assert.Equal("", DataAccessLayer.NewVersion("NoSuchProduct"));
        }

        [Fact]
        public void InstallsAndRegisteredCustomersAreRead()
        {
            // A hyphen-free Guid used as the MAC keeps both inserted rows unique to this run.
            string mac = Guid.NewGuid().ToString("N");
            Sql("insert into tblInstallUnInstall values('PC1',@p0,'OS Name: Test',getdate(),NULL)", mac);
            Sql("insert into tblRegisteredCustomer values('Anna','anna@example.com',@p0,'KEY-1',getdate())", mac);

            InstallUnInstall install = InstallUnInstall.GetAllInstallUnInstall().Single(i => i.MachineMac == mac);
            Assert.Equal("PC1", install.MachineName);
            // The NULL uninstall column reads back as null, so an install that has not been
            // removed has no uninstall time.
            Assert.Null(install.UnInstallDateTime);
            RegisteredCustomer customer = RegisteredCustomer.AllRegisteredCustomers().Single(c => c.MacAddress == mac);
            Assert.Equal("KEY-1", customer.LKey);
            // Only the date is compared, because getdate() set the time of day at insert.
            Assert.Equal(DateTime.Today, customer.DateTime.Date);
        }
    }
}
