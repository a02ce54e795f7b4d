namespace Ixdalin.Dralevo.Wpf
{
    /// <summary>
    /// A control with a ThemeBackground dependency property whose changes go to
    /// Theming.OnThemeBackgroundChanged.
    /// </summary>
    public interface IThemeBackgroundControl
    {
        ThemeBackground ThemeBackground { get; set; }
    }
}
