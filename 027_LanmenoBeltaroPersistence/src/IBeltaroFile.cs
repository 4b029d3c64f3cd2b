/*
 * Declares a persisted Beltaro file. It offers read access to packages, projects, settings and
 * metadata, plus lookups of child items by an owning id. It also has a version getter and setter,
 * and a start/commit transaction pair. Every Add method except AddMetadata takes a params array,
 * so several rows can go in with one call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Lanmeno.Beltaro.Installation;
using Lanmeno.Beltaro.Persistence.Database;

namespace Lanmeno.Beltaro.Persistence
{
    public interface IBeltaroFile : IDisposable
    {
        IEnumerable<Model.Package> Packages { get; }

        IEnumerable<Model.Project> Projects { get; }

        IEnumerable<Model.Beltaro5.Setting> Settings { get; }

        Model.Metadata Metadata { get; }

        /// <summary>
        /// FileUpdater compares this number with the application version, runs each later step in
        /// turn, and then stores the target through SetVersion.
        /// </summary>
        int GetVersion();
        void SetVersion(int newVersion);
        void StartTransaction();
        void CommitTransaction();
        void BackupOldAndCreateNew();
        void AddProject(params Model.Project[] items);
        IEnumerable<Model.Beltaro5.Service> GetServices(string parentId);
        void AddService(params Model.Beltaro5.Service[] items);
        IEnumerable<Model.Beltaro5.ServiceEvent> GetServiceEvents(string parentId);
        void AddServiceEvent(params Model.Beltaro5.ServiceEvent[] items);
        IEnumerable<Model.Beltaro5.CustomType> GetCustomTypes(string parentId);
        void AddCustomType(params Model.Beltaro5.CustomType[] items);
        IEnumerable<Model.Beltaro5.CustomTypeProperty> GetCustomTypeProperties(string customTypeId);
        void AddCustomTypeProperty(params Model.Beltaro5.CustomTypeProperty[] items);
        IEnumerable<Model.Beltaro5.Process> GetProcesses(string parentId);
        void AddProcess(params Model.Beltaro5.Process[] items);
        IEnumerable<Model.Beltaro5.Folder> GetFolders(string parentId);
        void AddFolder(params Model.Beltaro5.Folder[] items);
        IEnumerable<Model.Beltaro5.Function> GetFunctions(string parentId);
        void AddFunction(params Model.Beltaro5.Function[] items);
        IEnumerable<Model.Beltaro5.ExecutionPath> GetExecutionPaths(string parentId);
        void AddExecutionPath(params Model.Beltaro5.ExecutionPath[] items);
        void AddSettings(params Model.Beltaro5.Setting[] items);
        Model.Package GetPackageForPackageId(string packageId);
        void AddPackages(params Model.Package[] items);
        void ClearPackages();
        /// <summary>
        /// TypeResolverManager calls this once per component type, caches the answer, and uses an
        /// empty string in place of null.
        /// </summary>
        string GetPackageIdForComponentType(string componentType);
        void AddComponentTypePackage(params Model.ComponentTypePackage[] items);
        object GetItem(string id);
        void AddMetadata(IApplicationContext context);
    }
}
