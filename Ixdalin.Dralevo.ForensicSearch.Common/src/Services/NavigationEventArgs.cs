using System;
using Ixdalin.Dralevo.ForensicSearch.Common.Models;

namespace Ixdalin.Dralevo.ForensicSearch.Common.Services
{
    /// <summary>
    /// Represents the data associated with a navigation event, including the source and destination pages.
    /// </summary>
    /// <remarks>This class provides information about the navigation transition, specifically the pages
    /// involved in the navigation.</remarks>
    public class NavigationEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the navigation page that the user is transitioning from.
        /// </summary>
        public NavigationPage FromPage { get; }

        /// <summary>
        /// Gets the navigation page that the user is transitioning to.
        /// </summary>
        public NavigationPage ToPage { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="NavigationEventArgs"/> class, representing navigation between
        /// two pages.
        /// </summary>
        /// <param name="fromPage">The source page from which navigation occurs.</param>
        /// <param name="toPage">The destination page to which navigation occurs.</param>
        public NavigationEventArgs(NavigationPage fromPage, NavigationPage toPage)
        {
            // Both pages are stored as given, with no check on their values. The properties are
            // getter-only, so the pair cannot change after construction and every handler sees the
            // same transition.
            FromPage = fromPage;
            ToPage = toPage;
        }
    }
}
