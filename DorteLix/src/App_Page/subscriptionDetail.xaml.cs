/*
 * Looks up the licence record for this machine's MAC address while the window is built and writes
 * its fields into one text block. Errors are logged and leave that text as it was.
 */
using System;
using System.Linq;
using System.Windows;
using DaldaVio;

namespace DorteLix.App_Page
{
    /// <summary>
    /// This machine's subscription.
    /// </summary>
    public partial class subscriptionDetail : Window
    {
        public subscriptionDetail()
        {
            InitializeComponent();
            try
            {
                LicenceKeys lk = DataAccessLayer.GetmailDetail(SystemConfiguartion.MachineMac).FirstOrDefault();
                // Only the first record found is shown; with none, the text is left unchanged.
                if (lk != null)
                {
                    txtDetail.Text = "Name: " + lk.FullName + "\nEmail: " + lk.Email + "\nLicence key: " + lk.LKey
                        + "\nNumber of PCs: " + lk.NumberOfPC + "\nRegistered: " + lk.RDate + "\nValidity: " + lk.Validity + " days";
                }
            }
            catch (Exception ex)
            {
                DataAccessLayer.ErrorLogger(ex);
            }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
