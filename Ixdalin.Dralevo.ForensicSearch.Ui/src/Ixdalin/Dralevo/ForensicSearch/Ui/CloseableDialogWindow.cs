/*
 * Dialog window that its data context can close. When the data context becomes a dialog view
 * model, the window subscribes to that view model's close request and turns each request into its
 * DialogResult. A flag set by the Closed event makes later requests do nothing.
 */
using System;
using System.Windows;

using Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;

namespace Ixdalin.Dralevo.ForensicSearch.Ui
{
    public class CloseableDialogWindow : Wpf.Controls.CloseableWindow
    {
        private bool isClosed = false;
        public CloseableDialogWindow()
            : base()
        {
            Closed += DialogWindowClosedHandler;
            DataContextChanged += DataContextChangedHandler;
        }

        public void DialogWindowClosedHandler(object sender, EventArgs e)
        {
            isClosed = true;
        }

        public void DataContextChangedHandler(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is not IDialogViewModel viewModel)
            {
                return;
            }
            viewModel.RequestCloseDialog += DialogResultTrueEvent;
        }

        public void DialogResultTrueEvent(object sender, RequestCloseEventArgs eventargs)
        {
            if (eventargs == null)
            {
                throw new ArgumentNullException(nameof(eventargs));
            }
            // WPF throws when DialogResult is set on a window that is already closed, so late
            // requests are dropped here.
            if (isClosed)
            {
                return;
            }
            DialogResult = eventargs.DialogResult;
        }
    }
}
