/*
 * Code-behind for the date and time selection control; its constructor only loads its markup.
 */
using System.Windows.Controls;

namespace Ixdalin.Dralevo.ForensicSearch.Ui.Views
{
    /// <summary>
    /// Interaction logic for DateTimeSelectionView.xaml
    /// </summary>
    public partial class DateTimeSelectionView : UserControl
    {
        public DateTimeSelectionView()
        {
            // Must run before any named element is touched.
            InitializeComponent();
        }
    }
}
