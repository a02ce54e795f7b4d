namespace Ixdalin.Dralevo.Wpf
{
    /// <summary>
    /// The background a themed control sits on; it picks the control's background brush (see
    /// Theming.OnThemeBackgroundChanged).
    /// </summary>
    public enum ThemeBackground
    {
        Primary,
    }
}
