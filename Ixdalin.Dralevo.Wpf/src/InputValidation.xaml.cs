/*
 * A user control that shows a validation message whose colours and icon follow its Variant and
 * Level. Changing either property builds dynamic resource keys from the lowercase enum names for
 * the foreground and background, then picks the icon. The icon lives in the control template, so
 * the same icon step also runs on Loaded, when the template part can be found. ValidationText and
 * IsInputValidationVisible only hold values for the XAML to use.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ixdalin.Dralevo.Wpf.Controls
{
    public partial class InputValidation : UserControl
    {
        /// <summary>
        /// Variant and Level share one change callback, so a change to either recomputes both
        /// brushes and the icon. WPF calls it only when the value actually changes, so a control
        /// left at Neutral and Major gets no brushes from this code, and only the Loaded handler
        /// sets its icon.
        /// </summary>
        public static readonly DependencyProperty VariantProperty = DependencyProperty.Register("Variant", typeof(Variant), typeof(InputValidation), new FrameworkPropertyMetadata(Variant.Neutral, OnVariantOrLevelChanged));
        public static readonly DependencyProperty LevelProperty = DependencyProperty.Register("Level", typeof(Level), typeof(InputValidation), new FrameworkPropertyMetadata(Level.Major, OnVariantOrLevelChanged));
        public static readonly DependencyProperty ValidationTextProperty = DependencyProperty.Register("ValidationText", typeof(string), typeof(InputValidation), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty IsInputValidationVisibleProperty = DependencyProperty.Register("IsInputValidationVisible", typeof(bool), typeof(InputValidation), new FrameworkPropertyMetadata(false));

        public InputValidation()
        {
            InitializeComponent();

            // the type needs to be set after the UI has been built, see https://stackoverflow.com/a/857505
            Loaded += (_, _) => SetType();
        }

        public Variant Variant
        {
            get { return (Variant)GetValue(VariantProperty); }
            set { SetValue(VariantProperty, value); }
        }

        private static void OnVariantOrLevelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // update the component when variant or level properties have been set
            if (d is InputValidation control)
            {
                var level = control.Level.ToString().ToLowerInvariant();
                var variant = control.Variant.ToString().ToLowerInvariant();
                // Example: Level.Major with Variant.Error gives the key
                // "major-signal-error__enabled__front__default". SetResourceReference resolves the
                // key dynamically, so the brush follows later changes to that resource.
                control.SetResourceReference(Control.ForegroundProperty, $"{level}-signal-{variant}__enabled__front__default");
                control.SetResourceReference(Control.BackgroundProperty, $"{level}-signal-{variant}__enabled__fill__default");

                // Also called here so a variant change after loading updates the icon. Before the
                // template is applied, the lookup finds nothing and the Loaded handler covers it.
                control.SetType();
            }
        }

        public Level Level
        {
            get { return (Level)GetValue(LevelProperty); }
            set { SetValue(LevelProperty, value); }
        }

        public string ValidationText
        {
            get { return (string)GetValue(ValidationTextProperty); }
            set { SetValue(ValidationTextProperty, value); }
        }

        public bool IsInputValidationVisible
        {
            get { return (bool)GetValue(IsInputValidationVisibleProperty); }
            set { SetValue(IsInputValidationVisibleProperty, value); }
        }

        private void SetType()
        {
            // FindName returns null when the template has no element named "icon", and the type
            // check then skips the update.
            if (Template.FindName("icon", this) is Icon icon)
            {
                // Any variant without a case here leaves the icon's data as it was.
                switch (Variant)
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
