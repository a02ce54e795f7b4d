using System.Windows.Controls;

namespace Ixdalin.Dralevo.ForensicSearch.Ui.Views;

/// <summary>
/// Represents a renderer for displaying attribute overlays on an image or canvas.
/// </summary>
/// <remarks>
/// The AttributeRenderer class is typically used to visualize metadata or attribute information 
/// associated with graphical elements, such as displaying bounding box(es), labels or annotations 
/// directly over a control. It is designed to work within a WPF application environment and may be neccessary implement 
/// additional logic to bind specific attribute data.
/// </remarks>
public partial class AttributeRenderer : UserControl
{

    /// <summary>
    /// Initializes a new instance of the AttributeRenderer class.
    /// </summary>
    /// <remarks>Typically, this constructor is used by Xaml framework or derived classes to create a new
    /// renderer for displaying attributes. No parameters are required, and the instance is ready for immediate
    /// use.</remarks>
    public AttributeRenderer()
    {
        InitializeComponent();
    }
}
