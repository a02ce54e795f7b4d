/*
 * Code-behind for the filters control; the constructor loads its XAML, then creates a
 * DefaultTriggerAttribute from the behaviors library.
 */
using Microsoft.Xaml.Behaviors;
using System.Windows.Controls;

namespace Ixdalin.Dralevo.ForensicSearch.Ui.Views
{
    /// <summary>
    /// Interaction logic for FiltersView.xaml
    /// </summary>
    public partial class FiltersView : UserControl
    {
        public FiltersView()
        {
            // Builds the visual tree declared in the control's XAML.
            InitializeComponent();
            new DefaultTriggerAttribute(typeof(System.Windows.Trigger), typeof(TriggerBase), null);
        }
    }
}
