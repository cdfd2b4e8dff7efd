// Stand-in for the MaterialDesignThemes icon library (not served here): an icon that shows the
// name of its kind, with only the kinds and members DorteLix uses.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]

namespace MaterialDesignThemes.Wpf
{
    public enum PackIconKind
    {
        ContentCopy,
        Delete,
        Download,
        EyeOffOutline,
        EyeOutline
    }

    public class PackIcon : ContentControl
    {
        public static readonly DependencyProperty KindProperty =
            DependencyProperty.Register("Kind", typeof(PackIconKind), typeof(PackIcon),
                new PropertyMetadata(PackIconKind.ContentCopy, (d, e) => ((PackIcon)d).Content = e.NewValue.ToString()));

        public PackIcon()
        {
            Content = Kind.ToString(); // the default kind shows too: its change callback never runs
        }

        public PackIconKind Kind
        {
            get { return (PackIconKind)GetValue(KindProperty); }
            set { SetValue(KindProperty, value); }
        }
    }
}
