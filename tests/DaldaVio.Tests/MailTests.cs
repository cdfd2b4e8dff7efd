/*
 * Sends activation and reset mails and then reads the delivered copy from a folder named by the
 * DORTELIX_MAIL environment variable. Delivered finds the copy by its To header. When sending
 * fails, the message is expected to be kept in a table with IsSent 0 instead.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace DaldaVio.Tests
{
    public class MailTests : DatabaseTest
    {
        /// <summary>The message that the mail server stand-in keeps for this address (its folder is in DORTELIX_MAIL).</summary>
        private static string Delivered(string email)
        {
            // Every file in the "new" subfolder is read; Single throws unless exactly one of them
            // is addressed to this email, so a Guid address keeps matches unique.
            return Directory.GetFiles(Path.Combine(Environment.GetEnvironmentVariable("DORTELIX_MAIL"), "new"))
                .Select(File.ReadAllText).Single(m => m.Contains("To: " + email));
        }

        [Fact]
        public void ActivationMailArrivesWithBothPlaceholdersFilled()
        {
            string email = Guid.NewGuid() + "@example.com";
            var user = new ApplicationUsers { UserID = email, EmailID = email, FullName = "Anna Smith", Password = "pw" };

            Assert.True(ApplicationUsers.SendUserActivationEmail(user));
            string mail = Delivered(email);
            Assert.Contains("Subject: Secure Vault || Activate your account", mail);
            Assert.Contains("Dear Anna Smith,", mail);
            // The activation link carries the email as its emailID query value.
            Assert.Contains("<a href=\"https://passwords.securevault.example/verify/activate.aspx?emailID=" + email + "\">", mail);
            // No brace anywhere in the mail shows that no template placeholder was left unfilled.
            Assert.DoesNotContain("{", mail);
        }

        [Fact]
        public void ResetPasswordMailArrivesWithTheForgotPasswordAddress()
        {
            string email = Guid.NewGuid() + "@example.com";
            ApplicationUsers.ResetPassword(email);
            // The reset mail must embed exactly the link that ForgotPasswordUrl builds for the
            // same address.
            Assert.Contains("<a href=\"" + ApplicationUsers.ForgotPasswordUrl(email) + "\">", Delivered(email));
        }

        [Fact]
        public void MailThatCannotBeSentIsKept()
        {
            // Writing " at " in place of "@" makes the address invalid, so sending fails.
            string email = Guid.NewGuid() + " at example.com";
            var user = new ApplicationUsers { UserID = email, EmailID = email, FullName = "Anna Smith", Password = "pw" };

            Assert.False(ApplicationUsers.SendUserActivationEmail(user));
            // A failed send leaves one row with IsSent 0 that holds the same subject and
            // activation link.
            Assert.Equal(1, Convert.ToInt32(Sql("select count(*) from tblSavedMailItemToSend where EmailID=@p0 and Subject=@p1 and Url=@p2 and IsSent=0",
                email, "Secure Vault || Activate your account", "https://passwords.securevault.example/verify/activate.aspx?emailID=" + email)));
        }
    }
}
