/*
 * An integer spinner whose Value is clamped into [Min, Max] by coercion and binds two-way by
 * default. Min and Max are coerced against each other, and a change to either re-coerces the other
 * bound and then Value. The up and down buttons move by Step, snap the result to a multiple of
 * Step, and wrap to the opposite bound when they cross it. SetCurrentValue changes the value
 * without replacing a binding set on Value.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ixdalin.Dralevo.Wpf.Controls
{
    /// <summary>
    /// Interaction logic for IntegerUpDown.xaml
    /// </summary>
    public partial class IntegerUpDown : UserControl
    {
        /// <summary>
        /// CoerceValue clamps every assigned value; the base value is kept, so a later widening of
        /// the range can restore it.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(int), typeof(IntegerUpDown), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register("Label", typeof(string), typeof(IntegerUpDown));
        public static readonly DependencyProperty MinProperty = DependencyProperty.Register("Min", typeof(int), typeof(IntegerUpDown), new FrameworkPropertyMetadata(int.MinValue, OnMinChanged, CoerceMin));
        public static readonly DependencyProperty MaxProperty = DependencyProperty.Register("Max", typeof(int), typeof(IntegerUpDown), new FrameworkPropertyMetadata(int.MaxValue, OnMaxChanged, CoerceMax));
        /// <summary>
        /// Step defaults to 1, and CoerceStep turns 0 into 1, so the modulo in the button handlers
        /// never divides by zero.
        /// </summary>
        public static readonly DependencyProperty StepProperty = DependencyProperty.Register("Step", typeof(int), typeof(IntegerUpDown), new FrameworkPropertyMetadata(1, OnStepChanged, CoerceStep));

        public IntegerUpDown()
        {
            InitializeComponent();
        }

        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private static void OnValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Do nothing
        }

        private static object CoerceValue(DependencyObject sender, object value)
        {
            IntegerUpDown control = (IntegerUpDown)sender;
            int val = (int)value;

            // Example: with Min 0 and Max 10, 15 becomes 10 and -3 becomes 0.
            val = val < control.Min ? control.Min : val;
            val = val > control.Max ? control.Max : val;

            return val;
        }

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        public int Min
        {
            get { return (int)GetValue(MinProperty); }
            set { SetValue(MinProperty, value); }
        }

        private static void OnMinChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is IntegerUpDown control)
            {
                // Max is re-coerced from its own base value before Value, because CoerceValue
                // reads Max. Example: Max set to 5 while Min is 8 is held at 8. If Min then drops
                // to 2, Max goes back to 5, and Value is clamped into [2, 5].
                control.CoerceValue(MaxProperty);
                control.CoerceValue(ValueProperty);
            }
        }

        private static object CoerceMin(DependencyObject sender, object value)
        {
            IntegerUpDown control = (IntegerUpDown)sender;

            if (value is int)
            {
                int val = (int)value;
                // A Min above the current Max is lowered to Max. Example: Max 10 and Min 12 gives
                // 10.
                return val > control.Max ? control.Max : val;
            }
            else
            {
                return 0;
            }
        }

        public int Max
        {
            get { return (int)GetValue(MaxProperty); }
            set { SetValue(MaxProperty, value); }
        }

        private static void OnMaxChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is IntegerUpDown control)
            {
                control.CoerceValue(MinProperty);
                control.CoerceValue(ValueProperty);
            }
        }

        private static object CoerceMax(DependencyObject sender, object value)
        {
            IntegerUpDown control = (IntegerUpDown)sender;

            if (value is int)
            {
                int val = (int)value;
                // A Max below the current Min is raised to Min, so Min never exceeds Max.
                return val < control.Min ? control.Min : val;
            }
            else
            {
                return 0;
            }
        }

        public int Step
        {
            get { return (int)GetValue(StepProperty); }
            set { SetValue(StepProperty, value); }
        }

        private static void OnStepChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Do nothing
        }

        private static object CoerceStep(DependencyObject sender, object value)
        {
            if (value is int)
            {
                int val = (int)value;
                // Only zero is replaced; negative steps pass through unchanged.
                return val == 0 ? 1 : val;
            }
            else
            {
                return 0;
            }
        }

        private void Button_Up_Click(object sender, RoutedEventArgs e)
        {
            int up = Value + Step;
            // Removing the remainder snaps toward zero. Example: Value 7 and Step 5 give 12, then
            // 12 - 2 = 10. Value -7 gives -2, and -2 % 5 is -2, so the result is 0.
            up -= up % Step;
            // Going past Max wraps to Min rather than stopping at Max.
            SetCurrentValue(ValueProperty, up > Max ? Min : up);
        }

        private void Button_Down_Click(object sender, RoutedEventArgs e)
        {
            int down = Value - Step;
            // Example: Value 7 and Step 5 give 2, which snaps to 0. Value -3 gives -8, and -8 % 5
            // is -3, so the result is -5.
            down -= down % Step;
            // Going below Min wraps to Max.
            SetCurrentValue(ValueProperty, down < Min ? Max : down);
        }
    }
}
