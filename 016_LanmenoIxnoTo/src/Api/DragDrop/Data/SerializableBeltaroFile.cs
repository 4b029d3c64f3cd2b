using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Lanmeno.IxnoTo.Api.DragDrop.Data.Model;

namespace Lanmeno.IxnoTo.Api.DragDrop.Data
{
    /// <summary>
    /// The representation of a Beltaro file that is serialized as part of a DnD operation.
    /// </summary>
    [Serializable]
    internal class SerializableBeltaroFile : ISerializable
    {
        /// <summary>
        /// Items of every kind share this one list; the typed getters pick their kind out with
        /// OfType, so insertion order is kept within each kind.
        /// </summary>
        private readonly List<dynamic> items;

        /// <summary>
        /// Creates a new instance of the <see cref="SerializableBeltaroFile"/> class.
        /// </summary>
        public SerializableBeltaroFile()
        {
            items = new List<dynamic>();
        }

        /// <summary>
        /// Creates a new instance of the <see cref="SerializableBeltaroFile"/> class using deserialized information.
        /// </summary>
        /// <param name="info">The serialized information.</param>
        /// <param name="context">The streaming context.</param>
        protected SerializableBeltaroFile(SerializationInfo info, StreamingContext context)
        {
            // The key "items" must match the one written in GetObjectData; renaming either side
            // breaks reading previously serialized drag data.
            items = (List<dynamic>)info.GetValue("items", typeof(List<dynamic>));
        }

        /// <summary>
        /// Gets a derived source code item in this Beltaro file.
        /// </summary>
        /// <param name="id">The ID of the source code item.</param>
        /// <returns>The source code item associated with the supplied ID.</returns>
        public dynamic GetItem(string id)
        {
            // Returns the first match in insertion order, or null when no item has the ID.
            // Duplicate IDs are not rejected by the Add methods, so a later item with the same ID
            // is never returned here. The comparison is bound at run time, so an item without an
            // Id member throws instead of being skipped.
            return items.FirstOrDefault(x => x.Id == id);
        }

        /// <summary>
        /// Gets all services that are direct children of the service or folder with the supplied ID or the root if the parent ID supplied is null.
        /// </summary>
        /// <param name="parentId">The ID of the folder whose services are to be returned, or null to get the services at the root of the service group/folder.</param>
        /// <returns>The services which are direct children of the service or folder with the supplied ID.</returns>
        public IEnumerable<Service> GetServices(string parentId) 
        {
            // A null parent ID does not mean root-level items only: it returns every item of this
            // type regardless of its parent, so callers wanting just the top level must filter
            // further.
            return parentId == null ?
                items.OfType<Service>() :
                items.OfType<Service>().Where(x => x.ParentId == parentId);
        }

        /// <summary>
        /// Adds a list of services to this Beltaro file.
        /// </summary>
        /// <param name="items">The services to add.</param>
        public void AddService(params Service[] items)
        {
            // The params array is copied element by element into the shared list; calling with no
            // arguments adds nothing, and null elements are stored as they are.
            this.items.AddRange(items);
        }

        /// <summary>
        /// Gets all service events that are direct children of the service with the supplied ID.
        /// </summary>
        /// <param name="parentId">The ID of the service whose service events are to be returned.</param>
        /// <returns>The service events which are direct children of the service with the supplied ID.</returns>
        public IEnumerable<ServiceEvent> GetServiceEvents(string parentId)
        {
            // With a null ID this returns the events of every service, not events without a
            // parent.
            return parentId == null ?
                items.OfType<ServiceEvent>() :
                items.OfType<ServiceEvent>().Where(x => x.ParentId == parentId);
        }

        /// <summary>
        /// Adds a list of service events to this Beltaro file.
        /// </summary>
        /// <param name="items">The service events to add.</param>
        public void AddServiceEvent(params ServiceEvent[] items)
        {
            this.items.AddRange(items);
        }

        /// <summary>
        /// Gets all service functions that are direct children of the service with the supplied ID.
        /// </summary>
        /// <param name="parentId">The ID of the service whose service functions are to be returned.</param>
        /// <returns>The service functions which are direct children of the service with the supplied ID.</returns>
        public IEnumerable<ServiceFunction> GetServiceFunctions(string parentId)
        {
            // With a null ID this returns the functions of every service.
            return parentId == null ?
                items.OfType<ServiceFunction>() :
                items.OfType<ServiceFunction>().Where(x => x.ParentId == parentId);
        }

        /// <summary>
        /// Adds a list of service functions to this Beltaro file.
        /// </summary>
        /// <param name="items">The service functions to add.</param>
        public void AddServiceFunction(params ServiceFunction[] items)
        {
            this.items.AddRange(items);
        }


        /// <summary>
        /// Gets all custom types that are direct children of the service or folder with the supplied ID or the root if the parent ID supplied is null.
        /// </summary>
        /// <param name="parentId">The ID of the folder whose custom types are to be returned, or null to get the custom types at the root of the service group/folder.</param>
        /// <returns>The custom types which are direct children of the service or folder with the supplied ID.</returns>
        public IEnumerable<CustomType> GetCustomTypes(string parentId)
        {
            return parentId == null ?
                items.OfType<CustomType>() :
                items.OfType<CustomType>().Where(x => x.ParentId == parentId);
        }

        /// <summary>
        /// Adds a list of custom types to this Beltaro file.
        /// </summary>
        /// <param name="items">The custom types to add.</param>
        public void AddCustomType(params CustomType[] items)
        {
            this.items.AddRange(items);
        }

        /// <summary>
        /// Gets all properties that are direct children of the custom type witht he supplied ID.
        /// </summary>
        /// <param name="customTypeId">The ID of the custom type whose properties are to be returned.</param>
        /// <returns>The properties which are direct children of the customtype with the supplied ID.</returns>
        public IEnumerable<CustomTypeProperty> GetCustomTypeProperties(string customTypeId)
        {
            // Properties are matched on CustomTypeId rather than ParentId; as with the other
            // getters, a null ID returns all properties.
            return customTypeId == null ?
                items.OfType<CustomTypeProperty>() :
                items.OfType<CustomTypeProperty>().Where(x => x.CustomTypeId == customTypeId);
        }

        /// <summary>
        /// Adds a list of custom type properites to this Beltaro file.
        /// </summary>
        /// <param name="items">The custom type props to add.</param>
        public void AddCustomTypeProperty(params CustomTypeProperty[] items)
        {
            this.items.AddRange(items);
        }

        /// <summary>
        /// Gets all processes that are direct children of the service or folder with the supplied ID or the root if the parent ID supplied is null.
        /// </summary>
        /// <param name="parentId">The ID of the folder whose processes are to be returned, or null to get the processes at the root of the service group/folder.</param>
        /// <returns>The processes which are direct children of the service or folder with the supplied ID.</returns>
        public IEnumerable<Process> GetProcesses(string parentId)
        {
            return parentId == null ?
                items.OfType<Process>() :
                items.OfType<Process>().Where(x => x.ParentId == parentId);
        }

        /// <summary>
        /// Adds a list of processes to this Beltaro file.
        /// </summary>
        /// <param name="items">The processes to add.</param>
        public void AddProcess(params Process[] items)
        {
            this.items.AddRange(items);
        }

        /// <summary>
        /// Gets all folders that are direct children of the service or folder with the supplied ID or the root if the parent ID supplied is null.
        /// </summary>
        /// <param name="parentId">The ID of the folder whose subfolders are to be returned, or null to get the folder at the root of the service group/folder.</param>
        /// <returns>The folders which are direct children of the service or folder with the supplied ID.</returns>
        public IEnumerable<Folder> GetFolders(string parentId)
        {
            return parentId == null ?
                items.OfType<Folder>() :
                items.OfType<Folder>().Where(x => x.ParentId == parentId);
        }

        /// <summary>
        /// Adds a list of folders to this Beltaro file.
        /// </summary>
        /// <param name="items">The folders to add.</param>
        public void AddFolder(params Folder[] items)
        {
            this.items.AddRange(items);
        }

        /// <summary>
        /// Gets all functions that are direct children of the service or folder with the supplied ID or the root if the parent ID supplied is null.
        /// </summary>
        /// <param name="parentId">The ID of the folder whose functions are to be returned, or null to get the functions at the root of the service group/folder.</param>
        /// <returns>The functions which are direct children of the service or folder with the supplied ID.</returns>
        public IEnumerable<Function> GetFunctions(string parentId)
        {
            return parentId == null ?
                items.OfType<Function>() :
                items.OfType<Function>().Where(x => x.ParentId == parentId);
        }

        /// <summary>
        /// Adds a list of functions to this Beltaro file.
        /// </summary>
        /// <param name="items">The functions to add.</param>
        public void AddFunction(params Function[] items)
        {
            this.items.AddRange(items);
        }

        /// <summary>
        /// Gets all execution paths that are direct children of the resource or folder with the supplied ID or the root if the parent ID supplied is null.
        /// </summary>
        /// <param name="parentId">The ID of the folder whose execution paths are to be returned, or null to get the execution paths at the root of the service group/folder.</param>
        /// <returns>The execution paths which are direct children of the resource or folder with the supplied ID.</returns>
        public IEnumerable<ExecutionPath> GetExecutionPaths(string parentId) 
        {
            // Results are lazy: the filter runs when enumerated, so items added before enumeration
            // are included.
            return parentId == null ?
                items.OfType<ExecutionPath>() :
                items.OfType<ExecutionPath>().Where(x => x.ParentId == parentId);
        }

        /// <summary>
        /// Adds a list of execution paths to this Beltaro file.
        /// </summary>
        /// <param name="items">The execution paths to add.</param>
        public void AddExecutionPath(params ExecutionPath[] items)
        {
            this.items.AddRange(items);
        }

        /// <summary>
        /// Populates a SerializationInfo with the data needed to serialize this Beltaro file.
        /// </summary>
        /// <param name="info">The SerializationInfo to populate.</param>
        /// <param name="context">The destination (see StreamingContext)
        /// for this serialization.</param>
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Every element of the list has to be serializable by the formatter in use, or
            // serializing the whole file fails.
            info.AddValue("items", items);
        }
    }
}
