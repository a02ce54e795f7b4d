namespace Ixdalin.Dralevo.Wpf
{
    /// <summary>
    /// Signal level of a notification or input validation: the first part of its brush keys
    /// ("major-signal-...").
    /// </summary>
    public enum Level
    {
        Major,
    }
}
