/*
 * Wraps a domain item for drag-and-drop together with the plugins it needs and the id of the
 * creating process. Serializing saves the item into a new SerializableBeltaroFile through a Store
 * and writes its Id, type name, plugin list and process id. The deserializing constructor restores
 * these but leaves the item unset, and the Item getter loads it from the saved file on first
 * access. Receivers can compare process ids and check required plugins before use.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using Lanmeno.Beltaro.Common.SDK.Manager;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Persistence;

namespace Lanmeno.IxnoTo.API.DragDrop
{
    [Serializable]
    public class DragDropWrapper : ISerializable
    {
        /// <summary>
        /// Kept through serialization, so a deserialized copy still holds the sender's process id
        /// for IsInSameWindowsProcess.
        /// </summary>
        private readonly int windowsProcessId;
        private readonly SerializableBeltaroFile savedData;
        private DomainItem item;

        public DragDropWrapper(DomainItem item, IEnumerable<PluginDescriptor> pluginDescriptors)
        {
            this.item = item;
            windowsProcessId = Process.GetCurrentProcess().Id;
            // The projection is lazy: PluginInfo objects are rebuilt on each enumeration until
            // GetObjectData stores a List.
            PluginInfos = pluginDescriptors.Select(pd => new PluginInfo(pd));
        }

        protected DragDropWrapper(SerializationInfo info, StreamingContext context)
        {
            Id = info.GetString("Id");
            // Passing false yields null instead of throwing when the type name cannot be resolved
            // here.
            Type = Type.GetType(info.GetString("Type"), false);
            savedData = (SerializableBeltaroFile)info.GetValue("savedData", typeof(SerializableBeltaroFile));
            PluginInfos = (List<PluginInfo>)info.GetValue("PluginInfos", typeof(List<PluginInfo>));
            windowsProcessId = info.GetInt32("windowsProcessId");
        }

        public Type Type { get; }
        public DomainItem Item
        {
            get
            {
                // A deserialized instance starts with item unset, so the item is loaded by Id from
                // the saved file and cached.
                if (item == null)
                {
                    var tempFile = new Store(savedData);
                    item = tempFile.Load(Id);
                    return item;
                }
                return item;
            }
        }
        public IEnumerable<PluginInfo> PluginInfos { get; }
        protected string Id { get; }

        public bool IsInSameWindowsProcess() => windowsProcessId == Process.GetCurrentProcess().Id;

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            var file = new SerializableBeltaroFile();
            var tempFile = new Store(file);
            // Reading Item forces that lazy load, so a deserialized wrapper can be serialized
            // again.
            tempFile.SaveItem(Item);
            info.AddValue("Id", Item.Id);
            info.AddValue("Type", Item.GetType().AssemblyQualifiedName);
            info.AddValue("savedData", file);
            info.AddValue("PluginInfos", PluginInfos.ToList());
            info.AddValue("windowsProcessId", windowsProcessId);
        }

        public void ValidateRequiredPlugins(IEnumerable<PluginDescriptor> installedPlugins)
        {
            var missingPlugins = new List<PluginInfo>();
            foreach (var pluginInfo in PluginInfos)
            {
                // Plugins match on Identity alone; any required plugin with no installed match is
                // collected.
                if (!installedPlugins.Any(p => p.Identity.Equals(pluginInfo.Identity)))
                    missingPlugins.Add(pluginInfo);
            }

            if (missingPlugins.Any())
            {
                var missingPluginMessage = missingPlugins
                    .OrderBy(p => p.Title)
                    .Select(p => $"{p.Title} v{p.Identity.Version.Version}{Environment.NewLine}");
                throw new Exception("Cannot complete operation because the following plugin(s) are not installed:" + Environment.NewLine
                    + String.Concat(missingPluginMessage)
                    + "Please install these plugins and retry the operation.");
            }
        }
    }
}
