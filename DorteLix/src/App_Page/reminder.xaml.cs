using System.Windows;

namespace DorteLix.App_Page
{
    /// <summary>
    /// Reminds a trial user to register, with the number to call.
    /// </summary>
    public partial class reminder : Window
    {
        public reminder(string phone)
        {
            InitializeComponent();
            txtReminder.Text = "This copy of DorteLix is a trial. Call " + phone + " to register.";
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
