/*
 * Loads a thumbnail and a larger image for a search result the first time the Thumbnail property
 * is read. The getter starts GetThumbnailAsync once and returns null, and the load raises change
 * notifications when it finishes. A non-empty snapshot becomes the thumbnail, and the camera image
 * fetched for the same time becomes the full image. Otherwise the camera image is fetched with
 * retries and, when a bounding box is present, cropped to it. Each stored image is reduced to at
 * most ThumbnailWidth pixels wide and copied into a frozen bitmap that no longer refers to its
 * source.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.ForensicSearch.Common.Services;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using Microsoft.Extensions.Logging;

namespace Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;

/// <summary>
/// Represents a thumbnail view model that provides image and metadata for forensic search results.
/// </summary>
/// <remarks>The <see cref="ThumbnailViewModel"/> class is responsible for managing the display of thumbnails,
/// including loading, cropping, and resizing operations. It supports both snapshots and live thumbnails, with optional
/// cropping based on a bounding box. Thumbnails are fetched using the provided camera service and processed to meet the
/// specified constraints. This class is designed for use in scenarios requiring efficient image handling  and metadata
/// management for forensic search applications.</remarks>
public partial class ThumbnailViewModel : ObservableObject
{
    #region Fields

    private readonly ICameraService cameraService;
    private readonly Camera camera;
    private readonly DateTime time;
    private readonly bool allowFuzzyTiming;
    private readonly DetectedObjectViewModel? detectedObject;
    private readonly SnapShot? snapshot;
    private readonly ILogger<ThumbnailViewModel> logger;

    public const int ThumbnailWidth = 256;
    private const int MaxRetryCount = 3;
    private const int RetryDelay = 100;
    /// <summary>
    /// Requested when a bounding box will be cropped, so the crop is cut from a large image. The
    /// result is still reduced to ThumbnailWidth afterward.
    /// </summary>
    private const int CroppedThumbnailWidth = 10000;

    [ObservableProperty]
    private bool isCropped;

    [ObservableProperty]
    private bool isSnapshot;

    [ObservableProperty]
    private ImageSource? fullThumbnail;

    /// <summary>
    /// Backing field for Thumbnail, which is not a generated property, so GetThumbnailAsync raises
    /// its change notification by hand.
    /// </summary>
    private ImageSource? thumbnail;

    [ObservableProperty]
    private bool isImageLoadingFailed;

    /// <summary>
    /// Created by the Thumbnail getter, then disposed and cleared at the end of a load that
    /// completes.
    /// </summary>
    private CancellationTokenSource? getThumbnailCts;

    #endregion

    #region Constructors

    public ThumbnailViewModel(
        ICameraService cameraService,
        Camera camera,
        DateTime time,
        bool allowFuzzyTiming,
        DetectedObjectViewModel? detectedObject,
        SnapShot? snapshot,
        ILogger<ThumbnailViewModel> logger)
    {
        this.cameraService = cameraService;
        this.camera = camera;
        this.time = time;
        this.allowFuzzyTiming = allowFuzzyTiming;
        this.detectedObject = detectedObject;
        this.snapshot = snapshot;
        this.logger = logger;
    }
    #endregion

    #region Properties

    /// <summary>
    /// True only after a load has produced an image; false while loading and after a failed load.
    /// </summary>
    public bool IsImageLoaded => this.thumbnail is not null;

    /// <summary>
    /// Set once by the Thumbnail getter and never reset, so a failed load is not started again by
    /// later reads.
    /// </summary>
    public Task? ThumbnailTask { get; private set; }

    #endregion

    #region Methods

    private async Task GetThumbnailAsync(CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();
        BitmapSource? fullThumbnail = null;
        BitmapSource? thumbnail;
        // A null snapshot, null data or an empty array all make this false and take the camera
        // path.
        if (this.snapshot?.Data?.Length > 0)
        {
            this.IsSnapshot = true;
            thumbnail = LoadImage(this.snapshot.Data);
            ct.ThrowIfCancellationRequested();
            try
            {
                // Requests the exact time, unlike the retry path, which shifts it back 100 ms. Any
                // failure other than cancellation is only logged, and the snapshot is shown
                // without a full image.
                byte[]? data = await this.cameraService.GetThumbnailAsync(this.camera, this.time.ToUniversalTime(), ThumbnailViewModel.ThumbnailWidth, this.allowFuzzyTiming, ct).ConfigureAwait(false);
                if (data != null)
                {
                    fullThumbnail = LoadImage(data);
                }
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                this.logger.LogWarning(ex, "Could not load full image for snapshot; showing snapshot only.");
            }
        }
        else
        {
            this.IsSnapshot = false;
            // For example, with a bounding box this asks for 10000 pixels wide; without one it
            // asks for 256.
            int width = this.detectedObject?.BoundingBox is not null ? CroppedThumbnailWidth : ThumbnailWidth;
            fullThumbnail = await this.FetchThumbnailWithRetryAsync(ThumbnailViewModel.MaxRetryCount, width, ct).ConfigureAwait(false);
            if (fullThumbnail != null)
            {
                if (this.detectedObject?.BoundingBox is not null)
                {
                    // A box that misses the image makes CropImage return null, and the uncropped
                    // image is shown instead.
                    if (this.CropImage(fullThumbnail, this.detectedObject.BoundingBox) is { } croppedImage)
                    {
                        thumbnail = croppedImage;
                        this.IsCropped = true;
                    }
                    else
                    {
                        thumbnail = fullThumbnail;
                        this.IsCropped = false;
                    }
                }
                else
                {
                    // Only this success path clears the failure flag; the cropped path leaves it
                    // unchanged.
                    this.IsImageLoadingFailed = false;
                    thumbnail = fullThumbnail;
                }
            }
            else
            {
                // Always true here, because this branch runs only when nothing was fetched.
                this.IsImageLoadingFailed = fullThumbnail is null;
                thumbnail = fullThumbnail;
            }
        }

        // A cropped image was already reduced in CropImage, so this call only copies it again.
        this.thumbnail = thumbnail is null ? null : ThumbnailViewModel.LimitSizeAndRemoveSourceImageReference(thumbnail);
        this.FullThumbnail = fullThumbnail is null ? null : ThumbnailViewModel.LimitSizeAndRemoveSourceImageReference(fullThumbnail);
        // The thumbnail field and the flags were set without notification, so bindings are told
        // here after both images are assigned.
        this.OnPropertyChanged(nameof(this.Thumbnail));
        this.OnPropertyChanged(nameof(this.IsImageLoaded));
        this.OnPropertyChanged(nameof(this.IsImageLoadingFailed));
        this.getThumbnailCts?.Dispose();
        this.getThumbnailCts = null;
    }

    public ImageSource? Thumbnail
    {
        get
        {
            // The first read starts the load and returns null; bindings receive the image later
            // through PropertyChanged.
            if (this.thumbnail is null && this.ThumbnailTask is null)
            {
                this.getThumbnailCts = new CancellationTokenSource();
                this.ThumbnailTask = this.GetThumbnailAsync(this.getThumbnailCts.Token);
                return null;
            }
            return this.thumbnail;
        }
    }

    [RelayCommand]
    [SuppressMessage("Performance", "CA1822:Mark members as static", Justification = "Called from XAML with x:Bind")]
    public static void Unload()
    {
    }

    /// <summary>
    /// Makes up to retries requests and waits RetryDelay ms only between failed attempts. For
    /// example, with 3 retries and no data, the loop sends 3 requests, waits 100 ms twice and
    /// returns null. Exceptions from the service are not caught here.
    /// </summary>
    private async Task<BitmapSource?> FetchThumbnailWithRetryAsync(int retries, int width, CancellationToken ct)
    {
        int attempt = 1;
        while (attempt <= retries)
        {
            ct.ThrowIfCancellationRequested();
            byte[]? data = await this.cameraService.GetThumbnailAsync(this.camera, this.time.ToUniversalTime().AddMilliseconds(-100), width, this.allowFuzzyTiming, ct).ConfigureAwait(true);
            if (data != null)
            {
                return LoadImage(data);
            }
            else if (attempt < retries)
            {
                await Task.Delay(RetryDelay, ct).ConfigureAwait(true);
            }
            attempt++;
        }

        return null;
    }

    private BitmapSource? CropImage(BitmapSource bmp, BoundingBoxViewModel bbox)
    {
        // Box values are multiplied by pixel sizes, so they act as fractions of the image. For
        // example, a Left of 0.25 on a 1000-pixel-wide image gives 250. The casts truncate.
        int left = (int)(bbox.Left * bmp.PixelWidth);
        int top = (int)(bbox.Top * bmp.PixelHeight);
        int w = (int)(bbox.Width * bmp.PixelWidth);
        int h = (int)(bbox.Height * bmp.PixelHeight);

        Int32Rect fullRect = new(0, 0, bmp.PixelWidth, bmp.PixelHeight);
        Int32Rect bboxRect = new(left, top, w, h);
        // Clamps the box to the image, so a box that reaches past an edge is shrunk rather than
        // rejected.
        Int32Rect intersection = GetIntersection(fullRect, bboxRect);

        if ((intersection.IsEmpty || intersection.Width == 0 || intersection.Height == 0))
        {
            this.logger.LogError("Bounding box does not intersect with image: {BoundingBox} on image size {Width}x{Height}", bbox, bmp.PixelWidth, bmp.PixelHeight);
            return null;
        }

        CroppedBitmap cropped = new(bmp, intersection);
        cropped.Freeze();
        return ThumbnailViewModel.LimitSizeAndRemoveSourceImageReference(cropped);
    }

    /// <summary>
    /// Throws ArgumentException on an empty array. OnLoad decodes the whole stream during EndInit,
    /// so the stream can be disposed afterward. Freeze makes the image immutable, so it can be used
    /// from other threads.
    /// </summary>
    private static BitmapSource LoadImage(byte[] imageByteData)
    {
        if (imageByteData.Length == 0)
        {
            throw new ArgumentException("Image byte data cannot be empty.", nameof(imageByteData));
        }

        BitmapImage image = new();
        using (MemoryStream byteStream = new MemoryStream(imageByteData))
        {
            image.BeginInit();
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
            image.StreamSource = byteStream;
            image.UriSource = null;
            image.EndInit();
        }
        image.Freeze();
        return image;
    }

    /// <summary>
    /// For example, a = (0,0,100,100) and b = (80,90,50,50) give x1 = 80, y1 = 90, x2 = 100 and y2
    /// = 100, which yields (80,90,20,10). Rectangles that do not overlap, or that only touch, give
    /// Empty.
    /// </summary>
    private static Int32Rect GetIntersection(Int32Rect a, Int32Rect b)
    {
        int x1 = Math.Max(a.X, b.X);
        int y1 = Math.Max(a.Y, b.Y);
        int x2 = Math.Min(a.X + a.Width, b.X + b.Width);
        int y2 = Math.Min(a.Y + a.Height, b.Y + b.Height);

        int width = x2 - x1;
        int height = y2 - y1;

        return width > 0 && height > 0
            ? new Int32Rect(x1, y1, width, height)
            : Int32Rect.Empty;
    }

    /// <summary>
    /// Returns a new BitmapSource limited to the thumbnail width that holds no reference to the source image.
    /// </summary>
    private static BitmapSource LimitSizeAndRemoveSourceImageReference(BitmapSource source)
    {
        //scale down
        if (source.PixelWidth > ThumbnailWidth)
        {
            // For example, a 1024-pixel-wide source gives a scale of 0.25, which makes it 256 wide
            // with its height scaled the same. Narrower images are not enlarged.
            double scale = (double)ThumbnailWidth / source.PixelWidth;
            TransformedBitmap transformedBitmap = new(source, new ScaleTransform(scale, scale));
            transformedBitmap.Freeze();
            source = transformedBitmap;
        }

        //remove reference to source image
        WriteableBitmap writeableBitmap = new(source);
        // Frozen so the copy is immutable and can be shared across threads.
        writeableBitmap.Freeze();
        return writeableBitmap;
    }

    #endregion
}
