/*
 * Code-behind for a results control that only loads its XAML layout.
 */
namespace Ixdalin.Dralevo.ForensicSearch.Ui.Views
{
    public partial class ResultsView : System.Windows.Controls.UserControl
    {
        public ResultsView()
        {
            InitializeComponent();
        }
    }
}
