/*
 * Holds a VCA configuration both as a big-endian byte image and as a parsed list of tags, and
 * keeps the two in step. Initialize copies the bytes, and the nested VcaConfigTagList parses them
 * into a ConfigId and tags. Some of those tags are VcaConfigContainer tags, each wrapping a whole
 * nested VcaConfiguration. The insert, add and remove methods call FlushCache on the configuration
 * whose tags they change, which drops its cached bytes so that the Buffer getter rebuilds them
 * from the tag list's Payload on the next read. Container lookups match the algorithm family in
 * the upper 16 bits, while container removal matches the exact id. Static helpers turn config ids
 * into display names and convert between integer arrays and big-endian bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using AlgorithmId = Britetec.VidosLite.VcaConfig.AlgorithmId;

namespace Britetec.VidosLite
{
    /// <summary>
    /// A configuration whose ConfigId is 0 counts as empty: GetTag, GetAllTags and GetTags return
    /// null, and InsertTag, AddTag and RemoveTag return false.
    /// </summary>
    public class VcaConfiguration : IVcaConfiguration
    {
        /// <summary>
        /// Cached byte image; it is null after FlushCache until the Buffer getter regenerates it
        /// from Tags.Payload.
        /// </summary>
        private byte[] _configuration;
        /// <summary>
        /// Set only through SetParent; FlushCache forwards the flush to it before clearing this
        /// object's own cache.
        /// </summary>
        private VcaConfigContainer _parent;

        /// <summary>
        /// Builds the payload from the UTF-8 option bytes, one zero byte, the value bytes and a
        /// trailing zero byte, because the array is two longer than both strings and starts zeroed;
        /// for opt "a" and val "bc" the payload is 61 00 62 63 00. AddInfoTag appends it, so
        /// repeated calls add more SetOption tags rather than replacing one.
        /// </summary>
        public bool SetSetOptionTag(string opt, string val)
        {
            var optByte = System.Text.Encoding.UTF8.GetBytes(opt);
            var valByte = System.Text.Encoding.UTF8.GetBytes(val);
            var arr = new byte[optByte.Length + valByte.Length + 2];
            System.Buffer.BlockCopy(optByte, 0, arr, 0, optByte.Length);
            System.Buffer.BlockCopy(valByte, 0, arr, optByte.Length+1, valByte.Length);
            var tag = new VcaConfigTag((uint)TagID.SetOption, arr);
            return AddInfoTag(tag);
        }

        /// <summary>
        /// Wraps the byte as a one-byte ConfigInfo tag and stores it with SetInfoTag, which
        /// replaces an earlier tag with that id and returns false when this configuration has no
        /// containers.
        /// </summary>
        public bool SetConfigInfoTag(byte id)
        {
            var arr = new byte[]{id};
            var tag = new VcaConfigTag((uint)TagID.ConfigInfo, arr);
            return SetInfoTag(tag);   
        }

        /// <summary>
        /// Lists the Configuration.Id of each direct container tag in tag order; containers nested
        /// inside those are not included, and repeated ids appear once per tag.
        /// </summary>
        public List<uint> ContainerIds => Tags.TagList.Where(tag => tag.Id == (uint)TagID.VcaContainer)
            .Select(tag => ((VcaConfigContainer)tag).Configuration.Id).ToList();

        /// <summary>
        /// Parsed view of the current bytes, replaced on each Initialize call whose buffer is
        /// longer than four bytes.
        /// </summary>
        protected VcaConfigTagList Tags { get; private set; }

        /// <summary>
        ///     Global ID.
        /// </summary>
        public uint Id
        {
            get => Tags.ConfigId;
            // Changes only Tags.ConfigId and leaves _configuration as it is. The constructors that
            // set Id do so right after Initialize of an empty image, and parsing that image has
            // already cleared the cache.
            set => Tags.ConfigId = value;
        }

        /// <summary>
        ///     Return last error string.
        /// </summary>
        public string Error => Tags.Error;

        /// <summary>
        ///     Return byte presentation of configuration.
        /// </summary>
        public byte[] Buffer
        {
            // Returns the cached bytes or, after a flush, serialises Tags.Payload and caches the
            // result. The setter re-parses through Initialize and ignores its success flag, so a
            // buffer of four bytes or fewer leaves the configuration unchanged.
            get => _configuration ?? (_configuration = Tags?.Payload);
            set => Initialize(value);
        }

        /// <summary>
        ///     Returns the total size of the config
        /// </summary>
        public uint Length => Buffer == null ? 0 : (uint) Buffer.Length;

        /// <summary>
        /// Links this configuration to the container tag whose FlushCache is called from
        /// FlushCache.
        /// </summary>
        public void SetParent(VcaConfigContainer parent)
        {
            _parent = parent;
        }


        /// <summary>
        /// Reads the whole file into one array and parses it with Initialize; an I/O exception, an
        /// empty read or a failed parse gives false. A file longer than four bytes that fails the
        /// check has still replaced the current bytes and tags, because Initialize assigns them
        /// before checking.
        /// </summary>
        public bool LoadFromFile(string path)
        {
            try
            {
                var stream = new FileStream(path, FileMode.Open);
                var bytes = new byte[stream.Length];
                var count = stream.Read(bytes, 0, (int)stream.Length);
                stream.Close();
                return count > 0 && Initialize(bytes);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes Buffer, which is rebuilt from the tags if the cache was flushed, and
        /// FileMode.Create overwrites an existing file. A null or empty buffer writes nothing and
        /// still returns true; only an exception while writing returns false.
        /// </summary>
        public bool SaveToFile(string path)
        {
            if (Buffer != null && Buffer.Length != 0)
            {
                try
                {
                    var file = new FileStream(path, FileMode.Create);
                    file.Write(Buffer, 0, Buffer.Length);
                    file.Close();
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Signal the config to flush his cached buffer
        /// </summary>
        public void FlushCache()
        {
            // The parent is told first, then the cached bytes are dropped so the next Buffer read
            // re-serialises the tag list.
            _parent?.FlushCache();
            _configuration = null;
        }

        /// <summary>
        /// Returns the number of containers in the configuration.
        /// </summary>
        public int NumberOfContainer()
        {
            // Counts only direct container tags, by tag id, and not containers nested inside them.
            return Tags.TagList.Count(x => x.Id == (uint)TagID.VcaContainer);
        }

        /// <summary>
        ///     If this is a calibrated config, it returns true
        /// </summary>
        public bool IsCalibrated
        {
            get
            {
                // No bytes, or no viproc configuration from GetViproc, means uncalibrated;
                // otherwise the camera settings tags of that configuration decide.
                if (Length == 0)
                    return false;

                var container = GetViproc();
                if (container == null)
                    return false;


                var specific = container.GetTag((uint) TagID.CameraSettings) as VcaCameraSettings;
                var global = container.GetTag((uint) TagID.GlobalCameraSettings) as VcaGlobalCameraSettings;

                if (specific != null)
                {
                    if (global != null)
                    {
                        bool Calibrated;

                        // When exactly one of Calibrated and UseGlobalCameraCalibration is set,
                        // the specific flag decides: Calibrated true with UseGlobal false gives
                        // true, and Calibrated false with UseGlobal true gives false. When both
                        // are set or both are clear, the global settings decide.
                        if (specific.Calibrated ^ specific.UseGlobalCameraCalibration)
                            Calibrated = specific.Calibrated;
                        else
                            Calibrated = global.Calibrated;

                        return Calibrated;
                    }
                    else
                        return specific.Calibrated;
                }

                // Without specific settings the global flag alone decides, and with neither tag
                // the result is false.
                if (global != null)
                    return global.Calibrated;

                return false;
            }
        }

        /// <summary>
        ///     Initialize an new instance of VcaConfiguration
        /// </summary>
        public VcaConfiguration()
        {
            // Eight zero bytes parse to ConfigId 0 with no tags, which the other members treat as
            // an empty configuration.
            Initialize(new byte[8]);
        }

        /// <summary>
        ///     Initialize an new instance of VcaConfiguration with new configuration id.
        /// </summary>
        /// <param name="id">Configuration id to begin.</param>
        public VcaConfiguration(uint id)
        {
            // Starts from the empty image and then sets the id, so Buffer later serialises to the
            // four id bytes followed by the four-byte terminator.
            Initialize(new byte[8]);
            Id = id;
        }

        /// <summary>
        ///     Initialize an new instance of VcaConfiguration with byte presentation.
        /// </summary>
        /// <param name="buffer">byte presentation of configuration.</param>
        public VcaConfiguration(byte[] buffer)
        {
            // Falls back to the empty image when parsing fails. For a buffer of four bytes or
            // fewer, Initialize returns false before touching any state, so this fallback is what
            // sets Tags.
            if (!Initialize(buffer))
            {
                Initialize(new byte[8]);
            }
        }

        /// <summary>
        ///     Initialize an new instance of VcaConfiguration with byte presentation and a ruleengine script.
        /// </summary>
        /// <param name="viprocbuffer">byte presentation of configuration.</param>
        public VcaConfiguration(byte[] viprocbuffer, string ruleenginescript)
        {
            // Parses the given bytes as a standalone configuration, and its id becomes the id of
            // the new outer configuration.
            VcaConfiguration viprocconfig = new VcaConfiguration(viprocbuffer);

            Initialize(new byte[8]);
            Id = viprocconfig.Id;
            // The viproc configuration is copied into the first container. If its id is 0, the
            // outer id is 0 as well, so this AddContainer and the later one both return false and
            // the check below resets to the empty image.
            AddContainer(viprocconfig);

            VcaConfiguration ruleengine = new VcaConfiguration((uint)AlgorithmId.RuleEngine_6_3);
            // The script text is wrapped as a zip-encoded VcaScript tag inside a separate
            // rule-engine configuration.
            VcaScript script = new VcaScript((uint)AlgorithmId.RuleEngine_6_3, VcaScript.EncodingType.ZipEncoded, ruleenginescript);
            
            // If either the script tag or the second container cannot be added, everything built
            // so far, including the viproc container, is replaced by the empty image.
            if(!ruleengine.AddTag(script) || !AddContainer(ruleengine))
            {
                Initialize(new byte[8]);
            }
        }

        /// <summary>
        ///     Initialize an new instance of VcaConfiguration with byte presentation
        /// </summary>
        /// <param name="buffer">buffer presentation of configuration</param>
        /// <param name="index">position in buffer where the configuration begins</param>
        /// <param name="length">length of configuration</param>
        public VcaConfiguration(byte[] buffer, int index, int length)
        {
            // Initialize copies only the slice that starts at index with the given length into a
            // new array, so the configuration does not keep the caller's array as its image.
            if (!Initialize(buffer, index, length))
            {
                Initialize(new byte[8]);
            }
        }

        /// <summary>
        ///     Initialize an new instance of VcaConfiguration with new configuration id and byte presentation.
        /// </summary>
        /// <param name="id">Configuration id</param>
        /// <param name="buffer">byte presentation of configuration.</param>
        public VcaConfiguration(uint id, byte[] buffer)
        {
            // The buffer holds tag data without an id, and Initialize prepends the given id as
            // four big-endian bytes; with id 0 nothing is prepended and the buffer's own first
            // four bytes become the id.
            if (!Initialize(buffer, 0, buffer.Length, id))
            {
                Initialize(new byte[8]);
            }
        }

        /// <summary>
        ///     Initialize an new instance of VcaConfiguration with a VcaConfiguration object.
        /// </summary>
        public VcaConfiguration(VcaConfiguration config)
        {
            // Goes through the source's Buffer, which is re-serialised first if the source's cache
            // was flushed, and Initialize copies it into a new array for this object.
            if (!Initialize(config.Buffer))
            {
                Initialize(new byte[8]);
            }
        }

        private bool Initialize(byte[] buffer)
        {
            // A null buffer becomes length 0, which Initialize rejects without changing state.
            return Initialize(buffer, 0, buffer?.Length ?? 0);
        }

        /// <summary>
        /// Requires a non-null buffer longer than four bytes; otherwise it returns false and keeps
        /// the current bytes and tags. Once past that test it replaces both before checking, so a
        /// false result from the check still leaves the new parse in place.
        /// </summary>
        private bool Initialize(byte[] buffer, int index, int length, uint id = 0)
        {
            var rv = false;
            if (buffer != null && length > 4)
            {
                // A nonzero id reserves four leading bytes for itself; with id 0 the buffer is
                // taken to start with its own id.
                var offset = id != 0 ? 4 : 0;
                _configuration = new byte[length + offset];

                Array.Copy(buffer, index, _configuration, offset, length);
                if (offset != 0)
                {
                    // Writes the id big-endian from the last byte backwards: for 0x12345678 the
                    // loop stores 0x78 at index 3, then 0x56 and 0x34, and 0x12 at index 0.
                    for (var i = 3; i >= 0; --i)
                    {
                        _configuration[i] = (byte)(id & 0xff);
                        id >>= 8;
                    }
                }
                // Parsing reads this object's Buffer, which is the array just built, and flushes
                // it when the parsed length differs from the array length.
                Tags = new VcaConfigTagList(this);

                // Success depends on this configuration's Tags.Error being empty.
                if (CheckConfiguration(this))
                    rv = true;
            }
            return rv;
        }

        public bool SetAlarmMask(byte[] mask)
        {
            // SetInfoTag replaces an earlier tag with the same id in the info container.
            var maskTag = new VcaConfigAlarmBitMask {Mask = mask};
            return SetInfoTag(maskTag);
        }

        public VcaConfigAlarmBitMask GetAlarmMask()
        {
            // Returns null when there is no info container, no such tag, or a tag of another type.
            return GetInfoTag(TagID.AlarmBitMask) as VcaConfigAlarmBitMask;
        }

        public bool SetAggregationTime(byte time)
        {
            return SetInfoTag(new VcaConfigAggregationTime(time));
        }

        public byte GetAggregationTime()
        {
            var tag = GetInfoTag(TagID.AggregationTime) as VcaConfigAggregationTime;
            // A result of 0 stands both for a missing tag and for a stored time of 0.
            return tag?.Time ?? 0;
        }

        public bool SetMotionDebounceTime(byte time)
        {
            return SetInfoTag(new VcaConfigMotionDebounceTime(time));
        }

        public byte GetMotionDebounceTime()
        {
            var tag = GetInfoTag(TagID.MotionDebounceTime) as VcaConfigMotionDebounceTime;
            // As with the aggregation time, 0 covers both a missing tag and a stored 0.
            return tag?.Time ?? 0;
        }

        /// <summary>
        /// Refuses when the configuration has no containers at all. An existing ConfigInfo-family
        /// container receives the tag through InsertTag, which replaces a tag with the same id;
        /// otherwise a new ConfigInfo configuration holding just this tag is appended as a
        /// container.
        /// </summary>
        public bool SetInfoTag(VcaConfigTag tag)
        {
            if (NumberOfContainer() == 0)
                return false;

            var infoCont = Tags.FindContainer((uint) AlgorithmId.ConfigInfo);
            if (infoCont != null)
                return infoCont.Configuration.InsertTag(tag);

            var cfg = new VcaConfiguration((uint) AlgorithmId.ConfigInfo);
            cfg.AddTag(tag);
            return AddContainer(cfg);
        }

        /// <summary>
        /// Takes the same path as SetInfoTag but appends with AddTag, so an existing tag with the
        /// same id is kept and a second one is added.
        /// </summary>
        public bool AddInfoTag(VcaConfigTag tag)
        {
            if (NumberOfContainer() == 0)
                return false;

            var infoCont = Tags.FindContainer((uint) AlgorithmId.ConfigInfo);
            if (infoCont != null)
                return infoCont.Configuration.AddTag(tag);

            var cfg = new VcaConfiguration((uint) AlgorithmId.ConfigInfo);
            cfg.AddTag(tag);
            return AddContainer(cfg);
        }

        /// <summary>
        /// Looks only inside the ConfigInfo-family container and returns its first tag with the id,
        /// or null when either the container or the tag is missing.
        /// </summary>
        public VcaConfigTag GetInfoTag(TagID tagId)
        {
            var infoCont = Tags.FindContainer((uint)AlgorithmId.ConfigInfo);
            return infoCont?.Configuration.GetTag((uint)tagId);
        }

        /// <summary>
        ///     Returns the ruleengine script. Returns null if there is no ruleengine tag or script available.
        /// </summary>
        public VcaScript GetScriptTag()
        {
            // Finds the container by the Operator algorithm family; the cast throws if a Script
            // tag exists there but is not a VcaScript.
            var infoCont = Tags.FindContainer((uint)AlgorithmId.Operator);
            return (VcaScript)infoCont?.Configuration.GetTag((uint)TagID.Script);
        }

        /// <summary>
        /// Sets the script in a vca configuration. Adds the ruleenginecontainer if not available.
        /// </summary>
        public bool SetScript(string script)
        {
            // With an Operator-family container present, the existing Script tag gets the new
            // text, or a new zip-encoded VcaScript is made. InsertTag then stores it in place of
            // any tag with the same id.
            var ruleEngineCont = Tags.FindContainer((uint)AlgorithmId.Operator);
            if (ruleEngineCont != null)
            {
                VcaScript vcaScript = (VcaScript)ruleEngineCont.Configuration.GetTag((uint)TagID.Script);
                if (vcaScript == null)
                    vcaScript = new VcaScript((uint)AlgorithmId.RuleEngine_6_3, VcaScript.EncodingType.ZipEncoded, script);
                vcaScript.Text = script;

                return ruleEngineCont.Configuration.InsertTag(vcaScript);
            }

            // Without such a container, a RuleEngine_6_3 configuration holding the script is built
            // and appended; AddContainer runs only when the script tag was added.
            var cfg = new VcaConfiguration((uint)AlgorithmId.RuleEngine_6_3);
            return cfg.AddTag(new VcaScript((uint)AlgorithmId.RuleEngine_6_3, VcaScript.EncodingType.ZipEncoded, script)) && AddContainer(cfg);
        }

        public VcaDeviceCapabilities GetCapabilities()
        {
            // Returns null without a CameraCapabilities-family container, or without a
            // DeviceCapabilities tag of the matching type.
            var infoCont = Tags.FindContainer((uint)AlgorithmId.CameraCapabilities);
            return infoCont?.Configuration.GetTag((uint)TagID.DeviceCapabilities) as VcaDeviceCapabilities;
        }

        /// <summary>
        ///     Find and return a tag if this exists. The first tag is return.
        /// </summary>
        /// <param name="tagId">Identifier </param>
        /// <returns>tag or null</returns>
        public VcaConfigTag GetTag(uint tagId)
        {
            return GetTag(tagId, 0);
        }

        /// <summary>
        ///     Find and return a tag if this exists in the special container. The tag in container is return.
        /// </summary>
        /// <param name="tagId">tag identifier</param>
        /// <param name="containerId">Container identifier</param>
        /// <returns>tag or null</returns>
        public VcaConfigTag GetTag(uint tagId, uint containerId)
        {
            // A nonzero containerId searches only the tags of the first container in the same
            // algorithm family. When no container matches, the own tags are searched only if
            // containerId equals this Id exactly, so any other unmatched id returns null.
            VcaConfigTag tag = null;
            if (Tags == null || Tags.ConfigId == 0)
                return null;

            // get tag in container
            if (containerId != 0)
            {
                // FindContainer compares only the upper 16 bits, so containerId 0x000A0109 finds a
                // container whose id is 0x000A0305.
                var container = Tags.FindContainer(containerId);
                if (container != null)
                    return container.Configuration.GetTag(tagId);
            }

            // get global configuration
            if (containerId == Id || containerId == 0)
            {
                tag = Tags.FindTag(tagId);
            }

            return tag;
        }

        /// <summary>
        ///     Returns a list with all tags by container Id. 
        /// </summary>
        /// <param name="containerId">Container identifier</param>
        /// <returns>all tags or null.</returns>
        public List<VcaConfigTag> GetAllTags(uint containerId = 0)
        {
            // The own-tag case returns Tags.TagList itself, so changes to the returned list act on
            // this configuration and do not flush the cached bytes.
            if (Tags.ConfigId == 0)
                return null;

            // get tag in container
            if (containerId != 0)
            {
                var cont = Tags.FindContainer(containerId);
                if (cont != null)
                    return cont.Configuration.GetAllTags();
            }

            // get global configuration
            if (containerId == Id || containerId == 0)
            {
                return Tags.TagList;
            }

            return null;
        }

        /// <summary>
        ///     Returns all tags with tag identifier.
        /// </summary>
        /// <param name="tagId">tag identifier</param>
        /// <param name="containerId">container identifier</param>
        /// <returns>Null or a list with tags.</returns>
        public List<VcaConfigTag> GetTags(uint tagId, uint containerId = 0)
        {
            // Follows the same container and id rules as GetTag but collects every tag with the
            // id. A tagId of 0 returns the whole live TagList instead of tags whose id is 0.
            List<VcaConfigTag> tags = null;
            if (Tags.ConfigId == 0)
                return null;

            // get tag in container
            if (containerId != 0)
            {
                var container = Tags.FindContainer(containerId);
                if (container != null)
                    return container.Configuration.GetTags(tagId);
            }

            // get global configuration
            if (containerId == Id || containerId == 0)
            {
                if (tagId == 0)
                    return Tags.TagList;

                tags = Tags.FindTags(tagId);
            }

            return tags;
        }

        /// <summary>
        ///     Returns all tags in configuration or collection by tag identifier. 
        /// </summary>
        /// <param name="tagIds">tag identifier</param>
        /// <param name="containerId">Container identifier</param>
        /// <returns>all tags or null.</returns>
        public List<VcaConfigTag> GetTags(uint[] tagIds, uint containerId = 0)
        {
            // The first non-null result list is copied into a new accumulator, so lookup results
            // such as the live TagList itself are not changed.
            List<VcaConfigTag> tags = null;

            // An empty own tag list returns null before any id is looked up. Results are joined in
            // the order of tagIds, ids without matching tags add nothing, and null comes back only
            // when every lookup gave null, as when containerId matches neither a container nor
            // this Id.
            if (Tags == null || Tags.TagList.Count == 0)
                return null;

            foreach (var tagId in tagIds)
            {
                var res = GetTags(tagId, containerId);
                if (res != null)
                {
                    if (tags == null)
                        tags = new List<VcaConfigTag>(res);
                    else
                        tags.AddRange(res);
                }
            }

            return tags;
        }

        /// <summary>
        ///     Insert tag in configuration if exist or add new tag if not found.
        /// </summary>
        /// <param name="tag">tag to insert of change</param>
        /// <returns>if tag insert successfull then true. if not or not found or tag is null then false</returns>
        public bool InsertTag(VcaConfigTag tag)
        {
            return InsertTag(tag, 0);
        }

        /// <summary>
        /// Insert tag in configuration or in collection if exist  or add new tag if not found.
        /// </summary>
        /// <param name="tag">tag to insert of change</param>
        /// <param name="containerId">container id</param>
        public bool InsertTag(VcaConfigTag tag, uint containerId)
        {
            // For own tags the cache is flushed before the list changes, and the tag replaces the
            // first one with the same id or is appended. The container path delegates to the
            // container's configuration, which flushes its own cache.
            var retVal = false;
            if (Tags.ConfigId == 0)
                return false;

            // insert tag in container
            if (containerId != 0)
            {
                var container = Tags.FindContainer(containerId);
                if (container != null)
                    return container.Configuration.InsertTag(tag);
            }

            // insert into global tags
            if (containerId == Id || containerId == 0)
            {
                FlushCache();
                retVal = Tags.InsertTag(tag);
            }
            return retVal;
        }

        /// <summary>
        ///     Add tag at end of configuration or collection.
        /// </summary>
        /// <param name="tag">tag to add</param>
        /// <returns>if tag add successfull then true. if not found or tag is null or container not found then false</returns>
        public bool AddTag(VcaConfigTag tag)
        {
            return AddTag(tag, 0);
        }

        /// <summary>
        /// Add tag at end of configuration or collection.
        /// </summary>
        /// <param name="tag">tag to add</param>
        /// <param name="containerId">container id</param>
        public bool AddTag(VcaConfigTag tag, uint containerId)
        {
            // Flushes first, even when the configuration turns out to be empty and false is
            // returned. On the own-tag path the tag is always appended, so tags with the same id
            // can repeat.
            FlushCache();
            bool retVal = false;
            if (Tags.ConfigId == 0)
                return false;

            // insert tag in container
            if (containerId != 0)
            {
                var container = Tags.FindContainer(containerId);
                if (container != null)
                    return container.Configuration.AddTag(tag);
            }

            // add tag into global tags
            if (containerId == Id || containerId == 0)
            {
                retVal = Tags.AddTag(tag);
            }

            return retVal;
        }

        /// <summary>
        ///     Remove first tag in configuration or in collection.
        /// </summary>
        /// <param name="tagId">tag identifier</param>
        /// <returns>if remove successfull true.</returns>
        public bool RemoveTag(uint tagId)
        {
            return RemoveTag(tagId, 0);
        }

        /// <summary>
        /// Remove first tag in configuration or in collection.
        /// </summary>
        /// <param name="tagId">tag identifier</param>
        /// <param name="containerId">container id</param>
        public bool RemoveTag(uint tagId, uint containerId)
        {
            // Removes only the first tag with the id. It returns false when none is found, when
            // the configuration is empty, or when containerId matches neither a container family
            // nor this Id.
            bool retVal = false;
            if (Tags.ConfigId == 0)
                return false;

            // insert tag in container
            if (containerId != 0)
            {
                var container = Tags.FindContainer(containerId);
                if (container != null)
                    return container.Configuration.RemoveTag(tagId);
            }

            // remove tag into global tags
            if (containerId == Id || containerId == 0)
            {
                FlushCache();
                retVal = Tags.RemoveTag(tagId);
            }
            return retVal;
        }

        /// <summary>
        ///     Return true if configuration is a container.
        /// </summary>
        /// <returns>Gives back true if container.</returns>
        public bool HasContainer()
        {
            // True when any direct tag carries the container tag id.
            return Tags.HasContainer();
        }

        /// <summary>
        /// Returns a specific container, Null if not exist.
        /// </summary>
        public IVcaConfiguration GetContainer(uint containerId)
        {
            // Matches by algorithm family and returns the first such container's configuration, or
            // null.
            var container = Tags.FindContainer(containerId);
            return container?.Configuration;

        }

        /// <summary>
        ///     Get a container type viproc when the configuration is a containertype or NULL.
        /// </summary>
        /// <returns>Container</returns>
        public IVcaConfiguration GetViproc()
        {
            // With containers present, returns the first one whose id IsViproc accepts. A
            // configuration without containers returns itself when its own id qualifies, so both a
            // plain viproc configuration and a wrapped one are found.
            if (Tags.HasContainer())
                return Tags.FindContainer(x => IsViproc(x))?.Configuration;

            return IsViproc(Id) ? this : null;
        }

        /// <summary>
        ///     Get a container type operator when the configuration is a containertype or NULL.
        /// </summary>
        /// <returns>a container</returns>
        public IVcaConfiguration GetOperator()
        {
            // Unlike GetViproc, this searches containers only and never returns this object.
            return Tags.FindContainer(x => IsOperator(x))?.Configuration;
        }

        /// <summary>
        ///     Add new container in configuration.
        /// </summary>
        /// <param name="config">the new container</param>
        /// <returns>Return true if container added.</returns>
        public bool AddContainer(IVcaConfiguration config)
        {
            // The passed configuration is serialised and re-parsed into a new VcaConfiguration, so
            // the stored container holds its own byte array. The container tag is then appended
            // with AddTag, which fails on an empty configuration.
            var tag = new VcaConfigContainer(new VcaConfiguration(config.Buffer), this);
            return AddTag(tag);
        }

        /// <summary>
        ///     Remove first container in configuration if found.
        /// </summary>
        /// <returns>return true if found</returns>
        public bool RemoveFirstContainer(uint containerId)
        {
            // Changes TagList directly and flushes the cache, so Buffer is rebuilt after the
            // removal.
            var index = Tags.TagList.FindIndex(c =>
            {
                if (c.Id == (uint) TagID.VcaContainer)
                {
                    var item = c as VcaConfigContainer;
                    if (item != null)
                    {
                        // Matches the exact id, whereas FindContainer compares only the algorithm
                        // family.
                        return item.Configuration.Id == containerId;
                    }
                }

                return false;
            });

            if (index >= 0)
            {
                Tags.TagList.RemoveAt(index);
                FlushCache();
                return true;
            }

            return false;
        }

        /// <summary>
        ///     Remove all container in configuration if found.
        /// </summary>
        /// <returns>return true if is any container found</returns>
        public bool RemoveContainer(uint containerId)
        {
            // Removes every direct container tag whose configuration id equals containerId
            // exactly, and flushes the cache only when something was removed.
            var removedCount = Tags.TagList.RemoveAll(c =>
            {
                if (c.Id == (uint) TagID.VcaContainer)
                {
                    var item = c as VcaConfigContainer;
                    if (item != null)
                    {
                        return item.Configuration.Id == containerId;
                    }
                }

                return false;
            });

            if (removedCount > 0)
            {
                FlushCache();
                return true;
            }

            return false;
        }

        public void BuildContainer()
        {
            // Does nothing when containers already exist. Otherwise a copy of the current bytes
            // becomes the only container of a new configuration with the same Id, and this object
            // is re-initialised from that configuration's bytes, so its former tags now sit one
            // level down.
            if (NumberOfContainer() == 0)
            {
                var dev = new VcaConfiguration(Buffer);
                var parent = new VcaConfiguration(Id);
                parent.AddContainer(dev);
                FlushCache();
                Initialize(parent.Buffer);
            }
        }

        /// <summary>
        ///     To check a configuration is consitent or not.
        /// </summary>
        /// <returns>Return true if configuration is right.</returns>
        public bool CheckConfiguration()
        {
            // Reports whether this configuration's tag list parsed without an error message.
            return CheckConfiguration(this);
        }

        /// <summary>
        /// Parses a fresh tag list with no owning configuration. Buffers under eight bytes fail, as
        /// even an empty image written by Payload has the four-byte id and the four-byte
        /// terminator.
        /// </summary>
        private static bool CheckConfiguration(byte[] buffer)
        {
            if (buffer == null)
                return false;

            if (buffer.Length < 8)
                return false;

            var list = new VcaConfigTagList(buffer);
            var containers = list.TagList.Where(tag => tag.Id == (uint) TagID.VcaContainer);
            foreach (var cont in containers)
            {
                var container = cont as VcaConfigContainer;
                if (container != null)
                    CheckConfiguration(container.Configuration);
            }
            return list.Error == "";
        }

        private static bool CheckConfiguration(VcaConfiguration config)
        {
            if (config?.Tags == null) return false;

            var containers = config.Tags.TagList.Where(tag => tag.Id == (uint) TagID.VcaContainer);
            foreach (var cont in containers)
            {
                var container = cont as VcaConfigContainer;
                if (container != null)
                    CheckConfiguration(container.Configuration);
            }
            return config.Tags.Error == "";
        }

        /// <summary>
        ///     To check two configuration is same algorithm or not. (3.0 is same as 3.5).
        /// </summary>
        /// <param name="id1">first identifier</param>
        /// <param name="id2">second identifier</param>
        /// <returns>Return true if algorithm configuration is same.</returns>
        public static bool AlgorithmIsEqual(uint id1, uint id2)
        {
            // Compares only the upper 16 bits: 0x000A0305 and 0x000A0109 are equal, while
            // 0x000A0305 and 0x000B0305 are not.
            return ((id1 >> 16) == (id2 >> 16)) ? true : false;
        }

        public static bool IsViproc(uint id)
        {
            // Accepts the Motion family and any family number below 0x000f, so 0x000A0305 is a
            // viproc id while 0x000F0000 is not.
            return AlgorithmIsEqual((uint)AlgorithmId.Motion, id) || ((id >> 16) < 0x000f);
        }

        public static bool IsOperator(uint id)
        {
            return AlgorithmIsEqual((uint)AlgorithmId.Operator, id);
        }

        public bool IsMotion()
        {
            return AlgorithmIsEqual((uint)AlgorithmId.Motion, Id);
        }

        public bool IsOldMotion()
        {
            // Also requires the low byte to be below 10, so only versions 0 to 9 of the Motion
            // family count as old.
            return AlgorithmIsEqual((uint)AlgorithmId.Motion, Id) && ((Id & 0xff) < 10);
        }

        public bool IsFlow()
        {
            return AlgorithmIsEqual((uint)AlgorithmId.Flow, Id);
        }

        public bool IsFire()
        {
            return AlgorithmIsEqual((uint)AlgorithmId.Fire, Id);
        }

        public bool IsIVA()
        {
            return AlgorithmIsEqual((uint)AlgorithmId.IVA_8_7, Id) || AlgorithmIsEqual((uint)AlgorithmId.IVA_8_9, Id);
        }

        public bool IsCameraTrainer()
        {
            return AlgorithmIsEqual((uint)AlgorithmId.CameraTrainer, Id);
        }

        /// <summary>
        /// Splits the id into the algorithm family in the upper 16 bits, a resolution code in bits
        /// 8 to 15 and a version in the low byte. For 0x000A0305, family 0x000A with version 5
        /// gives "Intelligent Video Analytics 6.3 (CPP4)", resolution 3 adds " (320x180)" and
        /// version 5 adds " (v5)".
        /// </summary>
        public static string ConfigId2Name(uint configId)
        {
            var algo = (configId & 0xffff0000) >> 16;
            var version = configId & 0xff;
            var resolution = (configId & 0xff00) >> 8;
            var outputTextLine = false;

            var ret = "";

            // Id 0 is handled before the switch and returns without any resolution or version
            // suffix.
            if (configId == 0)
            {
                ret += "No Configuration";
                return ret;
            }

            switch (algo)
            {
                case 0x0000:
                    ret += "Motion Detector";
                    break;
                case 0xb0b2:
                    // Versions 8, 9 and those above 10 add no name for this family, which leaves
                    // only the suffixes.
                    if (version < 4)
                        ret += "Motion Detector";
                    else if (version < 6)
                        ret += "Motion+";
                    else if (version == 6)
                        ret += "Motion+4.0";
                    else if (version == 7)
                        ret += "Motion+FPGA";
                    else if (version == 10)
                        ret += "Motion 5.9";
                    break;
                case 0x0001:
                    ret += "IVMD 1.0";
                    break;
                case 0x0002:
                    if (version == 1)
                        ret += "IVMD 2.0";
                    else
                        ret += "IVMD 2.5";
                    break;
                case 0x0003:
                    ret += "Intelligent Video Analytics 3.0";
                    break;
                case 0x0005:
                    ret += "Tamper";
                    break;
                case 0x0006:
                    ret += "Intelligent Video Analytics 3.5";
                    break;
                case 0x0007:
                    if (version >= 3)
                        ret += "Intelligent Video Analytics 4.5";
                    else
                        ret += "Intelligent Video Analytics 4.0";
                    break;
                case 0x0008:
                    if (version == 1)
                        ret += "Flow 4.0";
                    else if (version == 2)
                        ret += "Flow 4.0 (FPGA)";
                    else if (version == 3)
                        ret += "Flow 4.5";
                    else if (version == 4)
                        ret += "Flow 5.5";
                    else if (version == 6)
                        ret += "Flow 5.9";
                    else
                        ret += "Flow ";
                    break;
                case 0x0009:
                    ret += "AlarmText 4.0";
                    break;
                case 0x000a:
                    // Versions not listed here get the generic 6.* name.
                    switch (version & 0xff)
                    {
                        case 1:
                            ret += "Intelligent Video Analytics 5.5";
                            break;
                        case 2:
                            ret += "Intelligent Video Analytics 5.6";
                            break;
                        case 3:
                            ret += "Intelligent Video Analytics 6.0";
                            break;
                        case 4:
                            ret += "Intelligent Video Analytics 6.1 (CPP4)";
                            break;
                        case 5:
                            ret += "Intelligent Video Analytics 6.3 (CPP4)";
                            break;
                        case 8:
                            ret += "Intelligent Video Analytics 6.1 (CPP6)";
                            break;
                        case 9:
                            ret += "Intelligent Video Analytics 6.3 (CPP6/7)";
                            break;
                        case 0x10:
                            ret += "Intelligent Video Analytics 7.6";
                            break;
                        case 0x11:
                            ret += "Intelligent Video Analytics 8.7";
                            break;
                        default:
                            ret += "Intelligent Video Analytics 6.*";
                            break;
                    }
                    break;
                case 0x000d:
                    if((version & 0xff) == 1)
                        ret += "AIVA 6.1";
                    else
                        ret += "AIVA 6.*";
                    break;
                case 0x000e:
                    ret += "Man Overboard Detection";
                    break;
                case 0x000f:
                    ret += "Display";
                    break;
                case 0xf000:
                    ret += "DivarXF VMD Area Editor";
                    break;
                case 0x0200:
                    ret += "Camera Trainer";
                    // Camera trainer ids skip the resolution and version suffix.
                    outputTextLine = true;
                    break;
                case 0x0400:
                    ret += "Config Info";
                    break;
                case 0x0800:
                {
                    ret += "Rule Engine";
                    // The rule engine version comes from the low 12 bits, so the low nibble of the
                    // resolution byte takes part. For 0x08000106 this gives " 6.3", and the suffix
                    // step still adds " (176x120)" and " (v6)" from resolution 1 and version 6.
                    switch(configId & 0xfff)
                    {
                        case 1:
                            ret += " 3.0";
                            break;
                        case 0x101:
                            ret += " 3.5";
                            break;
                        case 0x102:
                            ret += " 4.0";
                            break;
                        case 0x103:
                            ret += " 4.5";
                            break;
                        case 0x104:
                            ret += " 5.8";
                            break;
                        case 0x105:
                            ret += " 6.2";
                            break;
                        case 0x106:
                            ret += " 6.3";
                            break;
                        default:
                            ret += " 0x" +version.ToString("x");
                            break;
                    }
                    version &= 0xff;
                    break;
                }
                case 0x8000:
                    ret += "Calibration";

                    // Calibration ids return early without the suffix. Bit 0x80 of the resolution
                    // byte marks calculate-only, bit 0x40 marks valid, and a nonzero version is
                    // shown as the quality, so 0x8000C003 gives "Calibration calculate only valid
                    // quality(3)".
                    if ((resolution & 0x80) != 0)
                        ret += " calculate only";

                    if ((resolution & 0x40) != 0)
                        ret += " valid";

                    if (version > 0)
                        ret += " quality(" + version + ")";

                    return ret;

                default:
                    // Families whose high byte is 0xff are user plugins, labelled with the low
                    // byte of the id in hex.
                    if ((algo & 0xff00) == 0xff00)
                        ret += "User Defined Plugin: " + version.ToString("x");
                    else if ((algo & 0xff00) == 0x8000)
                    {
                        // Other families with high byte 0x80 read the id's low byte as the
                        // profile, the family's low byte as the version and bits 12 to 15 as
                        // flags. For example, 0x80021005 gives "Calibration Configuration: V2
                        // Profile 5 Flags: IsCalibrated " with no suffix.
                        var acCfgProfileNr = version;
                        version = algo & 0xff;
                        var flagCalculateOnly = (configId & 0x8000) != 0;
                        var flagSceneConfig = (configId & 0x4000) != 0;
                        var flagUseGlobal = (configId & 0x2000) != 0;
                        var flagIsCalibrated = (configId & 0x1000) != 0;

                        ret += "Calibration Configuration: V" + version.ToString("x");
                        ret += " Profile " + acCfgProfileNr;

                        if ((configId & 0xf000) != 0)
                            ret += " Flags: " + 
                        (flagCalculateOnly ? "CalculateOnly " : "") +
                        (flagSceneConfig ? "SceneConfig " : "") + 
                        (flagUseGlobal ? "UseGlobal " : "") +
                        (flagIsCalibrated ? "IsCalibrated " : "");

                        outputTextLine = true;
                    }
                    else
                        ret += "Unknown Plugin: " + version.ToString("x");

                    break;
            }

            if (!outputTextLine)
            {
                // Resolution code 0 means 176x144 and unlisted codes are reported as unknown; the
                // version is appended only when it is above 1.
                switch (resolution)
                {
                    case 0x01:
                        ret += " (176x120)";
                        break;
                    case 0x02:
                        ret += " (160x120)";
                        break;
                    case 0x03:
                        ret += " (320x180)";
                        break;
                    case 0x04:
                        ret += " (320x240)";
                        break;
                    case 0x05:
                        ret += " (180x90)";
                        break;
                    case 0x06:
                        ret += " (176x144 Divar)";
                        break;
                    case 0x0F:
                        ret += " (resolution independed)";
                        break;
                    default:
                        if (resolution == 0x00) ret += " (176x144)";
                        else ret += " (unknown resolution)";
                        break;
                }
                if (version > 1) ret += " (v" + version + ")";
            }

            return ret;
        }

        public override string ToString()
        {
            // Passes uint.MaxValue as the length limit to Print.
            return Print(uint.MaxValue);
        }

        /// <summary>
        ///     Print out the config with trunc after maxlength character.
        /// </summary>
        /// <param name="maxlength">the maximum number of character output.</param>
        public string Print(uint maxlength)
        {
            string s = "";
            // This local shadows the Tags property for the rest of the method.
            VcaConfigTagList Tags = this.Tags;
            if (Tags == null || Tags.ConfigId == 0)
                return "";


            // The header shows the id as eight lowercase hex digits after "0x", followed by its
            // ConfigId2Name text.
            s += "Id: 0x" + Tags.ConfigId.ToString("x8") + " " + ConfigId2Name(Tags.ConfigId) + "\n";
            try
            {
                foreach (VcaConfigTag tag in Tags.TagList)
                {
                    // Direct containers get their own header line indented by three spaces, with
                    // their tags one tab in; anything nested deeper is left to each tag's own
                    // Print.
                    if (tag.Id == (uint) TagID.VcaContainer)
                    {
                        var container = tag as VcaConfigContainer;
                        if (container != null)
                        {
                            s += "   Id: 0x" + container.Configuration.Id.ToString("x8") + " " +
                                 ConfigId2Name(container.Configuration.Id) + "\n";

                            foreach (var cftag in container.Configuration.Tags.TagList)
                            {
                                s += "\t" + cftag.Print(maxlength) + "\n";
                            }
                        }
                    }
                    else
                    {
                        s += "\t" + tag.Print(maxlength) + "\n";
                    }
                }
            }
            catch (Exception exception)
            {
                // An exception while printing is appended as its message, and the text gathered so
                // far is still returned.
                s += "\n" + exception.Message + "\n";
            }
            return s;
        }

        /// <summary>
        ///     Returns the configuration within the hex notation
        /// </summary>
        public string PrintHex()
        {
            // BitConverter gives uppercase pairs joined by dashes, so removing the dashes turns
            // bytes 0A 1B into "0x0A1B"; reading Buffer rebuilds the cache if it was flushed.
            return "0x" + BitConverter.ToString(Buffer).Replace("-", "");
        }

        /// <summary>
        /// Writes srcLength uint values, starting at srcIndex, as four big-endian bytes each, so
        /// destArray needs 4 * srcLength bytes from destIndex; 0x11223344 becomes 11 22 33 44.
        /// </summary>
        public static void UInt32ArrayToByteArray(uint[] srcValue, int srcIndex, byte[] destArray, int destIndex,
            int srcLength)
        {
            var j = 0;
            for (var k = srcIndex; k < srcIndex + srcLength; ++k)
            {
                for (var i = 0; i < 4; ++i)
                {
                    destArray[destIndex + j + i] = (byte) (srcValue[k] >> ((3 - i)*8) & 0xff);
                }
                j += 4;
            }
        }

        /// <summary>
        /// Here srcLength counts source bytes, not values: each group of four bytes from srcIndex
        /// forms one big-endian uint, so 8 bytes fill two entries. k advances in the inner loop,
        /// which is why the outer loop has no increment.
        /// </summary>
        public static void ByteArrayToUInt32Array(byte[] srcValue, int srcIndex, uint[] destArray, int destIndex,
            int srcLength)
        {
            var j = 0;
            for (var k = srcIndex; k < srcIndex + srcLength;)
            {
                destArray[destIndex + j] = 0;
                for (int i = 0; i < 4; i++, k++)
                {
                    destArray[destIndex + j] |= ((uint) srcValue[k] << ((3 - i)*8));
                }
                j++;
            }
        }

        /// <summary>
        /// Writes srcLength shorts as two big-endian bytes each, so 0x1234 becomes 12 34.
        /// </summary>
        public static void Int16ArrayToByteArray(short[] srcValue, int srcIndex, byte[] destArray, int destIndex,
            int srcLength)
        {
            var j = 0;
            for (var k = srcIndex; k < srcIndex + srcLength; ++k)
            {
                for (var i = 0; i < 2; ++i)
                {
                    destArray[destIndex + j + i] = (byte) ((srcValue[k] >> ((1 - i)*8)) & 0xff);
                }
                j += 2;
            }
        }

        /// <summary>
        /// As in the uint version, srcLength counts bytes, taken in pairs; bytes 12 34 become
        /// 0x1234.
        /// </summary>
        public static void ByteArrayToInt16Array(byte[] srcValue, int srcIndex, short[] destArray, int destIndex,
            int srcLength)
        {
            var j = 0;
            for (var k = srcIndex; k < srcIndex + srcLength;)
            {
                destArray[destIndex + j] = 0;
                for (int i = 0; i < 2; ++i, ++k)
                {
                    destArray[destIndex + j] |= (short) (srcValue[k] << ((1 - i)*8));
                }
                j++;
            }
        }

        /// <summary>
        /// Copies length bytes of srcValue starting at big-endian byte position srcIndex, where 0
        /// is the most significant byte. With srcValue 0x11223344, srcIndex 2 and length 2 it
        /// writes 33 44; srcIndex plus length must not exceed 4.
        /// </summary>
        public static void BigEndianCopy(uint srcValue, int srcIndex, byte[] destArray, int destIndex, int length)
        {
            for (int i = 0; i < length; i++)
            {
                destArray[destIndex + i] = (byte) ((srcValue >> ((3 - srcIndex - i)*8)) & 0xff);
            }
        }

        /// <summary>
        /// Reverses BigEndianCopy by placing the bytes at big-endian positions starting at
        /// destIndex, so bytes AB CD with destIndex 2 and length 2 give 0x0000ABCD.
        /// </summary>
        public static uint GetBigEndianUInt(byte[] srcArray, int srcIndex, int destIndex, int length)
        {
            uint retVal = 0;

            for (int i = 0; i < length; ++i)
            {
                retVal |= ((uint) srcArray[srcIndex + i] << ((3 - destIndex - i)*8));
            }

            return retVal;
        }

        /// <summary>
        /// Parses an image made of a four-byte big-endian ConfigId, then tags, then a zero
        /// terminator, and rebuilds the same layout through Payload.
        /// </summary>
        public class VcaConfigTagList
        {
            /// <summary>
            /// Passed to VcaConfigTag.Factory for each parsed tag; it stays null for lists built
            /// straight from bytes.
            /// </summary>
            private readonly VcaConfiguration _parent;

            public VcaConfigTagList(byte[] buffer)
            {
                // Parses without an owning configuration, which is how the static check builds its
                // list.
                CreateTagList(buffer, 0, (uint) buffer.Length);
            }

            public VcaConfigTagList(VcaConfiguration config)
            {
                _parent = config;
                // CreateTagList returns the offset where parsing stopped, or -1 on error; when
                // that differs from the byte count, the cached bytes are dropped and Buffer is
                // rebuilt from the parsed tags. An image ending in its four-byte terminator stops
                // four bytes short of the end, so it is rebuilt as well.
                if (CreateTagList(config.Buffer, 0, config.Length) != config.Length)
                    config.FlushCache();
            }

            /// <summary>
            /// Stays empty while parsing goes well; any other text makes CheckConfiguration return
            /// false.
            /// </summary>
            public string Error { get; private set; } = "";

            public List<VcaConfigTag> TagList { get; } = new List<VcaConfigTag>();

            private int CreateTagList(byte[] buffer, uint offset, uint size)
            {
                var i = offset;
                if (buffer == null)
                    return -1;

                // A size reaching past the end of the buffer is clamped to what remains after
                // offset.
                if (buffer.Length < (i + size))
                    size = (uint) buffer.Length - offset;

                // The id is read only when at least four bytes are present; otherwise ConfigId
                // stays 0.
                if (size > 3)
                    ConfigId = ((uint)buffer[i] << 24) | ((uint)buffer[i + 1] << 16) | ((uint)buffer[i + 2] << 8) | ((uint)buffer[i + 3] << 0);

                i += 4;
                var end = size + offset;
                try
                {
                    // A tag is read only while more than four bytes remain, so the trailing
                    // four-byte terminator is never parsed and the loop ends there; a tag with id
                    // 0 and length 0 also stops parsing early.
                    while ((i + 4) < end)
                    {
                        var tag = new VcaConfigTag(buffer, i);
                        // A tag whose payload could not be read ends parsing with an error and -1,
                        // and the tags gathered before it stay in TagList.
                        if (tag.Payload == null)
                        {
                            Error = "Invalid tag : " + tag.Id;
                            return -1;
                        }
                        else if (tag.Id == 0 && tag.Length == 0)
                        {
                            break;
                        }

                        i += tag.HeaderLength + tag.Length;
                        // Tags with id 0 but a nonzero length are skipped. Other tags go through
                        // VcaConfigTag.Factory, and a factory exception is stored in Error while
                        // parsing continues with the next tag.
                        if (tag.Id != 0)
                        {
                            try
                            {
                                TagList.Add(VcaConfigTag.Factory(tag, _parent));
                            }
                            catch (Exception e)
                            {
                                Error = tag + ":" + tag + "\n" + e;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Any other exception during the walk ends parsing with a generic error and
                    // -1.
                    Error = "Error on creating taglist.";
                    return -1;
                }
                return (int) i;
            }

            /// <summary>
            /// Replaces the first tag with the same id in place, keeping its position, or appends
            /// the tag when there is none.
            /// </summary>
            public bool InsertTag(VcaConfigTag tag)
            {
                var i = FindIndex(tag.Id);
                if (i >= 0)
                {
                    TagList[i] = tag;
                    return true;
                }

                return AddTag(tag);
            }

            public bool AddTag(VcaConfigTag tag)
            {
                // Always appends, duplicates included, and always reports success.
                TagList.Add(tag);
                return true;
            }

            public bool RemoveTag(uint tagId)
            {
                // Only the first tag with the id is removed.
                var i = FindIndex(tagId);
                if (i >= 0)
                {
                    TagList.RemoveAt(i);
                    return true;
                }
                return false;
            }

            public string Print()
            {
                var s = "";
                foreach (var tag in TagList)
                {
                    s = "0x";
                    for (int j = 0; j < tag.Length; j++)
                    {
                        s += tag.Payload[j].ToString("x2");
                    }
                }
                return s;
            }

            public uint Length
            {
                get
                {
                    // Starts at 8 for the four id bytes and the four terminator bytes, then adds
                    // each tag's header and payload.
                    uint length = 8;
                    foreach (VcaConfigTag tag in TagList)
                    {
                        length += tag.HeaderLength + tag.Length;
                    }
                    return length;
                }
            }

            public byte[] Payload
            {
                get
                {
                    // The array is sized from each tag's HeaderLength, which therefore has to
                    // match the header written below: two id bytes plus two length bytes, or four
                    // length bytes when Extension is set.
                    var retBuffer = new byte[Length];
                    var offset = 0;

                    // big endian config id
                    BigEndianCopy(ConfigId, 0, retBuffer, offset, 4);
                    offset += 4;
                    foreach (var tag in TagList)
                    {
                        var size = (int) tag.Length;
                        // Only the low 16 bits of the tag id are written.
                        BigEndianCopy(tag.Id, 2, retBuffer, offset, 2);
                        offset += 2;
                        if (!tag.Extension)
                        {
                            BigEndianCopy(tag.Length, 2, retBuffer, offset, 2);
                            offset += 2;
                        }
                        else
                        {
                            // Extended tags store a 32-bit length with its top bit set, so length
                            // 0x12345 is written as 80 01 23 45.
                            BigEndianCopy(tag.Length | 0x80000000, 0, retBuffer, offset, 4);
                            offset += 4;
                        }

                        if (size > 0)
                            Array.Copy(tag.Payload, 0, retBuffer, offset, size);

                        offset += size;
                    }
                    // These four zero bytes are the terminator that CreateTagList stops at.
                    BigEndianCopy(0, 0, retBuffer, offset, 4);

                    return retBuffer;
                }
            }

            public uint ConfigId { get; set; }

            /// <summary>
            /// Returns the first tag with the id in list order, or null.
            /// </summary>
            public VcaConfigTag FindTag(uint tagId)
            {
                foreach (VcaConfigTag tag in TagList)
                {
                    if (tag.Id == tagId)
                    {
                        return tag;
                    }
                }
                return null;
            }

            /// <summary>
            /// Returns the first direct container tag whose configuration id passes compareFunc;
            /// tags that carry the container id but are not VcaConfigContainer objects are skipped.
            /// </summary>
            public VcaConfigContainer FindContainer(Func<uint, bool> compareFunc)
            {
                foreach (VcaConfigTag tag in TagList)
                {
                    if (tag.Id == (uint) TagID.VcaContainer)
                    {
                        var container = tag as VcaConfigContainer;
                        if (container != null && compareFunc((container).Configuration.Id))
                        {
                            return container;
                        }
                    }
                }
                return null;
            }

            public VcaConfigContainer FindContainer(uint containerId)
            {
                // Matches by algorithm family through AlgorithmIsEqual, not by exact id.
                return FindContainer(d => AlgorithmIsEqual(d, containerId));
            }

            public bool HasContainer()
            {
                return (TagList.FindIndex(item => item.Id == (uint) TagID.VcaContainer) != -1) ? true : false;
            }

            private int FindIndex(uint tagId)
            {
                return TagList.FindIndex(item => item.Id == tagId);
            }

            public List<VcaConfigTag> FindTags(uint tagId)
            {
                // FindAll returns a new list, so changing it leaves TagList alone, and it is empty
                // rather than null when nothing matches.
                return TagList.FindAll(item => item.Id == tagId);
            }
        }
    }
}
