/*
 * Code-behind for a user control that only loads its XAML layout.
 */
using System.Windows.Controls;

namespace Ixdalin.Dralevo.ForensicSearch.Ui.Views
{
	public partial class LprConfigView : UserControl
	{
		public LprConfigView()
		{
			InitializeComponent();
		}
	}
}
