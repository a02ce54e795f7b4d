/*
 * User control whose code-behind does nothing beyond loading its XAML layout.
 */
using System.Windows.Controls;

namespace Ixdalin.Dralevo.ForensicSearch.Ui.Views
{
    public partial class ThumbnailView : UserControl
    {
        public ThumbnailView()
        {
            InitializeComponent();
        }
    }
}
