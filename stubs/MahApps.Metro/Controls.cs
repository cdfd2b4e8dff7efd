// Stand-in for the MahApps.Metro control library (not served here): a plain Window and a
// progress indicator, with only the members DorteLix uses.
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
    }

    public class ProgressRing : ProgressBar
    {
        public static readonly DependencyProperty IsActiveProperty =
            DependencyProperty.Register("IsActive", typeof(bool), typeof(ProgressRing),
                new PropertyMetadata(false, (d, e) => ((ProgressRing)d).IsIndeterminate = (bool)e.NewValue));

        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }
    }
}
