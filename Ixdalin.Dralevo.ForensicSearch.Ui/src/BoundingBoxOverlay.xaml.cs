using System.Windows;
using System.Windows.Controls;

namespace Ixdalin.Dralevo.ForensicSearch.Ui.Views
{
	/// <summary>
	/// User control that overlays Ixdalin ONVIF bounding boxes (with edges) onto a thumbnail.
	/// </summary>
	public partial class BoundingBoxOverlay : UserControl
	{
		public BoundingBoxOverlay()
		{
			InitializeComponent();
		}
	}
}
