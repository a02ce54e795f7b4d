/*
 * Holds the evolving state of a forensic search (chosen cameras, a UTC time window, selected
 * attributes and a config per camera) and turns it into one of four query-data objects. Mutators
 * raise DataChanged after changing state. SetCameras and SetTimeRange return early without raising
 * it when nothing differs. SetCameras and ResetConfigs align the config map with the camera list;
 * SetConfigs and UpdateConfig write entries by key. Callers check CanBuild before Build, which
 * throws when the state does not allow the requested query type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixdalin.Dralevo.Common.Exceptions;
using Ixdalin.Dralevo.ForensicSearch.Common.Models;

namespace Ixdalin.Dralevo.ForensicSearch.Common.Services
{
    public class DefaultQueryDataBuilder : IQueryDataBuilder
    {
        /// <summary>
        /// Order matters: SetCameras compares with SequenceEqual, and Build passes cameras on in
        /// this order.
        /// </summary>
        private readonly List<Camera> cameras = new List<Camera>();

        private readonly Dictionary<Camera, CameraConfig> configs = new Dictionary<Camera, CameraConfig>();

        private SelectedAttributes attributes = new SelectedAttributes();

        /// <summary>
        /// The default window is the last 30 minutes at construction; the two properties read the
        /// clock separately, so they can differ by a few ticks.
        /// </summary>
        public DateTime StartTimeUtc { get; private set; } = DateTime.UtcNow.AddMinutes(-30);

        public DateTime EndTimeUtc { get; private set; } = DateTime.UtcNow;

        public event EventHandler? DataChanged;

        public IReadOnlyCollection<Camera> Cameras => cameras.AsReadOnly();

        public SelectedAttributes Attributes => attributes;

        /// <summary>
        /// Each read copies the dictionary into a new list, so callers get a snapshot that later
        /// changes do not affect.
        /// </summary>
        public IReadOnlyCollection<CameraAndConfig> Configs =>
            configs.Select(x => new CameraAndConfig(x.Key, x.Value)).ToList().AsReadOnly();

        public IReadOnlyCollection<CameraAndConfig> ConfigsWithRule =>
            configs.Where(c => RuleExists(c.Value)).Select(x => new CameraAndConfig(x.Key, x.Value)).ToList().AsReadOnly();

        public IReadOnlyCollection<CameraAndConfig> ConfigsWithRuleAndThumbnail =>
            configs.Where(c => RuleExists(c.Value)).Where(c => ThumbnailExists(c.Value))
                .Select(x => new CameraAndConfig(x.Key, x.Value)).ToList().AsReadOnly();

        public bool HasAnyWithRule => configs.Any(c => RuleExists(c.Value));

        public bool HasAnyWithThumbnail => configs.Any(c => ThumbnailExists(c.Value));

        public bool HasAnyWithRuleAndThumbnail => configs.Any(c => RuleExists(c.Value) && ThumbnailExists(c.Value));

        /// <summary>
        /// All returns true on an empty map, so with no configs this and HasAllThumbnails report
        /// true.
        /// </summary>
        public bool HasAllRules => configs.All(c => RuleExists(c.Value));

        public bool HasAllThumbnails => configs.All(c => ThumbnailExists(c.Value));

        /// <summary>
        /// This is lazy over the live dictionary; changing configs while a caller enumerates it
        /// makes the enumeration throw.
        /// </summary>
        public IEnumerable<Camera> CamerasMissingRules =>
            configs.Where(c => !RuleExists(c.Value)).Select(c => c.Key);

        public IEnumerable<Camera> CamerasMissingThumbnails =>
            configs.Where(c => !ThumbnailExists(c.Value)).Select(c => c.Key);

        public IntermediateQueryData IntermediateData
        {
            get
            {
                // Absence is passed as null rather than an empty collection. When at least one
                // config has a rule, every config is passed, including those without one.
                IReadOnlyCollection<Camera>? cameras = Cameras.Count == 0 ? null : Cameras;
                IReadOnlyCollection<CameraAndConfig>? configs = HasAnyWithRule ? Configs : null;

                return new IntermediateQueryData(cameras, StartTimeUtc, EndTimeUtc, configs, Attributes);
            }
        }

        /// <summary>
        /// Allows 1 to 10 cameras; for example, 11 selected cameras make this false.
        /// </summary>
        private bool CanBuildForensicConfig => cameras.Count > 0 && cameras.Count <= 10;

        private bool CanBuildForensicIva => cameras.Count > 0 && HasAnyWithRule;

        private bool CanBuildDatabaseAvailableAttribute => cameras.Count > 0;

        private bool CanBuildDatabaseAttribute => cameras.Count > 0 && Attributes.HasAny;

        public void SetCameras(IEnumerable<Camera> cameras)
        {
            if (this.cameras.SequenceEqual(cameras))
            {
                return;
            }

            this.cameras.Clear();
            this.cameras.AddRange(cameras);

            IEnumerable<Camera> missingConfigs = this.cameras.Where(c => !configs.ContainsKey(c));
            // Materialized with ToList because removing from configs while a lazy query enumerates
            // it would throw.
            List<Camera> removeConfigs = configs.Where(c => !cameras.Contains(c.Key)).Select(c => c.Key).ToList();

            foreach (Camera missingConfig in missingConfigs)
            {
                // A fresh config has an empty script, empty bytes and a null thumbnail, so it
                // counts as having neither a rule nor a thumbnail.
                configs.Add(missingConfig, new CameraConfig(missingConfig, string.Empty, Array.Empty<byte>(), null));
            }

            foreach (Camera removeConfig in removeConfigs)
            {
                configs.Remove(removeConfig);
            }

            DataChanged?.Invoke(this, new EventArgs());
        }

        public void RemoveCameraAndConfig(Camera camera)
        {
            // List.Remove drops only the first match. The event is raised even if the camera was
            // not present.
            cameras.Remove(camera);
            configs.Remove(camera);

            DataChanged?.Invoke(this, new EventArgs());
        }

        public void SetTimeRange(DateTime startTimeUtc, DateTime endTimeUtc)
        {
            if (StartTimeUtc == startTimeUtc && EndTimeUtc == endTimeUtc)
            {
                return;
            }

            // Only a new start time clears thumbnails; moving just the end keeps them. Since
            // ResetThumbnails raises DataChanged itself, a start change raises the event twice.
            if (startTimeUtc != StartTimeUtc)
            {
                ResetThumbnails();
            }

            StartTimeUtc = startTimeUtc;
            EndTimeUtc = endTimeUtc;

            DataChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Has no equality check, so it always raises DataChanged.
        /// </summary>
        public void ResetTimeRange()
        {
            StartTimeUtc = DateTime.UtcNow.AddMinutes(-30);
            EndTimeUtc = DateTime.UtcNow;

            DataChanged?.Invoke(this, new EventArgs());
        }

        public void SetAttributes(Category category, IEnumerable<AttributeValue> included,
            IEnumerable<AttributeValue> excluded)
        {
            // The sequences are copied into lists, so later changes to the caller's collections do
            // not reach the stored selection.
            attributes = new SelectedAttributes(category, included.ToList().AsReadOnly(), excluded.ToList().AsReadOnly());

            DataChanged?.Invoke(this, new EventArgs());
        }

        public void RemoveAttribute(AttributeValue attributeValue)
        {
            // The value is dropped from both the included and the excluded list, and the category
            // is kept.
            attributes = new SelectedAttributes(attributes.Category, attributes.Included.Where(a => a != attributeValue).ToList().AsReadOnly(),
                attributes.Excluded.Where(a => a != attributeValue).ToList().AsReadOnly());

            DataChanged?.Invoke(this, new EventArgs());
        }

        public void ResetAttributes()
        {
            attributes = new SelectedAttributes();

            DataChanged?.Invoke(this, new EventArgs());
        }

        public void SetConfigs(IEnumerable<CameraAndConfig> cameraAndConfigs)
        {
            ArgumentNullHelper.ThrowIfNull(cameraAndConfigs, nameof(cameraAndConfigs));

            foreach (CameraAndConfig cameraAndConfig in cameraAndConfigs)
            {
                (Camera camera, CameraConfig config) = cameraAndConfig;
                // The indexer overwrites existing entries and adds new ones, so a camera not in
                // the camera list can gain a config here.
                configs[camera] = config;
            }

            DataChanged?.Invoke(this, new EventArgs());
        }

        public void UpdateConfig(CameraAndConfig cameraAndConfig)
        {
            ArgumentNullHelper.ThrowIfNull(cameraAndConfig, nameof(cameraAndConfig));

            (Camera camera, CameraConfig config) = cameraAndConfig;
            // Replaces the config or adds one for an unknown camera, as in SetConfigs.
            configs[camera] = config;

            DataChanged?.Invoke(this, new EventArgs());
        }

        public void ResetConfigs()
        {
            configs.Clear();

            foreach (Camera camera in cameras)
            {
                configs.Add(camera, new CameraConfig(camera, string.Empty, Array.Empty<byte>(), null));
            }

            DataChanged?.Invoke(this, new EventArgs());
        }

        public void SetThumbnail(Camera camera, byte[] thumbnail)
        {
            // Throws KeyNotFoundException when the camera has no config. The with expression
            // builds a copy that differs only in its thumbnail.
            configs[camera] = configs[camera] with { Thumbnail = thumbnail };

            DataChanged?.Invoke(this, new EventArgs());
        }

        public void ResetThumbnails()
        {
            // Keys are copied first because writing through the indexer while enumerating Keys
            // would invalidate the enumerator.
            foreach (Camera camera in configs.Keys.ToList())
            {
                configs[camera] = configs[camera] with { Thumbnail = null };
            }

            DataChanged?.Invoke(this, new EventArgs());
        }

        private static bool RuleExists(CameraConfig config)
        {
            // All three checks must pass. For example, a script containing "Task" with bytes {0,0}
            // fails on the byte test, while the same script with {0,1} passes.
            return !string.IsNullOrEmpty(config.RuleEngineScript) && config.ViprocConfig.Any(b => b != 0) && config.RuleEngineScript.Contains("Task");
        }

        private static bool ThumbnailExists(CameraConfig config)
        {
            return config.Thumbnail != null;
        }

        public bool CanBuild<TQueryData>() where TQueryData : IQueryData
        {
            Type type = typeof(TQueryData);

            // An unrecognized query type throws NotSupportedException instead of returning false.
            return type == typeof(ForensicConfigQueryData) ? CanBuildForensicConfig :
                type == typeof(ForensicIvaQueryData) ? CanBuildForensicIva :
                type == typeof(DatabaseAvailableAttributeQueryData) ? CanBuildDatabaseAvailableAttribute :
                type == typeof(DatabaseAttributeQueryData) ? CanBuildDatabaseAttribute :
                throw new NotSupportedException("Query type not supported");
        }

        public TQueryData Build<TQueryData>() where TQueryData : class, IQueryData
        {
            if (!CanBuild<TQueryData>())
            {
                throw new InvalidOperationException("Can not build the object in this state");
            }

            Type type = typeof(TQueryData);

            // A placeholder that every branch below overwrites or leaves by throwing.
            TQueryData query = default!;

            if (type == typeof(ForensicConfigQueryData))
            {
                query = (new ForensicConfigQueryData(this.cameras.ToList(), StartTimeUtc, EndTimeUtc) as TQueryData)!;
            }
            else if (type == typeof(ForensicIvaQueryData))
            {
                // Only cameras whose config passes RuleExists are included, and their configs are
                // keyed by camera Id, so ToDictionary throws if two such cameras share an Id.
                query = (new ForensicIvaQueryData(ConfigsWithRule.Select(x => x.Camera).ToList(), StartTimeUtc, EndTimeUtc,
                        configs.Where(c => RuleExists(c.Value)).ToDictionary(c => c.Key.Id, c => c.Value)) as
                    TQueryData)!;
            }
            else if (type == typeof(DatabaseAvailableAttributeQueryData))
            {
                query = (new DatabaseAvailableAttributeQueryData(this.cameras.ToList(), StartTimeUtc, EndTimeUtc) as TQueryData)!;
            }
            else if (type == typeof(DatabaseAttributeQueryData))
            {
                query = (new DatabaseAttributeQueryData(this.cameras.ToList(), StartTimeUtc, EndTimeUtc, attributes) as TQueryData)!;
            }
            else
            {
                throw new NotSupportedException("Query type not supported");
            }

            // The as casts yield null only on a type mismatch; since each branch checks the type
            // exactly, this guard normally does not fire.
            return query ?? throw new InvalidOperationException($"Could not cast to {typeof(TQueryData)}");
        }

        /// <summary>
        /// Unlike ResetConfigs, configs are cleared outright rather than rebuilt as empty entries,
        /// matching the now empty camera list.
        /// </summary>
        public void Reset()
        {
            cameras.Clear();

            StartTimeUtc = DateTime.UtcNow.AddMinutes(-30);
            EndTimeUtc = DateTime.UtcNow;

            attributes = new SelectedAttributes();

            configs.Clear();

            DataChanged?.Invoke(this, new EventArgs());
        }
    }
}
