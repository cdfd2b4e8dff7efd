/*
 * Checks the three fields and then the address. Only then does it hand a new userpass to
 * ClientPass.InsertNewPassword and close the window. A failed check keeps the window open with a
 * message, and any exception is logged.
 */
using System;
using System.Windows;
using DaldaVio;

namespace DorteLix.App_Page
{
    /// <summary>
    /// Saves a new password for a website.
    /// </summary>
    public partial class GeneratePassword : Window
    {
        public GeneratePassword()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The list shows the host, Url.Split('/')[2], so the address needs a scheme and a host.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Uri uri;
                if (txtUrl.Text.Trim() == "" || txtUserName.Text.Trim() == "" || txtPassword.Password == "")
                {
                    MessageBox.Show("Please fill in the website address, user name and password.");
                }
                else if (!Uri.TryCreate(txtUrl.Text.Trim(), UriKind.Absolute, out uri) || uri.Host == "" || txtUrl.Text.Trim().Split('/').Length < 3)
                {
                    MessageBox.Show("Please enter the website address with its scheme, for example https://www.example.com");
                }
                else
                {
                    // URL and user name are trimmed, but the password is stored exactly as typed.
                    ClientPass.InsertNewPassword(new userpass { Url = txtUrl.Text.Trim(), UserName = txtUserName.Text.Trim(), Password = txtPassword.Password });
                    Close();
                }
            }
            catch (Exception ex)
            {
                DataAccessLayer.ErrorLogger(ex);
            }
        }
    }
}
