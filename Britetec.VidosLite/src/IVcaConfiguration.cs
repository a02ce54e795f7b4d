using System;
using System.Collections.Generic;
using System.Linq;

namespace Britetec.VidosLite
{
    /// <summary>
    /// Contract for a binary analytics configuration that can hold nested containers; overloads
    /// with containerId act on one container, and containerId 0 is the default for the top level.
    /// </summary>
    public interface IVcaConfiguration
    {
        /// <summary>
        ///     Gets or sets the id of the configuration.
        /// </summary>
        uint Id { get; set; }

        /// <summary>
        /// Ids of the containers nested in this configuration.
        /// </summary>
        List<uint> ContainerIds { get; }

        /// <summary>
        ///     Gets or sets the configuration in binary form.
        /// </summary>
        byte[] Buffer { get; set; }

        /// <summary>
        ///     Gets the length of the configuration in binary form.
        /// </summary>
        uint Length { get; }

        /// <summary>
        /// Load the binary configuration file from a file path.
        /// </summary>
        /// <param name="path">The path to the binary configuration file.</param>
        /// <returns></returns>
        bool LoadFromFile(string path);

        /// <summary>
        /// Save the binary configuration file to a path.
        /// </summary>
        /// <param name="path">The path to save the binary configuration file to.</param>
        /// <returns></returns>
        bool SaveToFile(string path);

        /// <summary>
        /// Get a VCA tag from the configurations's tags.
        /// </summary>
        /// <param name="tagId">The id of the tag to get.</param>
        /// <returns></returns>
        VcaConfigTag GetTag(uint tagId);

        /// <summary>
        /// Same lookup as GetTag(uint), restricted to the container with the given id.
        /// </summary>
        VcaConfigTag GetTag(uint tagId, uint containerId);

        /// <summary>
        /// Get a list of all VCA tags from the configurations's tags.
        /// </summary>
        /// <returns></returns>
        List<VcaConfigTag> GetAllTags( uint containerId = 0 );

        /// <summary>
        /// Get a list of VCA tags from the configurations's tags, matching a tag id.
        /// </summary>
        /// <param name="tagId">The tag id to search for.</param>
        /// <returns></returns>
        List<VcaConfigTag> GetTags(uint tagId, uint containerId = 0);

        /// <summary>
        /// Get a list of VCA tags from the configurations's tags, matching a list of tag ids.
        /// </summary>
        /// <param name="tagIds">The list of tag ids to search for.</param>
        /// <returns></returns>
        List<VcaConfigTag> GetTags(uint[] tagIds, uint containerId = 0);

        /// <summary>
        /// Insert a tag into the configuration.
        /// 
        /// The tag will be located according to the tag's nature.
        /// </summary>
        /// <param name="tag">The tag to insert.</param>
        /// <returns></returns>
        bool InsertTag(VcaConfigTag tag);

        /// <summary>
        /// Inserts the tag inside the container with the given id rather than the top level.
        /// </summary>
        bool InsertTag(VcaConfigTag tag, uint containerId);

        /// <summary>
        /// Add a tag to the end of the configuration's byte array.
        /// </summary>
        /// <param name="tag">The tag to add.</param>
        /// <returns></returns>
        bool AddTag(VcaConfigTag tag);

        /// <summary>
        /// Appends the tag to the end of the given container instead of the top level.
        /// </summary>
        bool AddTag(VcaConfigTag tag, uint containerId);

        /// <summary>
        /// Remove a tag from the configuration.
        /// </summary>
        /// <param name="tagId">The id of the tag to remove.</param>
        /// <returns></returns>
        bool RemoveTag(uint tagId);

        /// <summary>
        /// Removes the tag from the given container only.
        /// </summary>
        bool RemoveTag(uint tagId, uint containerId);

        /// <summary>
        /// Get the SOD script tag.
        /// </summary>
        /// <returns></returns>
        VcaScript GetScriptTag();

        /// <summary>
        /// Writes the config info tag carrying the given id byte.
        /// </summary>
        bool SetConfigInfoTag(byte id);
        /// <summary>
        /// Stores an option name and value pair as a set option tag.
        /// </summary>
        bool SetSetOptionTag(string opt, string val);
        /// <summary>
        /// Reads one of the info tags by its TagID, such as ConfigInfo or ConfigName.
        /// </summary>
        VcaConfigTag GetInfoTag(TagID tagId);
        /// <summary>
        /// Writes an info tag, located by the tag's own id.
        /// </summary>
        bool SetInfoTag(VcaConfigTag tag);

        /// <summary>
        /// Get the motion debounce time from the configuration.
        /// </summary>
        /// <returns></returns>
        byte GetMotionDebounceTime();

        /// <summary>
        /// Set the motion debounce time for the configuration.
        /// </summary>
        /// <param name="time">The length of the debounce time.</param>
        /// <returns></returns>
        bool SetMotionDebounceTime(byte time);

        /// <summary>
        /// Get the aggregation time from the configuration.
        /// </summary>
        /// <returns></returns>
        byte GetAggregationTime();

        /// <summary>
        /// Set the aggregation time for the configuration.
        /// </summary>
        /// <param name="time">The length of the aggregation time.</param>
        /// <returns></returns>
        bool SetAggregationTime(byte time);

        /// <summary>
        /// Get the buzzer masking bit array from the configuration.
        /// </summary>
        /// <returns></returns>
        VcaConfigAlarmBitMask GetAlarmMask();

        /// <summary>
        /// Set the buzzer masking bit array for the configuration.
        /// </summary>
        /// <param name="mask"></param>
        /// <returns></returns>
        bool SetAlarmMask(byte[] mask);

        /// <summary>
        /// Wraps the current content into a container form so it can be nested in another
        /// configuration.
        /// </summary>
        void BuildContainer();

        /// <summary>
        /// Returns the nested container with the given id as its own configuration.
        /// </summary>
        IVcaConfiguration GetContainer(uint containerId);

        /// <summary>
        /// Nests another configuration as a container inside this one.
        /// </summary>
        bool AddContainer(IVcaConfiguration config);

        /// <summary>
        /// Removes only the first container with the given id, leaving later duplicates in place.
        /// </summary>
        bool RemoveFirstContainer(uint containerId);

        /// <summary>
        /// Removes the container with the given id.
        /// </summary>
        bool RemoveContainer( uint containerId );

        /// <summary>
        /// Text dump of the configuration, limited by maxlength.
        /// </summary>
        string Print(uint maxlength);

        /// <summary>
        /// Hex dump of the binary buffer.
        /// </summary>
        string PrintHex();

        /// <summary>
        /// Checks that the binary configuration is well formed.
        /// </summary>
        bool CheckConfiguration();

        /// <summary>
        /// The next three report which analytics kind the configuration holds, matching the motion,
        /// flow and IVA algorithms.
        /// </summary>
        bool IsMotion();

        bool IsFlow();

        bool IsIVA();
    }
}
