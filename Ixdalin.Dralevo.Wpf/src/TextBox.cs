/*
 * WPF TextBox with a ThemeBackground dependency property that defaults to Primary; changes go to
 * the shared Theming.OnThemeBackgroundChanged callback, and the control implements
 * IThemeBackgroundControl like the other themed controls.
 */
using System.Windows;
using Ixdalin.Dralevo.Wpf;

namespace Ixdalin.Dralevo.Wpf.Controls
{
	public class TextBox : System.Windows.Controls.TextBox, IThemeBackgroundControl
	{
		public static readonly DependencyProperty ThemeBackgroundProperty = DependencyProperty.Register("ThemeBackground", typeof(ThemeBackground), typeof(TextBox), new PropertyMetadata(ThemeBackground.Primary, Ixdalin.Dralevo.Wpf.Theming.OnThemeBackgroundChanged));

		public ThemeBackground ThemeBackground
		{
			get { return (ThemeBackground)GetValue(ThemeBackgroundProperty); }
			set { SetValue(ThemeBackgroundProperty, value); }
		}
	}
}
