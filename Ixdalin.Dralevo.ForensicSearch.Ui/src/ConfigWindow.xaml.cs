using Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Ixdalin.Dralevo.ForensicSearch.Ui.Views
{
    /// <summary>
    /// Interaction logic for Config Window.
    /// Contains as well generic dialog window handling code.
    /// </summary>
    public partial class ConfigWindow : Window
    {
        private bool m_isClosed = false;

        public ConfigWindow()
        {
            InitializeComponent();
            // Closing is recorded so that later requests from the view model leave the closed
            // window alone.
            Closed += DialogWindowClosedHandler;

            DataContextChanged += DataContextChangedHandler;

            // Owned by the main window, this dialog stays above it and minimizes along with it.
            Owner = Application.Current.MainWindow;
        }

        private void DialogWindowClosedHandler(object sender, EventArgs e)
        {
            m_isClosed = true;
        }

        /// <summary>
        /// Observing ViewModel when injected. Registering delegating dialog window event handling code
        /// </summary>
        private void DataContextChangedHandler(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A view model that is not an IDialogViewModel gets no close or resize hooks.
            if (!(e.NewValue is IDialogViewModel viewModelInterface))
            {
                return;
            }

            viewModelInterface.RequestCloseDialog += DialogResultTrueEvent;
            viewModelInterface.RequestWindowStateDialog += DialogWindowStateEvent;
        }

        /// <summary>
        /// Event handling dialog window result when event is raised by ViewModel
        /// </summary>
        private void DialogResultTrueEvent(object sender, RequestCloseEventArgs eventargs)
        {
            // WPF throws if DialogResult is set once the window has closed.
            if (m_isClosed)
            {
                return;
            }

            // Setting DialogResult also closes the dialog.
            DialogResult = eventargs.DialogResult;
        }

        /// <summary>
        /// Event handling dialog window state when event is raised by ViewModel
        /// </summary>
        private void DialogWindowStateEvent(object sender, RequestWindowStateEventArgs eventargs)
        {
            if (m_isClosed)
            {
                return;
            }

            WindowState = eventargs.State;
        }
    }
}
