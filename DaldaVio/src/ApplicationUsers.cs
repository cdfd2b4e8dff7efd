/*
 * Models an application account and wraps the account operations around it. Users are listed and
 * created through a new DataAccessLayer on each call. Password-reset and activation links are
 * emailed through SMTPEmailClient, and the signed-in user is saved as a small XML file beside the
 * executable. Whenever a send does not return EmailStatus.Success, the message details go to
 * SaveFailedEmail instead. The only shared state is the LoggedInFile path, which
 * BusinessAccessLayer.ApplicationUser reads back.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using ArmorSecurity;

namespace DaldaVio
{
    public class ApplicationUsers
    {
        /// <summary>
        /// Computed once, when the class is first used, so every writer and reader of the login
        /// file shares this one location in the executable's folder.
        /// </summary>
        public static string LoggedInFile = Path.GetDirectoryName(Application.ExecutablePath) + "\\LogInFile.xml";
        public int AutoID { get; set; }
        public string UserID { get; set; }
        public List<string> MacAddressess { get; set; }
        public string EmailID { get; set; }
        public string FullName { get; set; }
        public string Password { get; set; }
        public UserCurrentStatus CurrentStatus { get; set; }
        public DateTime DateTime { get; set; }
        public UserStatus Status { get; set; }

        public static List<ApplicationUsers> AllApplicationUsers()
        {
            DataAccessLayer dl = new DataAccessLayer();
            return dl.ApplicationUsers();
        }

        public static string NewAppUser(ApplicationUsers apUser)
        {
            DataAccessLayer dl = new DataAccessLayer();
            return dl.NewApplicatication(apUser);
        }

        public static string ForgotPasswordUrl(string userID)
        {
            // The ID is percent-escaped so characters such as & or spaces cannot break the query
            // string. A null ID gives an empty value instead of throwing.
            return "https://passwords.vault.example/forgot-password/index.aspx?user=" + Uri.EscapeDataString(userID ?? "");
        }

        public static void ResetPassword(string emailID)
        {
            string resetUrl = ForgotPasswordUrl(emailID);

            // Only a non-Success status triggers the fallback. No name is known here, so the name
            // argument to SaveFailedEmail is empty.
            if (SMTPEmailClient.SendMail(emailID,
                "Secure Vault || Reset your password", "<a href=\"" + resetUrl + "\">Reset your password</a>")
                != EmailStatus.Success)
            {
                DataAccessLayer dl = new DataAccessLayer();
                dl.SaveFailedEmail(emailID, "Secure Vault || Reset your password", "", resetUrl);
            }
        }

        public static bool SendUserActivationEmail(ApplicationUsers apUser)
        {
            string activationCode = "https://passwords.securevault.example/verify/activate.aspx?emailID=" + apUser.EmailID;

            // The template is downloaded inside PopulateActivationEmailBody, so a network failure
            // throws out of this method before any send is attempted.
            string mailBody = BusinessAccessLayer.PopulateActivationEmailBody(
                apUser.FullName,
                activationCode
                );

            if (SMTPEmailClient.SendMail(
                apUser.EmailID,
                "Secure Vault || Activate your account", mailBody)
                == EmailStatus.Success)
                return true;

            else
            {
                DataAccessLayer dl = new DataAccessLayer();
                dl.SaveFailedEmail(apUser.EmailID, "Secure Vault || Activate your account", apUser.FullName, activationCode);
                return false;
            }
        }

        public static bool UpdateUserProfile(string fullName, string email, string pass)
        {
            DataAccessLayer dl = new DataAccessLayer();
            // The argument order changes here: this method takes the name first, but the data
            // layer receives email, name, password.
            return dl.UpdateUserProfile(email, fullName, pass);
        }

        public static void WriteLogInFileToSystem( string userName,  string pass
       ,string fullName)
        {
            XmlDocument doc = new XmlDocument();
            XmlNode rootNode = doc.CreateElement("ArmorLogIn");
            doc.AppendChild(rootNode);

            XmlNode userNameNode = doc.CreateElement("UserName");
            userNameNode.InnerText = userName;
            rootNode.AppendChild(userNameNode);

            XmlNode passWordNode = doc.CreateElement("PassWord");
            passWordNode.InnerText = pass;
            rootNode.AppendChild(passWordNode);

            XmlNode fullNameNode = doc.CreateElement("FullName");
            fullNameNode.InnerText = fullName;
            rootNode.AppendChild(fullNameNode);
            // Save overwrites any earlier login file. The element names must match the ones
            // BusinessAccessLayer.ApplicationUser looks for; it reads UserName into EmailID and
            // passes PassWord through CriptoGraphy.Decrypt.
            doc.Save(LoggedInFile);
        }
    }
}
