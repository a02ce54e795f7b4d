using System.Windows;

namespace Ixdalin.Dralevo.Wpf.Controls
{
  /// <summary>
  ///   Represents a DRALEVO-like <see cref="System.Windows.Controls.ScrollViewer">scroll viewer</see>.
  /// </summary>
  public class ScrollViewer : System.Windows.Controls.ScrollViewer, IThemeBackgroundControl
  {
    /// <summary>
    /// Defaults to Primary. Changes go to the shared Theming.OnThemeBackgroundChanged callback,
    /// which the other themed controls here register too.
    /// </summary>
    public static readonly DependencyProperty ThemeBackgroundProperty =
      DependencyProperty.Register(
        nameof(ThemeBackground),
        typeof(ThemeBackground),
        typeof(ScrollViewer),
        new PropertyMetadata(ThemeBackground.Primary, Theming.OnThemeBackgroundChanged));

    /// <summary>
    ///   Gets or sets the theme background, determining the element's color scheme.
    /// </summary>
    public ThemeBackground ThemeBackground
    {
      get => (ThemeBackground)this.GetValue(ThemeBackgroundProperty);
      set => this.SetValue(ThemeBackgroundProperty, value);
    }
  }
}
