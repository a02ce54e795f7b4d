namespace Ixdalin.Dralevo.ForensicSearch.Common.Models;

/// <summary>
/// The pages of the search wizard, in wizard order.
/// </summary>
public enum NavigationPage
{
    StartPage,
    CameraSelectionPage,
    DateTimeSelectionPage,
    SearchTypeSelectionPage,
    AttributePage,
    ConfigPage,
    ForensicSearchResultsPage,
    ErrorPage,
}
