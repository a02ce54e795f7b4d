/*
 * Code-behind that only loads the control's XAML-defined layout, with no logic.
 */
namespace Ixdalin.Dralevo.ForensicSearch.Ui.Views
{
    public partial class DetailsView : System.Windows.Controls.UserControl
    {
        public DetailsView()
        {
            InitializeComponent();
        }
    }
}
