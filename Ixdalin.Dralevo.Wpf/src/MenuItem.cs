/*
 * A WPF MenuItem with an added ThemeBackground property, defaulting to Primary. Changes to it go
 * to the shared Theming.OnThemeBackgroundChanged callback, the same one Menu uses.
 */
using System.Windows;

namespace Ixdalin.Dralevo.Wpf.Controls
{
    public class MenuItem : System.Windows.Controls.MenuItem, IThemeBackgroundControl
    {
        public ThemeBackground ThemeBackground
        {
            get { return (ThemeBackground)GetValue(ThemeBackgroundProperty); }
            set { SetValue(ThemeBackgroundProperty, value); }
        }

        /// <summary>
        /// The callback runs only when the value changes, not for the Primary default.
        /// </summary>
        public static readonly DependencyProperty ThemeBackgroundProperty =
                DependencyProperty.Register("ThemeBackground", typeof(ThemeBackground), typeof(MenuItem),
                new PropertyMetadata(ThemeBackground.Primary, Theming.OnThemeBackgroundChanged));
    }
}
