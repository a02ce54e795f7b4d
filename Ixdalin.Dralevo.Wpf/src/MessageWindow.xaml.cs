/*
 * A message window with a positive, a negative and an optional button, plus a close command. Each
 * button follows the same order: set DialogResult if the window was opened with ShowDialog, run
 * its bound command if there is one and it can execute, then close. Title, message, markdown flag
 * and button texts are dependency properties read by the XAML. Whether the window is modal is
 * found by reflecting on a non-public Window field, because WPF throws if DialogResult is set on a
 * window that is not a dialog.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace Ixdalin.Dralevo.Wpf.Controls
{
    /// <summary>
    /// Interaction logic for MessageWindow.xaml
    /// </summary>
    public partial class MessageWindow : Window
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(MessageWindow), new FrameworkPropertyMetadata(string.Empty));
        /// <summary>
        /// Message is typed object, so it can hold content other than a string; it defaults to an
        /// empty string.
        /// </summary>
        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register("Message", typeof(object), typeof(MessageWindow), new FrameworkPropertyMetadata(string.Empty));

        /// <summary>
        /// The positive label defaults to "Ok", while the negative and optional texts default to
        /// empty.
        /// </summary>
        public static readonly DependencyProperty PositiveProperty = DependencyProperty.Register("Positive", typeof(string), typeof(MessageWindow), new FrameworkPropertyMetadata("Ok"));
        public static readonly DependencyProperty PositiveCommandProperty = DependencyProperty.Register("PositiveCommand", typeof(ICommand), typeof(MessageWindow));

        public static readonly DependencyProperty NegativeProperty = DependencyProperty.Register("Negative", typeof(string), typeof(MessageWindow), new FrameworkPropertyMetadata(string.Empty));
        public static readonly DependencyProperty NegativeCommandProperty = DependencyProperty.Register("NegativeCommand", typeof(ICommand), typeof(MessageWindow));

        public static readonly DependencyProperty IsMarkdownProperty = DependencyProperty.Register("IsMarkdown", typeof(bool), typeof(MessageWindow), new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty OptionalButtonTextProperty = DependencyProperty.Register("OptionalButtonText", typeof(string), typeof(MessageWindow), new FrameworkPropertyMetadata(string.Empty));
        public static readonly DependencyProperty OptionalButtonCommandProperty = DependencyProperty.Register("OptionalButtonCommand", typeof(ICommand), typeof(MessageWindow));

        public MessageWindow()
        {
            InitializeComponent();
            // Created once per window and exposed read-only, so bindings always see the same
            // instance.
            CloseWindowCommand = new GenericCommand(CloseExecute);
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public object Message
        {
            get { return GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        public string Positive
        {
            get { return (string)GetValue(PositiveProperty); }
            set { SetValue(PositiveProperty, value); }
        }

        public ICommand PositiveCommand
        {
            get { return (ICommand)GetValue(PositiveCommandProperty); }
            set { SetValue(PositiveCommandProperty, value); }
        }

        public string Negative
        {
            get { return (string)GetValue(NegativeProperty); }
            set { SetValue(NegativeProperty, value); }
        }

        public ICommand NegativeCommand
        {
            get { return (ICommand)GetValue(NegativeCommandProperty); }
            set { SetValue(NegativeCommandProperty, value); }
        }

        public bool IsMarkdown
        {
            get { return (bool)GetValue(IsMarkdownProperty); }
            set { SetValue(IsMarkdownProperty, value); }
        }

        public string OptionalButtonText
        {
            get { return (string)GetValue(OptionalButtonTextProperty); }
            set { SetValue(OptionalButtonTextProperty, value); }
        }

        public ICommand OptionalButtonCommand
        {
            get { return (ICommand)GetValue(OptionalButtonCommandProperty); }
            set { SetValue(OptionalButtonCommandProperty, value); }
        }

        public ICommand CloseWindowCommand { get; }

        public void CloseExecute()
        {
            // DialogResult may only be set while the window is shown with ShowDialog; otherwise
            // WPF throws InvalidOperationException, so the assignment is guarded.
            if (IsModal())
            {
                // Closing through this command reports false to a ShowDialog caller.
                DialogResult = false;
            }

            // On a modal window, setting DialogResult already starts closing it. This Close is
            // what closes a window opened with Show.
            Close();
        }

        private void PositiveButton_Click(object sender, RoutedEventArgs e)
        {
            if (IsModal())
            {
                // Only the positive button reports true.
                DialogResult = true;
            }

            // Commands receive a null parameter. A missing or non-executable command is skipped,
            // and the window still closes.
            if (PositiveCommand != null && PositiveCommand.CanExecute(null))
            {
                PositiveCommand.Execute(null);
            }

            Close();
        }

        private void NegativeButton_Click(object sender, RoutedEventArgs e)
        {
            if (IsModal())
            {
                DialogResult = false;
            }

            if (NegativeCommand != null && NegativeCommand.CanExecute(null))
            {
                NegativeCommand.Execute(null);
            }

            Close();
        }

        private void OptionalButton_Click(object sender, RoutedEventArgs e)
        {   
            if (IsModal())
            {
                // The optional button reports false, like the negative one, so a ShowDialog caller
                // can tell them apart only through the commands.
                DialogResult = false;
            }

            if (OptionalButtonCommand != null && OptionalButtonCommand.CanExecute(null))
            {
                OptionalButtonCommand.Execute(null);
            }
            
            Close();
        }

        /// <summary>
        /// Window exposes no public flag for being shown with ShowDialog, so the private field is
        /// read by reflection. This depends on the field existing under that name in the WPF in
        /// use.
        /// </summary>
        private bool IsModal()
        {
            // might throw something
            return (bool)typeof(Window).GetField(
                  "_showingAsDialog",
                  BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this);
        }
    }
}
