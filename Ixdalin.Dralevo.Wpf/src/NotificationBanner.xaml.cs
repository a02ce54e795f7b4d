/*
 * A dismissible banner control: its message and kind are dependency properties that XAML can bind
 * or style, and clicking its button collapses the whole control.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ixdalin.Dralevo.Wpf.Controls
{
    /// <summary>
    /// Interaction logic for Notification Banner.xaml
    /// </summary>
    public partial class NotificationBanner : UserControl
    {

        /// <summary>
        /// Until a binding or local value is set, the banner shows "Error Notification Banner".
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            nameof(Text),
            typeof(string),
            typeof(NotificationBanner)
            , new FrameworkPropertyMetadata("Error Notification Banner")
       );

        public static readonly DependencyProperty TypeProperty = DependencyProperty.Register(
            nameof(Type),
            typeof(NotificationType),
            typeof(NotificationBanner)
            , new FrameworkPropertyMetadata(NotificationType.Error)
       );

        public NotificationBanner()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Collapsed, unlike Hidden, also frees the banner's layout space, and it stays gone
            // until Visibility is set back to Visible.
            Visibility = Visibility.Collapsed;
        }

        public string Text
        {
            // WPF bindings and XAML set the dependency property directly and skip this wrapper, so
            // it must do nothing beyond GetValue and SetValue.
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public NotificationType Type
        {
            get { return (NotificationType)GetValue(TypeProperty); }
            set { SetValue(TypeProperty, value); }
        }

        public enum NotificationType
        {
            Error,
        }
    }
}
