/*
 * WPF TabItem with a ThemeBackground dependency property that defaults to Primary; a change calls
 * Theming.OnThemeBackgroundChanged, and the property is exposed through IThemeBackgroundControl
 * like the other themed controls.
 */
using System.Windows;
using Ixdalin.Dralevo.Wpf;

namespace Ixdalin.Dralevo.Wpf.Controls
{
	public class TabItem : System.Windows.Controls.TabItem, IThemeBackgroundControl
	{
		public static readonly DependencyProperty ThemeBackgroundProperty = DependencyProperty.Register("ThemeBackground", typeof(ThemeBackground), typeof(TabItem), new PropertyMetadata(ThemeBackground.Primary, Ixdalin.Dralevo.Wpf.Theming.OnThemeBackgroundChanged));

		public ThemeBackground ThemeBackground
		{
			get { return (ThemeBackground)GetValue(ThemeBackgroundProperty); }
			set { SetValue(ThemeBackgroundProperty, value); }
		}
	}
}
