/*
 * Drives page navigation inside one WPF Frame. Callers name a target by view model type. The
 * private NavigateAsync turns that type into a NavigationPage value and a page type through two
 * tables, resolves the view model and page from the service provider, notifies the outgoing and
 * incoming view models, and raises Navigating and Navigated around the switch. GoBackAsync and
 * GoForwardAsync encode a fixed order keyed on the current page: start, camera, date/time, search
 * type, attribute or config, then results.
 */
using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.ForensicSearch.Common.Services;
using Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;
using Ixdalin.Dralevo.ForensicSearch.Ui.Views;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace Ixdalin.Dralevo.ForensicSearch.Ui.Services
{
    public class WpfNavigationService : INavigationService
    {
        private ILogger<WpfNavigationService> _logger;
        private IServiceProvider _serviceProvider;
        private Frame _frame;

        #region Mappings

        /// <summary>
        /// Maps each view model type to the page type resolved for it; a type missing from this
        /// table or from pageMapping makes NavigateAsync throw at the indexer.
        /// </summary>
        private readonly Dictionary<Type, Type> viewMapping = new Dictionary<Type, Type>
        {
            [typeof(StartPageViewModel)] = typeof(StartPage),
            [typeof(CameraSelectionPageViewModel)] = typeof(CameraSelectionPage),
            [typeof(DateTimeSelectionPageViewModel)] = typeof(DateTimeSelectionPage),
            [typeof(SearchTypeSelectionPageViewModel)] = typeof(SearchTypeSelectionPage),
            [typeof(AttributePageViewModel)] = typeof(AttributePage),
            [typeof(ConfigPageViewModel)] = typeof(ConfigPage),
            [typeof(ResultPageViewModel)] = typeof(ResultPage),
            [typeof(ErrorPageViewModel)] = typeof(ErrorPage),
        };

        /// <summary>
        /// Gives the NavigationPage value that back and forward decisions switch on; GoForwardAsync
        /// also searches it in reverse to turn a page value back into a view model type.
        /// </summary>
        private readonly Dictionary<Type, NavigationPage> pageMapping = new Dictionary<Type, NavigationPage>
        {
            [typeof(StartPageViewModel)] = NavigationPage.StartPage,
            [typeof(CameraSelectionPageViewModel)] = NavigationPage.CameraSelectionPage,
            [typeof(DateTimeSelectionPageViewModel)] = NavigationPage.DateTimeSelectionPage,
            [typeof(SearchTypeSelectionPageViewModel)] = NavigationPage.SearchTypeSelectionPage,
            [typeof(AttributePageViewModel)] = NavigationPage.AttributePage,
            [typeof(ConfigPageViewModel)] = NavigationPage.ConfigPage,
            [typeof(ResultPageViewModel)] = NavigationPage.ForensicSearchResultsPage,
            [typeof(ErrorPageViewModel)] = NavigationPage.ErrorPage
        };

        #endregion

        /// <summary>
        /// Both hold the enum's default until the first navigation; previousPage lets the error
        /// page return to the page it was opened from.
        /// </summary>
        private NavigationPage previousPage;
        private NavigationPage currentPage;

        /// <summary>
        /// Only stored and announced through Updated; neither CanGoForward nor GoForwardAsync reads
        /// it in this class.
        /// </summary>
        private bool allowGoForward = true;

        public event EventHandler<NavigationEventArgs>? Navigating;
        public event EventHandler<NavigationEventArgs>? Navigated;
        public event EventHandler? Updated;

        public WpfNavigationService(ILogger<WpfNavigationService> logger, IServiceProvider serviceProvider, Frame frame)
        {
            _logger = logger;
            _serviceProvider = serviceProvider;
            _frame = frame;
        }

        /// <summary>
        /// StartPage and the results page report no way back; the pages listed here are exactly
        /// those GoBackAsync handles.
        /// </summary>
        public bool CanGoBack
        {
            get => currentPage switch
            {
                NavigationPage.CameraSelectionPage => true,
                NavigationPage.DateTimeSelectionPage => true,
                NavigationPage.SearchTypeSelectionPage => true,
                NavigationPage.AttributePage => true,
                NavigationPage.ConfigPage => true,
                NavigationPage.ErrorPage => true,
                _ => false,
            };
        }

        /// <summary>
        /// The listed pages match GoForwardAsync's cases; SearchTypeSelectionPage, StartPage and
        /// the results page have no fixed next page here.
        /// </summary>
        public bool CanGoForward
        {
            get => currentPage switch
            {
                NavigationPage.CameraSelectionPage => true,
                NavigationPage.DateTimeSelectionPage => true,
                NavigationPage.AttributePage => true,
                NavigationPage.ConfigPage => true,
                NavigationPage.ErrorPage => true,
                _ => false,
            };
        }

        public bool AllowGoForward
        {
            get => allowGoForward;
            set
            {
                allowGoForward = value;
                // Updated fires on every set, even when the value does not change.
                Updated?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// isBack is passed as true so the outgoing view model's OnNavigatedFromAsync can tell a
        /// back step; on pages without a case nothing happens.
        /// </summary>
        public async Task GoBackAsync()
        {
            switch (currentPage)
            {
                case NavigationPage.CameraSelectionPage:
                case NavigationPage.ErrorPage:
                    await NavigateAsync<StartPageViewModel>(null, true).ConfigureAwait(true);
                    break;

                case NavigationPage.DateTimeSelectionPage:
                    await NavigateAsync<CameraSelectionPageViewModel>(null, true).ConfigureAwait(true);
                    break;

                case NavigationPage.SearchTypeSelectionPage:
                    await NavigateAsync<DateTimeSelectionPageViewModel>(null, true).ConfigureAwait(true);
                    break;

                case NavigationPage.AttributePage:
                case NavigationPage.ConfigPage:
                    await NavigateAsync<SearchTypeSelectionPageViewModel>(null, true).ConfigureAwait(true);
                    break;
            }
        }

        public async Task GoForwardAsync()
        {
            switch (currentPage)
            {
                case NavigationPage.CameraSelectionPage:
                    await NavigateAsync<DateTimeSelectionPageViewModel>(null, isBack: false).ConfigureAwait(true);
                    break;

                case NavigationPage.DateTimeSelectionPage:
                    await NavigateAsync<SearchTypeSelectionPageViewModel>(null, isBack: false).ConfigureAwait(true);
                    break;

                case NavigationPage.AttributePage:
                case NavigationPage.ConfigPage:
                    await NavigateAsync<ResultPageViewModel>(null, isBack: false).ConfigureAwait(true);
                    break;

                case NavigationPage.ErrorPage:
                    // From the error page, forward returns to the page shown before the error. For
                    // example, ConfigPage followed by ErrorPage leaves previousPage as ConfigPage,
                    // so the reverse lookup yields ConfigPageViewModel. First throws if no entry
                    // has that value.
                    await NavigateAsync(pageMapping.First(x => x.Value == previousPage).Key, isBack: false).ConfigureAwait(false);
                    break;
            }
        }

        public async Task NavigateAsync<T>(object? args = null, bool isBack = false)
        {
            await NavigateAsync(typeof(T), args, isBack).ConfigureAwait(true);
        }

        private async Task NavigateAsync(Type t, object? args = null, bool isBack = false)
        {
            // State is switched before anything is awaited, so Navigating handlers and
            // CanGoBack/CanGoForward already see the target page; an unmapped type throws
            // KeyNotFoundException at the indexer.
            previousPage = currentPage;
            currentPage = pageMapping[t];

            Navigating?.Invoke(this, new NavigationEventArgs(previousPage, currentPage));

            // Hole ViewModel vom alten ViewModel-Typ
            var oldVmType = pageMapping.FirstOrDefault(x => x.Value == previousPage).Key;

            // Hole Instanz von IServiceProvider
            var oldVm = oldVmType is not null ? _serviceProvider.GetRequiredService(oldVmType) : null;

            // Hole Instanzen von IServiceProvider
            var newVm = _serviceProvider.GetRequiredService(t);
            var oldPageView = oldVmType is not null ? _serviceProvider.GetRequiredService(viewMapping[oldVmType]) as Page : null;
            // View models and pages come from the container rather than being created here; the
            // view model notified below is the page's DataContext only when the container returns
            // the same instance to both.
            var newPageView = _serviceProvider.GetRequiredService(viewMapping[t]) as Page;

            _logger.LogDebug("Navigating from {OldPage} page to {NewPage} page", previousPage, currentPage);

            // Benachrichtige altes ViewModel
            if (oldVm is INavigationAware oldVmNavigationAware)
            {
                // The outgoing view model finishes OnNavigatedFromAsync before the frame changes;
                // ConfigureAwait(true) resumes on the captured context, which the Frame call needs
                // when this runs on the UI thread.
                await oldVmNavigationAware.OnNavigatedFromAsync(isBack).ConfigureAwait(true);
            }

            _frame.Navigate(newPageView);

            // Benachrichtige neues ViewModel
            if (newVm is INavigationAware newVmNavigationAware)
            {
                // Arguments reach the new view model only after the frame was asked to show its
                // page.
                await newVmNavigationAware.OnNavigatedToAsync(args).ConfigureAwait(true);
            }

            // Navigated is raised last, after both view models were notified.
            Navigated?.Invoke(this, new NavigationEventArgs(previousPage, currentPage));
        }
    }
}
