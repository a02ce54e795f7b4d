using System.Windows;
using System.Windows.Controls;

namespace Ixdalin.Dralevo.Wpf.Controls
{
  /// <summary>
  ///   Interaction logic for Notification.xaml Represents a DRALEVO-like <see cref="UserControl">user control</see> to display messages
  /// </summary>
  public partial class Notification : UserControl
  {
    /// <summary>
    /// Variant and Level share one callback because the brush resource keys combine both.
    /// </summary>
    public static readonly DependencyProperty VariantProperty =
      DependencyProperty.Register(
        nameof(Variant),
        typeof(Variant),
        typeof(Notification),
        new FrameworkPropertyMetadata(Variant.Neutral, OnVariantOrLevelChanged));

    public static readonly DependencyProperty LevelProperty =
      DependencyProperty.Register(
        nameof(Level),
        typeof(Level),
        typeof(Notification),
        new FrameworkPropertyMetadata(Level.Major, OnVariantOrLevelChanged));

    public static readonly DependencyProperty TextProperty =
      DependencyProperty.Register(
        nameof(Text),
        typeof(string),
        typeof(Notification),
        new FrameworkPropertyMetadata((PropertyChangedCallback)null));

    public static readonly DependencyProperty WithCloseProperty =
      DependencyProperty.Register(
        nameof(WithClose),
        typeof(bool),
        typeof(Notification),
        new FrameworkPropertyMetadata(false));

    public Notification()
    {
      this.InitializeComponent();
      // The icon is resolved on Loaded because the template part exists only once the template is
      // applied. A call from the property callback before that finds nothing.
      this.Loaded += (_, _) => SetType();
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
      // Only collapses the control and raises no event. Setting Visibility back shows it again.
      this.SetCurrentValue(VisibilityProperty, Visibility.Collapsed);
    }

    #region Variant

    /// <summary>
    ///   Gets or sets the variant of the notification determining it's color.
    /// </summary>
    public Variant Variant
    {
      get => (Variant)this.GetValue(VariantProperty);
      set => this.SetValue(VariantProperty, value);
    }

    // Colors and icon depend on both Variant and Level, so they are re-resolved whenever either changes.
    private static void OnVariantOrLevelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      if (d is Notification notification)
      {
        string levelKey = notification.Level.ToString().ToLowerInvariant();
        string variantKey = notification.Variant.ToString().ToLowerInvariant();
        // SetResourceReference follows later resource dictionary changes. Level Major with Variant
        // Warning gives the key "major-signal-warning__enabled__front__default".
        notification.SetResourceReference(Control.ForegroundProperty, $"{levelKey}-signal-{variantKey}__enabled__front__default");
        notification.SetResourceReference(Control.BackgroundProperty, $"{levelKey}-signal-{variantKey}__enabled__fill__default");
        notification.SetType();
      }
    }

    #endregion Variant

    #region Level

    /// <summary>
    ///   Gets or sets the level of the notification.
    /// </summary>
    public Level Level
    {
      get => (Level)this.GetValue(LevelProperty);
      set => this.SetValue(LevelProperty, value);
    }

    #endregion Level

    #region Text

    /// <summary>
    ///   Gets or sets the text of the notification.
    /// </summary>
    public string Text
    {
      get => (string)this.GetValue(TextProperty);
      set => this.SetValue(TextProperty, value);
    }

    #endregion Text

    #region WithClose

    /// <summary>
    ///   Gets or sets whether the notification should be closeable.
    /// </summary>
    public bool WithClose
    {
      get => (bool)this.GetValue(WithCloseProperty);
      set => this.SetValue(WithCloseProperty, value);
    }

    #endregion WithClose

    private void SetType()
    {
      // FindName returns null when the template has no part named "icon", and then nothing is
      // changed. A variant without a case below leaves the icon as it was.
      if (this.Template.FindName("icon", this) is Icon icon)
      {
        switch (this.Variant)
        {
          case Variant.Neutral:
            icon.SetResourceReference(Icon.DataProperty, "alert_info");
            break;
          case Variant.Warning:
            icon.SetResourceReference(Icon.DataProperty, "alert_warning");
            break;
          case Variant.Error:
            icon.SetResourceReference(Icon.DataProperty, "alert_error");
            break;
          case Variant.Success:
            icon.SetResourceReference(Icon.DataProperty, "alert_success");
            break;
        }
      }
    }
  }
}
