/*
 * Code-behind for the camera selection control; its constructor only loads the XAML markup.
 */
using System.Windows.Controls;

namespace Ixdalin.Dralevo.ForensicSearch.Ui.Views
{
    /// <summary>
    /// Interaction logic for CameraSelectionView.xaml
    /// </summary>
    public partial class CameraSelectionView : UserControl    {
        public CameraSelectionView()
        {
            // Builds the markup's visual tree; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
