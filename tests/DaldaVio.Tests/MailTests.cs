using System;
using Xunit;

namespace DaldaVio.Tests
{
    public class MailTests : DatabaseTest
    {
        private const string Saved = "select count(*) from tblSavedMailItemToSend where EmailID=@p0 and Subject=@p1 and Url=@p2 and IsSent=0";

        [Fact]
        public void ActivationMailIsKeptWhenItCannotBeSent()
        {
            string email = Guid.NewGuid() + "@example.com";
            var user = new ApplicationUsers { UserID = email, EmailID = email, FullName = "Anna Smith", Password = "pw" };

            Assert.False(ApplicationUsers.SendUserActivationEmail(user));
            Assert.Equal(1, Convert.ToInt32(Sql(Saved, email, "Secure Vault || Activate your account",
                "https://passwords.securevault.example/verify/activate.aspx?emailID=" + email)));
        }

        [Fact]
        public void ResetPasswordMailIsKeptWhenItCannotBeSent()
        {
            string email = Guid.NewGuid() + "@example.com";
            ApplicationUsers.ResetPassword(email);
            Assert.Equal(1, Convert.ToInt32(Sql(Saved, email, "Secure Vault || Reset your password",
                "https://passwords.vault.example/forgot-password/index.aspx?user=" + Uri.EscapeDataString(email))));
        }

        [Fact]
        public void ActivationBodyFillsBothPlaceholders()
        {
            string body = BusinessAccessLayer.PopulateActivationEmailBody("Anna Smith", "https://127.0.0.1/activate?x=1");
            Assert.Contains("Dear Anna Smith,", body);
            Assert.Contains("<a href=\"https://127.0.0.1/activate?x=1\">", body);
            Assert.DoesNotContain("{", body);
        }
    }
}
