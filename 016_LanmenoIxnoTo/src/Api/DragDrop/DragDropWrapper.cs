using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using Lanmeno.Beltaro.Common.Sdk.Manager;
using Lanmeno.IxnoTo.Api.DragDrop.Data;
using Lanmeno.Beltaro.Domain;

namespace Lanmeno.IxnoTo.Api.DragDrop
{
    /// <summary>
    /// Wrapper class to be used for drag and drop or cut, copy and paste operations.
    /// </summary>
    [Serializable]
    public class DragDropWrapper : ISerializable
    {
        private readonly int windowsProcessId;
        private readonly SerializableBeltaroFile savedData;
        private DomainItem item;


        /// <summary>
        /// Initializes a new instance of the <see cref="DragDropWrapper"/> class with an item of the specified domain type.
        /// </summary>
        public DragDropWrapper(DomainItem item, IEnumerable<PluginDescriptor> pluginDescriptors)
        {
            this.item = item;
            // Records the originating process so a receiver can tell a local drop from one coming
            // from another process.
            windowsProcessId = System.Diagnostics.Process.GetCurrentProcess().Id;
            // Select is lazy and re-runs over pluginDescriptors on each enumeration. GetObjectData
            // stores it as a List, matching the cast in the deserialization constructor.
            PluginInfos = pluginDescriptors.Select(pd => new PluginInfo(pd)); 
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DragDropWrapper"/> class from serialized data.
        /// </summary>
        protected DragDropWrapper(SerializationInfo info, StreamingContext context)
        {
            Id = info.GetString("Id");
            // Resolved from the assembly-qualified name written in GetObjectData; Type.GetType
            // returns null when it cannot be resolved here.
            Type = System.Type.GetType(info.GetString("Type"));
            savedData = (SerializableBeltaroFile)info.GetValue("savedData", typeof(SerializableBeltaroFile));
            PluginInfos = (List<PluginInfo>)info.GetValue("PluginInfos", typeof(List<PluginInfo>));
            windowsProcessId = info.GetInt32("windowsProcessId");
        }

        /// <summary>
        /// Gets the type of the item carried by this wrapper.
        /// </summary>
        public Type Type { get; }

        /// <summary>
        /// Gets the domain item carried by this wrapper.
        /// </summary>
        public DomainItem Item
        {
            get
            {
                // A deserialized wrapper has no item yet. The first access rebuilds it from
                // savedData by Id and caches it.
                if (item == null)
                {
                    var store = new Store(savedData);
                    this.item = store.Load(this.Id);
                    return this.item;
                }
                else
                {
                    return this.item;
                }
            }
        }

        public IEnumerable<PluginInfo> PluginInfos { get; }

        protected string Id { get; }

        public bool IsInSameWindowsProcess()
        {
            return (this.windowsProcessId == System.Diagnostics.Process.GetCurrentProcess().Id);
        }

        /// <summary>
        /// Implementation of ISerializable GetObjectData method, to allow us to serialize and deserialize an item.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The item is saved into a fresh file so the payload carries everything needed to
            // reload it.
            var fileToSave = new SerializableBeltaroFile();
            var store = new Store(fileToSave);
            store.SaveItem(this.Item);

            // Keys must stay in step with the deserialization constructor.
            info.AddValue("Id", this.Item.Id);
            info.AddValue("Type", this.Item.GetType().AssemblyQualifiedName);
            info.AddValue("savedData", fileToSave);
            info.AddValue("PluginInfos", this.PluginInfos.ToList());
            info.AddValue("windowsProcessId", this.windowsProcessId);
        }

        public void ValidateRequiredPlugins(IEnumerable<PluginDescriptor> installedPlugins)
        {
            var missingPlugins = new List<PluginInfo>();

            foreach (var pluginInfo in PluginInfos)
            {
                // Matches on the full package identity, so the same plugin at another version
                // counts as missing.
                if (installedPlugins.Any(p => p.Identity.Equals(pluginInfo.Identity)))
                    continue;

                missingPlugins.Add(pluginInfo);
            }

            if (missingPlugins.Any())
            {
                // Sorted by title, one line each, e.g. "Alpha v1.2.0" then "Beta v2.0.0".
                var pluginInfoString = string.Concat(missingPlugins
                    .OrderBy(p => p.Title)
                    .Select(p => $"{p.Title} v{p.Identity.Version}" + Environment.NewLine));

                throw new Exception("Cannot complete operation because the following plugin(s) are not installed:" + Environment.NewLine +
                    pluginInfoString +
                    "Please install these plugins and retry the operation.");
            }
        }
    }
}
