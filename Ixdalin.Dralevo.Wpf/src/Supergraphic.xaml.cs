/*
 * User control whose constructor only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace Ixdalin.Dralevo.Wpf.Controls
{
	public partial class Supergraphic : UserControl
	{
		public Supergraphic()
		{
			InitializeComponent();
		}
	}
}
