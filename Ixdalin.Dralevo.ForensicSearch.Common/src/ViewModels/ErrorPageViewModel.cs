/*
 * Backs the error page with a camera status report, which is rebuilt from the status service each
 * time the page is navigated to. Each of those navigations also tells the navigation service that
 * going forward is allowed.
 */
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using Ixdalin.Dralevo.ForensicSearch.Common.Services;

namespace Ixdalin.Dralevo.ForensicSearch.Common.ViewModels
{
    public sealed partial class ErrorPageViewModel : ObservableObject, INavigationAware
    {
        [ObservableProperty]
        private CameraReportViewModel cameraReportViewModel;
        private readonly ICameraStatusService cameraStatusService;
        private readonly INavigationService navigationService;

        public ErrorPageViewModel(ICameraStatusService cameraStatusService, INavigationService navigationService)
        {
            this.cameraStatusService = cameraStatusService;
            this.navigationService = navigationService;
            // The field is set directly, so a report exists before the first navigation and no
            // property change is raised.
            cameraReportViewModel = new CameraReportViewModel(this.cameraStatusService);
        }

        public Task OnNavigatedToAsync(object args = null)
        {
            // Assigning the generated property notifies the view of the new report.
            CameraReportViewModel = new CameraReportViewModel(this.cameraStatusService);
            navigationService.AllowGoForward = true;
            return Task.CompletedTask;
        }

        public Task OnNavigatedFromAsync(bool isBack = false)
        {
            return Task.CompletedTask;
        }
    }
}
