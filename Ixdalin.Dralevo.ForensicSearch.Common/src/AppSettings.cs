/*
 * Holds application settings with defaults: two ports, event-count limits and nested feature
 * flags. When bound through Microsoft.Extensions.Configuration, the ports read from the keys
 * FSS_BIND_PORT and FSS_RTSP_PORT rather than their property names. Any key left unset keeps its
 * initializer value.
 */
using Microsoft.Extensions.Configuration;

namespace Ixdalin.Dralevo.ForensicSearch.Common
{
    public class AppSettings
    {
        /// <summary>
        /// With this attribute the binder matches only FSS_BIND_PORT, so a key named JsonRpcPort is
        /// ignored.
        /// </summary>
        [ConfigurationKeyName("FSS_BIND_PORT")]
        public int JsonRpcPort { get; set; } = 5051;

        [ConfigurationKeyName("FSS_RTSP_PORT")]
        public int RtspPort { get; set; } = 8554;

        public int MaxNumberOfEvents { get; set; } = 1000;

        public int MaxNumberOfEventsWarningThreshold { get; set; } = 200;

        /// <summary>
        /// Created up front so the section is never null when configuration omits it.
        /// </summary>
        public FeatureManagement FeatureManagement { get; set; } = new FeatureManagement();
    }

    public class FeatureManagement
    {
        /// <summary>
        /// Every parameter is optional, so new FeatureManagement() turns each feature off.
        /// </summary>
        public FeatureManagement(
            bool featureMenuBar = false,
            bool featureStatusBar = false,
            bool featurePlayerFullScreen = false,
            bool featureAttributes = false,
            bool featureLockScreen = false,
            bool featureBookmark = false)
        {
            FeatureMenuBar = featureMenuBar;
            FeatureStatusBar = featureStatusBar;
            FeaturePlayerFullScreen = featurePlayerFullScreen;
            FeatureAttributes = featureAttributes;
            FeatureLockScreen = featureLockScreen;
            FeatureBookmark = featureBookmark;
        }

        public bool FeatureMenuBar { get; set; }

        public bool FeatureStatusBar { get; set; }

        public bool FeaturePlayerFullScreen { get; set; }

        public bool FeatureAttributes { get; set; }

        public bool FeatureLockScreen { get; set; }

        public bool FeatureBookmark { get; set; }
    }
}
