/*
 * Puts the executing assembly's version number into the window's text when the window is built;
 * the OK button only closes the window.
 */
using System.Reflection;
using System.Windows;

namespace DorteLix.App_Page
{
    /// <summary>
    /// Product name and version.
    /// </summary>
    public partial class About : Window
    {
        public About()
        {
            InitializeComponent();
            txtAbout.Text = "DorteLix " + Assembly.GetExecutingAssembly().GetName().Version;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
