/*
 * Checks a typed licence key before anything is stored. An empty or failing key only raises a
 * message box. A passing key is recorded and sent with the trimmed name and email to
 * DataAccessLayer, and then the program restarts. Any exception goes to ErrorLogger instead of the
 * user.
 */
using System;
using System.Windows;
using DaldaVio;

namespace DorteLix.App_Page
{
    /// <summary>
    /// Registers this copy with a licence key, then restarts so the window reads the registration.
    /// </summary>
    public partial class ActivateLicense : Window
    {
        public ActivateLicense()
        {
            InitializeComponent();
        }

        private void btnActivate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string key = txtKey.Text.Trim();
                if (key == "")
                {
                    MessageBox.Show("Please enter your licence key.");
                }
                else if (!LicenceKeys.IsValidLicenceKey(key))
                {
                    MessageBox.Show("This licence key is not valid.");
                }
                else
                {
                    // The three steps run in this order with nothing undone between them: if a
                    // later step throws, the earlier ones stand, the restart never happens, and
                    // the exception is only logged.
                    LicenceKeys.RegisterLicenceKey(key);
                    DataAccessLayer.RegisterLicenceClient(key, txtName.Text.Trim(), txtEmail.Text.Trim());
                    BusinessAccessLayer.RestartApplication();
                }
            }
            catch (Exception ex)
            {
                DataAccessLayer.ErrorLogger(ex);
            }
        }
    }
}
