/*
 * WPF StackPanel with a ThemeBackground dependency property that defaults to Primary and sends
 * changes to the shared Theming.OnThemeBackgroundChanged callback; it implements
 * IThemeBackgroundControl, as the tab and text box controls here also do.
 */
using System.Windows;
using Ixdalin.Dralevo.Wpf;

namespace Ixdalin.Dralevo.Wpf.Controls
{
	public class StackPanel : System.Windows.Controls.StackPanel, IThemeBackgroundControl
	{
		public static readonly DependencyProperty ThemeBackgroundProperty = DependencyProperty.Register("ThemeBackground", typeof(ThemeBackground), typeof(StackPanel), new PropertyMetadata(ThemeBackground.Primary, Ixdalin.Dralevo.Wpf.Theming.OnThemeBackgroundChanged));

		public ThemeBackground ThemeBackground
		{
			get { return (ThemeBackground)GetValue(ThemeBackgroundProperty); }
			set { SetValue(ThemeBackgroundProperty, value); }
		}
	}
}
