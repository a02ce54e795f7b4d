namespace Ixdalin.Dralevo.Wpf
{
    /// <summary>
    /// Signal variant of a notification or input validation: it picks the brushes
    /// ("{level}-signal-{variant}__enabled__...") and the icon ("alert_info", "alert_warning",
    /// "alert_error", "alert_success").
    /// </summary>
    public enum Variant
    {
        Neutral,
        Warning,
        Error,
        Success,
    }
}
