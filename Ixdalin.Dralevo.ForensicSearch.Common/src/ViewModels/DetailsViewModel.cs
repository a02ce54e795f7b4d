/*
 * Shows the event selected elsewhere in the app and offers two actions on it. Once activated, the
 * recipient base registers this class for SelectedEventChangedMessage. Receive converts the
 * message's model into an IvaEventViewModel through the dispatcher service. Setting SelectedEvent
 * rebuilds Renderer and re-checks whether both commands can run. CreateBookmark stores the event
 * and broadcasts the stored bookmark, while RunSearch loads the event's attributes into the shared
 * query builder and then navigates to the result page.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Ixdalin.Dralevo.ForensicSearch.Common.Extensions;
using Ixdalin.Dralevo.ForensicSearch.Common.Messages;
using Ixdalin.Dralevo.ForensicSearch.Common.Services;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Linq;
using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Ixdalin.Dralevo.ForensicSearch.Common.ViewModels
{
    public partial class DetailsViewModel : ObservableRecipient, IRecipient<SelectedEventChangedMessage>, IDetailsViewModel
    {
        /// <summary>
        /// Nothing is logged through this field here; it is passed to ToViewModel when an incoming
        /// event is converted.
        /// </summary>
        private readonly ILogger<ThumbnailViewModel> thumbnailLogger;
        private readonly IBookmarkService bookmarkService;
        private readonly ICameraService cameraService;
        private readonly IDispatcherService dispatcherService;
        private readonly IQueryDataBuilder queryDataBuilder;
        private readonly INavigationService navigationService;

        /// <summary>
        /// Each assignment raises CanExecuteChanged on both commands, so controls bound to them
        /// follow the selection, and the generated setter also calls OnSelectedEventChanged.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(CreateBookmarkCommand))]
        [NotifyCanExecuteChangedFor(nameof(RunSearchCommand))]
        private IvaEventViewModel selectedEvent;

        [ObservableProperty]
        private AttributeRendererViewModel renderer;

        public FeatureManagement FeatureManagement { get; }

        public IMediaPlayerViewModel MediaPlayerViewModel { get; }

        public DetailsViewModel(
            ILogger<ThumbnailViewModel> thumbnailLogger,
            IMessenger messenger,
            IOptions<AppSettings> options,
            IBookmarkService bookmarkService,
            ICameraService cameraService,
            IDispatcherService dispatcherService,
            IMediaPlayerViewModel mediaPlayerViewModel,
            IQueryDataBuilder queryDataBuilder,
            INavigationService navigationService) : base(messenger)
        {
            this.thumbnailLogger = thumbnailLogger;
            this.bookmarkService = bookmarkService;
            this.cameraService = cameraService;
            this.dispatcherService = dispatcherService;
            this.queryDataBuilder = queryDataBuilder;
            this.navigationService = navigationService;

            FeatureManagement = options.Value.FeatureManagement;
            MediaPlayerViewModel = mediaPlayerViewModel;
        }

        public bool CanBookmark => SelectedEvent != null;

        /// <summary>
        /// Needs at least one attribute; a null event, a null detected object or a null attribute
        /// list all give false.
        /// </summary>
        public bool CanRunSearch => SelectedEvent?.DetectedObject?.Attributes is not null && SelectedEvent.DetectedObject.Attributes.Count > 0;


        public void Receive(SelectedEventChangedMessage message)
        {
            // A null message value clears SelectedEvent, which disables both commands.
            dispatcherService.Invoke(
                () =>
                {
                    SelectedEvent = message.Value?.ToViewModel(cameraService, thumbnailLogger);
                },
                DispatcherPriority.Background);
        }

        [RelayCommand(CanExecute = nameof(CanBookmark))]
        private void CreateBookmark()
        {
            var model = bookmarkService.AddBookmark(SelectedEvent.ToModel());

            Messenger.Send(new NewBookmarkMessage(model));
        }

        /// <inheritdoc />
        bool IDetailsViewModel.IsActive
        {
            // Lets code that holds only the interface turn message registration on and off through
            // the recipient base's IsActive.
            get => IsActive;
            set => IsActive = value;
        }

        partial void OnSelectedEventChanged(IvaEventViewModel value)
        {
            if (value is null) return;

            var attributes = value.DetectedObject?.Attributes;
            if (attributes is not null)
            {
                // A new renderer is built for each selected event that has an attribute list.
                Renderer = new AttributeRendererViewModel(attributes);
            }
            else
            {
                Renderer = null;
            }
        }

        [RelayCommand(CanExecute = nameof(CanRunSearch))]
        private async Task RunSearchAsync()
        {
            // The can-execute check only looks at attributes, so an event without a category
            // reaches this point and returns without searching.
            if (SelectedEvent?.DetectedObject?.Category is not null)
            {
                // Only attributes that have an IncludedValue contribute: each value is converted
                // to its model form and nulls are dropped, so two attributes with one included
                // value between them yield one filter.
                var attributes = SelectedEvent.DetectedObject.Attributes.Select(a => a.IncludedValue?.ToModel())
                    .Where(a => a != null)
                    .Select(a => a);

                // The third argument is an empty collection. The builder is filled before
                // navigating, so it already holds these values when the result page is shown.
                queryDataBuilder.SetAttributes(SelectedEvent.DetectedObject.Category.Value, attributes, []);
                await navigationService.NavigateAsync<ResultPageViewModel>().ConfigureAwait(true);
            }
        }
    }
}
