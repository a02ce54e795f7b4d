// Stand-in of the XAML behaviors library (Microsoft.Xaml.Behaviors.Wpf is not served here): the XAML namespace
// that maps to Microsoft.Xaml.Behaviors, so XAML can write xmlns:i="http://schemas.microsoft.com/xaml/behaviors".
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/xaml/behaviors", "Microsoft.Xaml.Behaviors")]
