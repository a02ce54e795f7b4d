/*
 * Names the numeric tag ids that identify entries in a VCA configuration.
 * IVcaConfiguration.GetInfoTag takes a TagID, while its other tag methods take uint ids, so
 * callers cast between the two. The enum keeps the default int backing type, and every value is
 * nonnegative and below 0x10000, so a cast to uint keeps the number unchanged. The numbers are not
 * contiguous: values such as 25, 28, 30 or 54 to 62 have no name, so casting one of them gives an
 * unnamed TagID and Enum.IsDefined reports false.
 */
namespace Britetec.VidosLite
{
    /// <summary>
    /// Vidos-Lite tag ids.
    /// </summary>
    public enum TagID
    {
        SettingsObjectBasedVCA = 0,
        TamperDetection = 1,
        ImageArea = 2,
        ObjectSize = 3,
        ObjectAspectRatio = 4,
        DirectionOfMotion2D = 5,
        Speeding2D = 6,
        CellChange = 7,
        SettingsBlockBasedVMD = 8,
        ExtendedSettingsObjectBasedVCA = 9,
        LoiteringSettings = 10,
        IdleObject = 11,
        RemovedObject = 12,
        TrajectorySettings = 13,
        InternalSettingsObjectBasedVCA = 14,
        InternalSettingsTamperDetection = 15,

        /// <summary>
        /// The numbering carries on from InternalSettingsTamperDetection at 15 with no gap up to
        /// 24.
        /// </summary>
        VcaContainer = 16,
        Script = 17,
        TamperDetection2 = 18,
        ColorSettings = 19,
        LineSettings = 20,
        TrackSettings = 21,
        HSVSettings = 22,
        HSVHistogramSettings = 23,
        HeadDetectionSettings = 24,


        SettingsCrowdAnalysis = 26,
        BlockTrackingSettings = 27,

        FlowDetectorSettings = 29,

        DeviceCapabilities = 31,
        AdditionalCalibrationInformation = 32,

        CrowdDensityEstimationSettings = 34,
        ObjectClassificationSettings = 35,
        BasicSettingsObjectBasedVca2 = 36,
        SensitivitySettingsObjectBasedVca = 37,
        FaceDetectionSettings = 39,

        FireDetectionSettings = 42,

        ConfigInfo = 48,
        AlarmBitMask = 49,
        SetOption = 50,
        ConfigName = 51,
        AggregationTime = 52,
        MotionDebounceTime = 53,
        /// <summary>
        /// Limits at 63 starts a contiguous run that ends at 81, after which 82 and 83 are skipped.
        /// </summary>
        Limits = 63,
        ObjectSizeSettings = 64,
        CameraSettings = 65,
        CameraSettingsWorldCoordinateSystem = 66,
        SensitivityMaskBlockBased = 67,
        SensitivityMaskPolygonBased = 68,
        IdleObjectDetectionSettings = 69,
        TrackingSettings = 70,
        NoiseSuppressionSettings = 71,
        SettingsBlockBasedVMD2 = 72,
        TamperDetection3 = 73,
        CrowdDensityEstimatorSettings2 = 74,
        FrameResolution = 75,
        InteriorCameraCalibration = 76,
        SensitiveArea3 = 77,
        TamperDetection4 = 78,
        FlameDetectionSettings = 79,
        SmokeDetectionSettings = 80,
        FireDetectionMask = 81,

        BrightnessTamperDetection = 84,
        GlobalCameraSettings = 85,
        GlobalCameraSettingsWorldCoordinateSystem = 86,
        DomePTZPosition = 87,
        ManOverboardMaskStartArea = 88,
        ManOverboardDetection = 89,
        ObjectOutputSettings = 90,
        OrientationTamperDetection = 91,
        PrivacyMaskSettings = 93,
        OutlierDetection = 94,
        ObjectClasses = 95,
        ParameterRange = 96,
        AIDetectorSettings = 97,
        ObjectAttributes = 98,
        GunTrackingSettings = 99,
        SnapshotExtractionSettings = 100,
        ConnectedTrailerSettings = 101,

        /// <summary>
        /// From here the ids are written in hexadecimal; 0x101 is 257, well above the last small id
        /// of 101.
        /// </summary>
        SODDetectorName = 0x101,
        SODSampleZipFile = 0x102,

        TrafficDetector = 0x110,
        TrafficDetectorIds = 0x111,

        /// <summary>
        /// The camera ids fall into groups: 0x1000 to 0x1002, 0x1020 to 0x1023, 0x1040 to 0x1045,
        /// 0x1060 to 0x1066, and 0x1100.
        /// </summary>
        CameraOrientation = 0x1000,
        CameraPosition = 0x1001,
        CameraSurrounding = 0x1002,
        CameraLensFunction = 0x1020,
        CameraOpticalAxis = 0x1021,
        CameraFocalLength = 0x1022,
        CameraOpeningRatios = 0x1023,
        CameraCalibrationElements = 0x1040,
        CameraAdjustedCalibrationElements = 0x1041,
        CameraHorizonLine = 0x1042,
        CameraDetectionLimitLine = 0x1043,
        CameraCalibrationEstimationInfo = 0x1044,
        CameraCalibrationElementsPosition = 0x1045,
        CameraLensFunctionInternal = 0x1060,
        CameraOpticalAxisInternal = 0x1061,
        CameraFocalLengthInternal = 0x1062,
        CameraEffectiveSensorSize = 0x1063,
        CameraMovingPlatformOrientation = 0x1064,
        CameraSensorOrientationInfo = 0x1065,
        CameraGlobalElevation = 0x1066,
        CameraErrorDescription = 0x1100,

        /// <summary>
        /// Each of these equals the matching SOD id above with bit 0x8000 set: 0x101 | 0x8000 =
        /// 0x8101, and 0x102 | 0x8000 = 0x8102.
        /// </summary>
        SODDetector = 0x8101,
        SODSamples = 0x8102,

        ManOverboardCameraSettings = 0xFF10,
        ManOverboardAccentuatedStartArea = 0xFF11,
    }
}
