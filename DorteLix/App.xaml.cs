using System.Windows;

namespace DorteLix
{
    /// <summary>
    /// Interaction logic for App.xaml: the program starts with MainWindow.
    /// </summary>
    public partial class App : Application
    {
    }
}
