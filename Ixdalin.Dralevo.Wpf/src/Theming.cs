using System.Windows;
using System.Windows.Controls;

namespace Ixdalin.Dralevo.Wpf
{
    /// <summary>
    /// Shared property-changed callback of the ThemeBackground properties of the themed controls.
    /// </summary>
    public static class Theming
    {
        /// <summary>
        /// Points the control's (or panel's) Background at the brush resource of the new value, by
        /// resource reference: ThemeBackground.Primary gives the key "background-primary"
        /// (Themes/Resources.xaml).
        /// </summary>
        public static void OnThemeBackgroundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            string key = $"background-{e.NewValue.ToString()!.ToLowerInvariant()}";
            switch (d)
            {
                case Control control:
                    control.SetResourceReference(Control.BackgroundProperty, key);
                    break;
                case Panel panel:
                    panel.SetResourceReference(Panel.BackgroundProperty, key);
                    break;
            }
        }
    }
}
