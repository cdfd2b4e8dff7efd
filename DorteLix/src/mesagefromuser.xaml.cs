/*
 * Shows one chat message from the user as a control, holding the given text and the local time at
 * which it was created.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace DorteLix
{
    /// <summary>
    /// Interaction logic for mesagefromUser.xaml
    /// </summary>
    public partial class mesagefromUser : UserControl
    {
        public mesagefromUser(string sandesh)
        {
            InitializeComponent();
            txtMessage.Text= sandesh ;
            lbltime.Content = DateTime.Now.ToString();
        }
    }
}
