/*
 * Handles user actions for sign-in, sign-up, social sign-in, stored-password deletion and
 * clipboard copy, each taking plain string arguments. Sign-in paths go through ApplicationUsers or
 * ApplicationUsersSocial and record the login via WriteLogInFileToSystem with an encrypted
 * password or token. Most paths end with BusinessAccessLayer.RestartApplication. Problems are
 * reported with message boxes, and logInwithFaceBook and copyToClipBoard also log exceptions via
 * DataAccessLayer.ErrorLogger.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace DaldaVio
{
    public class JavaScriptToServer
    {
        public void goToForgotPasswordUrl(string userID)
        {
            Process.Start(ApplicationUsers.ForgotPasswordUrl(userID));
        }

        public void logIn(string userName, string Pass)
        {
            // Matches email and plain password against the whole user list in memory; the restart
            // below happens whether or not a match was found.
            ApplicationUsers appUser = ApplicationUsers.AllApplicationUsers().Where(apu => apu.EmailID == userName && apu.Password == Pass).FirstOrDefault();

            if (appUser != null)
            {
                ApplicationUsers.WriteLogInFileToSystem(appUser.EmailID, ArmorSecurity.CriptoGraphy.Encrypt(appUser.Password), appUser.FullName);
            }
            else
            {
                MessageBox.Show("Invalid UserName/Password", "Validation Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            BusinessAccessLayer.RestartApplication();
        }

        public void signUp(string fn, string ln, string email, string pass)
        {
            ApplicationUsers user = new ApplicationUsers()
            {
                EmailID = email,
                FullName = fn + " " + ln,
                Password = pass,
                UserID = email,
                MacAddressess = BusinessAccessLayer.GetMacAddress(SystemConfiguartion.MachineMac)
            };

            string activationMsg = ApplicationUsers.NewAppUser(user);

            // Exact string comparison decides the branch: only this verification text triggers the
            // activation email, and any other returned message is just shown.
            if (activationMsg == "Please Verify your Email Address.")
            {
                // If sending fails, the user sees a fallback notice instead of the verification
                // message.
                if (ApplicationUsers.SendUserActivationEmail(user) == false)
                {
                    MessageBox.Show("We are unable to send activativation email now, please wait for account activation Email or Call Support.");
                }
                else
                {
                    MessageBox.Show(activationMsg);
                }
            }
            else
            {
                MessageBox.Show(activationMsg);
            }

            BusinessAccessLayer.RestartApplication();
        }

        public void logInwithFaceBook(string name, string email, string tocken)
        {
            try
            {
                // A first-time email creates the social user; a known email only refreshes its
                // stored token.
                ApplicationUsersSocial socialUser = ApplicationUsersSocial.socialUsers().Where(su => su.EmailID == email).FirstOrDefault();
                if (socialUser == null)
                {
                    ApplicationUsersSocial.NewSocialUser(name, email, tocken);
                }
                else
                {
                    ApplicationUsersSocial.UpdateAccessTocken(email, tocken);
                }

                //write user login to file
                ApplicationUsers.WriteLogInFileToSystem(email, ArmorSecurity.CriptoGraphy.Encrypt(tocken), name);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Server is busy, Please Try Again");
                DataAccessLayer.ErrorLogger(ex);
            }
            finally
            {
                // The finally block restarts the application even after an error message.
                BusinessAccessLayer.RestartApplication();
            }
        }

        public void googleSignInErrorOccured(string err)
        {
            MessageBox.Show(err);
            BusinessAccessLayer.RestartApplication();
        }

        public void deletePasswordByID(string id)
        {
            //call the delete function for clientpass table object
            ClientPass.DeletePassword(id);
            // The success message is shown without checking any result from DeletePassword.
            MessageBox.Show("Password Deleted Successfully");
        }

        public void copyToClipBoard(string msg)
        {
            try
            {
                Exception error = null;
                // Clipboard access needs an STA thread, so the copy runs on a new STA thread and
                // Join blocks until it ends. SetDataObject keeps the data after the application
                // exits and retries 10 times, 100 ms apart.
                Thread threadToset = new Thread(() =>
                {
                    try { Clipboard.SetDataObject(msg, true, 10, 100); }
                    catch (Exception ex) { error = ex; }
                });
                threadToset.SetApartmentState(ApartmentState.STA);
                threadToset.Start();
                threadToset.Join();
                // The exception captured on the worker thread is rethrown here, so the catch below
                // logs it and shows the busy message.
                if (error != null)
                    throw error;
                MessageBox.Show("Password Copied to ClipBoard!");
            }
            catch (Exception ex)
            {
                DataAccessLayer.ErrorLogger(ex);
                MessageBox.Show("Server is busy, Please Try Again");
            }
        }
    }
}
