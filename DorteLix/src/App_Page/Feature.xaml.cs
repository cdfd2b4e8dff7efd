using System.Windows;

namespace DorteLix.App_Page
{
    /// <summary>
    /// Tells a trial user that the feature needs a registered copy.
    /// </summary>
    public partial class Feature : Window
    {
        public Feature()
        {
            InitializeComponent();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
