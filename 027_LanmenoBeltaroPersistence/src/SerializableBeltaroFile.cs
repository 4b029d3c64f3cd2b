/*
 * Holds a whole solution in memory as one untyped list of model objects, which is the only state
 * saved and restored through ISerializable under the key "items". Each getter filters that list by
 * type with OfType, and, where a parent id is given, by ParentId or CustomTypeId; each Add method
 * appends to it without checking ids. Secret settings are encrypted with the LocalMachine scope as
 * they are added and decrypted into fresh Setting copies when read, so the list keeps only the
 * encrypted form of values added that way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using Lanmeno.Beltaro.Installation;
using Lanmeno.Beltaro.Persistence.Helpers;
using Lanmeno.Beltaro.Persistence.Model;

namespace Lanmeno.Beltaro.Persistence
{
    // The previous major version's file rows, which share their names with the folder format's models.
    using Lanmeno.Beltaro.Persistence.Model.Beltaro5;

    /// <summary>
    /// A memory representation of a solution file that can be serialized.
    /// </summary>
    [Serializable]
    public class SerializableBeltaroFile : IBeltaroFile, IDisposable, ISerializable
    {
        /// <summary>
        /// Mixed list of every stored object in insertion order, which decides which match
        /// FirstOrDefault returns.
        /// </summary>
        private readonly List<object> items;

        public SerializableBeltaroFile()
        {
            items = new List<object>();
        }

        /// <summary>
        /// Deserialization constructor; the key "items" must match the one written in
        /// GetObjectData.
        /// </summary>
        protected SerializableBeltaroFile(SerializationInfo info, StreamingContext context)
        {
            items = (List<object>)info.GetValue("items", typeof(List<object>));
        }

        IEnumerable<Package> IBeltaroFile.Packages
        {
            get { return items.OfType<Package>(); }
        }

        IEnumerable<Project> IBeltaroFile.Projects
        {
            get { return items.OfType<Project>(); }
        }

        Metadata IBeltaroFile.Metadata
        {
            // Only the first Metadata added is returned, so a second AddMetadata call has no
            // visible effect here; null when none was added.
            get { return items.OfType<Metadata>().FirstOrDefault(); }
        }

        IEnumerable<Setting> IBeltaroFile.Settings
        {
            // Returns new Setting copies so that decrypting never overwrites the encrypted value
            // kept in the list; the query runs again, decrypting again, each time the result is
            // enumerated.
            get { return items.OfType<Setting>().Select(s => new Setting() { Id = s.Id, Name = s.Name, TypeReference = s.TypeReference,
                Value = s.Secret == true ? EncryptionHelpers.DecryptString(s.Value, s.Id, DataProtectionScope.LocalMachine) : s.Value,
                Secret = s.Secret
            }); }
        }

        public void Dispose()
        {

        }


        public int GetVersion()
        {
            throw new NotImplementedException();
        }

        public void SetVersion(int newVersion)
        {
            throw new NotImplementedException();
        }

        public void StartTransaction()
        {
            throw new NotImplementedException();
        }

        public void CommitTransaction()
        {
            throw new NotImplementedException();
        }

        public void BackupOldAndCreateNew()
        {
            throw new NotImplementedException();
        }

        object IBeltaroFile.GetItem(string id)
        {
            // Id is read through dynamic, so every item in the list must have an Id property
            // readable at run time; the first item whose Id equals id is returned, or null.
            return items.FirstOrDefault(x => ((dynamic)x).Id == id);
        }

        void IBeltaroFile.AddProject(params Project[] items)
        {
            this.items.AddRange(items);
        }

        IEnumerable<Service> IBeltaroFile.GetServices(string parentId)
        {
            // A null parentId returns every service; otherwise only those with that ParentId. The
            // other Get methods follow the same rule.
            if (parentId != null)
                return items.OfType<Service>().Where(x => x.ParentId == parentId);
            return items.OfType<Service>();
        }

        void IBeltaroFile.AddService(params Service[] items)
        {
            this.items.AddRange(items);

        }

        IEnumerable<ServiceEvent> IBeltaroFile.GetServiceEvents(string parentId)
        {
            if (parentId != null)
                return items.OfType<ServiceEvent>().Where(x => x.ParentId == parentId);
            return items.OfType<ServiceEvent>();
        }

        void IBeltaroFile.AddServiceEvent(params ServiceEvent[] items)
        {
            this.items.AddRange(items);
        }

        IEnumerable<CustomType> IBeltaroFile.GetCustomTypes(string parentId)
        {
            if (parentId != null)
                return items.OfType<CustomType>().Where(x => x.ParentId == parentId);
            return items.OfType<CustomType>();

        }

        void IBeltaroFile.AddCustomType(params CustomType[] items)
        {
            this.items.AddRange(items);
        }

        IEnumerable<CustomTypeProperty> IBeltaroFile.GetCustomTypeProperties(string customTypeId)
        {
            // Filters on CustomTypeId rather than ParentId; null again returns all properties.
            if (customTypeId != null)
                return items.OfType<CustomTypeProperty>().Where(x => x.CustomTypeId == customTypeId);
            return items.OfType<CustomTypeProperty>();

        }

        void IBeltaroFile.AddCustomTypeProperty(params CustomTypeProperty[] items)
        {
            this.items.AddRange(items);
        }

        IEnumerable<Process> IBeltaroFile.GetProcesses(string parentId)
        {
            if (parentId != null)
                return items.OfType<Process>().Where(x => x.ParentId == parentId);
            return items.OfType<Process>();

        }

        void IBeltaroFile.AddProcess(params Process[] items)
        {
            this.items.AddRange(items);
        }

        IEnumerable<Folder> IBeltaroFile.GetFolders(string parentId)
        {
            if (parentId != null)
                return items.OfType<Folder>().Where(x => x.ParentId == parentId);
            return items.OfType<Folder>();

        }

        void IBeltaroFile.AddFolder(params Folder[] items)
        {
            this.items.AddRange(items);
        }

        IEnumerable<Function> IBeltaroFile.GetFunctions(string parentId)
        {
            if (parentId != null)
                return items.OfType<Function>().Where(x => x.ParentId == parentId);
            return items.OfType<Function>();

        }

        void IBeltaroFile.AddFunction(params Function[] items)
        {
            this.items.AddRange(items);
        }

        IEnumerable<ExecutionPath> IBeltaroFile.GetExecutionPaths(string parentId)
        {
            if (parentId != null)
                return items.OfType<ExecutionPath>().Where(x => x.ParentId == parentId);
            return items.OfType<ExecutionPath>();

        }

        void IBeltaroFile.AddExecutionPath(params ExecutionPath[] items)
        {
            this.items.AddRange(items);
        }

        void IBeltaroFile.AddSettings(params Setting[] items)
        {
            // Select is lazy, but AddRange enumerates it at once, so each secret value is
            // encrypted here with its setting id, and the caller's Setting objects stay unchanged.
            var preparedItems = items.Select(s => new Setting()
            {
                Id = s.Id,
                Name = s.Name,
                TypeReference = s.TypeReference,
                Value = s.Secret == true ? EncryptionHelpers.EncryptString(s.Value, s.Id, DataProtectionScope.LocalMachine) : s.Value,
                Secret = s.Secret
            });
            this.items.AddRange(preparedItems);
        }

        Package IBeltaroFile.GetPackageForPackageId(string packageId)
        {
            // SingleOrDefault throws if two packages share the id; null when none does.
            return items.OfType<Package>().SingleOrDefault(p => p.Id == packageId);
        }

        void IBeltaroFile.AddPackages(params Package[] items)
        {
            this.items.AddRange(items);
        }

        void IBeltaroFile.ClearPackages()
        {
            // ToArray copies the packages first so removing them does not change the list while it
            // is being enumerated.
            foreach (var p in items.OfType<Package>().ToArray())            
                items.Remove(p);            
        }

        string IBeltaroFile.GetPackageIdForComponentType(string componentType)
        {
            // Returns null when no mapping exists for componentType, and throws when more than one
            // does.
            return items.OfType<ComponentTypePackage>().SingleOrDefault(p=>p.ComponentType == componentType)?.PackageId;
        }

        void IBeltaroFile.AddComponentTypePackage(params ComponentTypePackage[] items)
        {
            this.items.AddRange(items);
        }

        void IBeltaroFile.AddMetadata(IApplicationContext context)
        {
            // Throws before anything is added; context.Info must also be set, as both versions are
            // read from it.
            if (context == null)
                throw new ArgumentNullException(nameof(context));

            Metadata metadata = new Metadata()
            {
                BeltaroVersion = context.Info.ApplicationVersion.ToString(),
                BeltaroPluginVersion = context.Info.PluginVersion.ToString(),
            };
            items.Add(metadata);
        }

        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Writes the whole list, declared as List<object>, so every stored item has to be
            // serializable as well.
            info.AddValue("items", items, typeof(List<object>));
        }
    }
}
