/*
 * Exposes the camera status service's reports as a collection of display tuples for binding.
 */
namespace Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;

using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.ForensicSearch.Common.Services;

using CommunityToolkit.Mvvm.ComponentModel;

using System.Collections.ObjectModel;

public class CameraReportViewModel : ObservableRecipient
{
    private ICameraStatusService cameraStatusService;

    /// <summary>
    /// Initializes a new instance of the CameraReportViewModel class.
    /// </summary>
    public CameraReportViewModel(ICameraStatusService cameraStatusService)
    {
        this.cameraStatusService = cameraStatusService;
    }

    /// <summary>
    /// Builds a new collection on every read, so an earlier copy does not follow later service
    /// changes. Each tuple holds the camera name and an icon key from IsPtz (null gives null, true
    /// "camera_indoor", false "video") along with the report.
    /// </summary>
    public ObservableCollection<Tuple<string, string?, CameraReport>> CameraReports => new(cameraStatusService.CameraReports.Select(report => new Tuple<string, string?, CameraReport>(report.Key.Name, report.Key.IsPtz == null ? null : (bool)report.Key.IsPtz ? "camera_indoor" : "video", report.Value)));
}
