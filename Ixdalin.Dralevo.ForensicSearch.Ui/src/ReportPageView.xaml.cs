/*
 * Binds a report page view model and hosts a caller-supplied frame.
 */
using System.Windows.Controls;
using Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;

namespace Ixdalin.Dralevo.ForensicSearch.Ui.Views
{
    public partial class ReportPageView : UserControl
    {
        public ReportPageView(ReportPageViewModel vm, Frame contentFrame)
        {
            // Must come before the assignments below, because frameHost is created here.
            InitializeComponent();
            DataContext = vm;
            frameHost.Content = contentFrame;
        }
    }
}
