/*
 * Converts a tree of domain items (folders, processes, services, custom types, functions,
 * execution paths) into flat records in a SerializableBeltaroFile, and rebuilds the tree from
 * those records. Saving walks the tree recursively and writes each node as a model record that
 * carries its parent's Id, plus a Sequence index for children kept in lists. Nested payloads such
 * as component data and type references are stored as JSON strings. Loading starts from one record
 * fetched by id, then queries the file for children by parent id, ordering by Sequence to restore
 * list order. All JSON goes through one shared settings object that records type names, so values
 * behind interfaces come back as their concrete types.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using Lanmeno.Beltaro.Domain;

namespace Lanmeno.IxnoTo.Api.DragDrop.Data
{
    /// <summary>
    /// Keeps no state of its own beyond the wrapped file, so the same instance serves both saving
    /// and loading.
    /// </summary>
    internal class Store
    {
        /// <summary>
        /// Shared backing store: every Save method appends records to it, and every Load method
        /// reads records back from it by id or parent id.
        /// </summary>
        private readonly SerializableBeltaroFile beltaroFile;

        /// <summary>
        /// Built once per process and reused by Serialize and Deserialize, so every stored JSON
        /// fragment is written and read with identical settings.
        /// </summary>
        private static readonly JsonSerializerSettings defaultJsonSerializerSettings = GetDefaultSettings();

        public Store(SerializableBeltaroFile beltaroFile)
        {
            this.beltaroFile = beltaroFile;
        }

        /// <summary>
        /// Entry point for saving a subtree. It dispatches on the runtime type, and each branch
        /// recursively saves all descendants. A top-level function has no list position, so it gets
        /// sequence 0. A null item matches no branch and fails in item.GetType() with a
        /// NullReferenceException, while an unhandled subtype throws.
        /// </summary>
        public void SaveItem(DomainItem item)
        {
            if (item is Function function)
                SaveFunction(function, 0);
            else if (item is Folder folder)
                SaveFolder(folder);
            else if (item is Service service)
                SaveService(service);
            else if (item is Process process)
                SaveProcess(process);
            else if (item is CustomType customType)
                SaveCustomType(customType);
            else
                throw new Exception("Unknown type " + item.GetType().FullName);
        }

        /// <summary>
        /// Returns null when the id is unknown. Because item is dynamic, each LoadX call binds at
        /// runtime to the overload for the record's actual model type. The checks are tried in the
        /// order written, and a record of any other type throws.
        /// </summary>
        public DomainItem Load(string id)
        {
            dynamic item = beltaroFile.GetItem(id);

            if (item == null)
                return null;

            if (item is Model.Folder)
                return LoadFolder(item);

            if (item is Model.Process)
                return LoadProcess(item);

            if (item is Model.CustomType)
                return LoadCustomType(item);

            if (item is Model.Service)
                return LoadService(item);

            if (item is Model.Function)
                return LoadFunction(item);

            throw new Exception("Unknown type " + item.GetType().Name);
        }

        private void SaveFolder(Folder folder)
        {
            // A root folder has no parent and is stored with a null ParentId, which is also what
            // Load sees for top-level items.
            beltaroFile.AddFolder(new Model.Folder
            {
                Id = folder.Id,
                Name = folder.Name,
                ParentId = folder.Parent?.Id
            });

            // Children are saved after the folder record, each through SaveItem. This lets one
            // call persist a whole nested hierarchy.
            foreach (var item in folder.Items)
            {
                SaveItem(item);
            }
        }

        private void SaveCustomType(CustomType customType)
        {
            beltaroFile.AddCustomType(new Model.CustomType()
            {
                Id = customType.Id,
                Name = customType.Name,
                ParentId = customType.Parent == null ? null : customType.Parent.Id
            });

            // Each property is linked to its owner through the custom type's Id rather than a
            // ParentId, and GetCustomTypeProperties later queries by that same Id.
            foreach (var property in customType.Properties)
            {
                SaveCustomTypeProperty(property, customType.Id);
            }
        }

        private void SaveCustomTypeProperty(CustomTypeProperty customTypeProperty, string customTypeId)
        {
            beltaroFile.AddCustomTypeProperty(new Model.CustomTypeProperty()
            {
                Id = customTypeProperty.Id,
                Name = customTypeProperty.Name,
                CustomTypeId = customTypeId,
                TypeReference = Serialize(customTypeProperty.TypeReference)
            });
        }

        private void SaveService(Service service)
        {
            beltaroFile.AddService(new Model.Service
            {
                Id = service.Id,
                Name = service.Name,
                ParentId = service.Parent == null ? null : service.Parent.Id,
                ServiceData = Serialize(service.Data),
                ServiceType = service.GetComponentType().AssemblyQualifiedName,
                GeneratedIds = service.TypeRegister.GeneratedIds.ToArray()
            });

            foreach (var serviceEvent in service.Events)
            {
                SaveServiceEvent(serviceEvent);
            }

            foreach (var serviceFunction in service.ServiceFunctions)
            {
                SaveServiceFunction(serviceFunction);
            }
        }

        private void SaveServiceEvent(ServiceEvent serviceEvent)
        {
            beltaroFile.AddServiceEvent(new Model.ServiceEvent
            {
                Id = serviceEvent.Id,
                Name = serviceEvent.Name,
                ParentId = serviceEvent.Parent == null ? null : serviceEvent.Parent.Id,
                PluginId = serviceEvent.PluginId,
                Parameters = Serialize(serviceEvent.Parameters),
                Result = Serialize(serviceEvent.Result)
            });

            // The loop index becomes the Sequence value: three functions are stored as 0, 1 and 2.
            // Loading sorts by it to rebuild the same list order.
            for (var i = 0; i < serviceEvent.Functions.Count; i++)
            {
                SaveFunction(serviceEvent.Functions[i], i);
            }
        }

        private void SaveServiceFunction(ServiceFunction serviceFunction)
        {
            beltaroFile.AddServiceFunction(new Model.ServiceFunction
            {
                Id = serviceFunction.Id,
                Name = serviceFunction.Name,
                ParentId = serviceFunction.Parent == null ? null : serviceFunction.Parent.Id,
                PluginId = serviceFunction.PluginId,
                Parameters = Serialize(serviceFunction.Parameters),
                Result = Serialize(serviceFunction.Result)
            });
        }

        private void SaveProcess(Process process)
        {
            beltaroFile.AddProcess(new Model.Process
            {
                Id = process.Id,
                Name = process.Name,
                ParentId = process.Parent == null ? null : process.Parent.Id,
                SingleInstance = process.SingleInstance,
                Parameters = Serialize(process.Parameters),
                Result = Serialize(process.Result),
                GeneratedIds = process.TypeRegister.GeneratedIds.ToArray(),
                ProcessType = process.ProcessType
            });

            // Same sequencing as for service events: each function's position in process.Functions
            // is saved as its Sequence.
            for (var i = 0; i < process.Functions.Count; i++)
            {
                SaveFunction(process.Functions[i], i);
            }
        }

        private void SaveFunction(Domain.Function function, int sequence)
        {
            beltaroFile.AddFunction(new Model.Function
            {
                Id = function.Id,
                Name = function.Name,
                ParentId = function.Parent == null ? null : function.Parent.Id,
                FunctionData = Serialize(function.Data),
                Sequence = sequence,
                FunctionType = function.GetComponentType().AssemblyQualifiedName,
                GeneratedIds = function.TypeRegister.GeneratedIds.ToArray()
            });

            // Execution paths are numbered by list position, and each path then saves its own
            // functions recursively. A function can therefore contain paths that contain further
            // functions, to any depth.
            for (var i = 0; i < function.ExecutionPaths.Count; i++)
            {
                SaveExecutionPath(function.ExecutionPaths[i], i);
            }
        }

        private void SaveExecutionPath(ExecutionPath executionPath, int sequence)
        {
            beltaroFile.AddExecutionPath(new Model.ExecutionPath
            {
                Id = executionPath.Id,
                Name = executionPath.Name,
                ParentId = executionPath.Parent == null ? null : executionPath.Parent.Id,
                PluginId = executionPath.PluginId,
                Sequence = sequence
            });

            // Function numbering restarts at 0 within each execution path, so Sequence is only
            // meaningful among siblings sharing one ParentId.
            for (var i = 0; i < executionPath.Functions.Count; i++)
            {
                SaveFunction(executionPath.Functions[i], i);
            }
        }

        private Folder LoadFolder(Model.Folder folder)
        {
            // Children are matched on the stored Id, so the rebuilt folder keeps the same identity
            // as the saved one.
            var result = new Folder(folder.Name, folder.Id);

            // Children are gathered by kind in a fixed order: folders, then processes, custom
            // types and services. After a reload, the Items list is grouped by kind rather than
            // kept in the order it had when saved.
            foreach (var childFolder in beltaroFile.GetFolders(result.Id))
            {
                result.Items.Add(LoadFolder(childFolder));
            }

            foreach (var process in beltaroFile.GetProcesses(result.Id))
            {
                result.Items.Add(LoadProcess(process));
            }

            foreach (var customType in beltaroFile.GetCustomTypes(result.Id))
            {
                result.Items.Add(LoadCustomType(customType));
            }

            foreach (var service in beltaroFile.GetServices(result.Id))
            {
                result.Items.Add(LoadService(service));
            }

            return result;
        }

        private Service LoadService(Model.Service service)
        {
            // Passing true makes Type.GetType throw if the stored type name cannot be resolved,
            // instead of returning null.
            var result = new Service(service.Name, Type.GetType(service.ServiceType, true), id: service.Id);
            // Restores the generated ids saved from the type register, so the register continues
            // from its stored state.
            result.TypeRegister.UpdateGeneratedIds(service.GeneratedIds);

            foreach (var serviceEvent in beltaroFile.GetServiceEvents(result.Id))
            {
                result.Events.Add(LoadServiceEvent(serviceEvent));
            }

            foreach (var serviceFunction in beltaroFile.GetServiceFunctions(result.Id))
            {
                result.ServiceFunctions.Add(LoadServiceFunction(serviceFunction));
            }

            // Data is applied after events and service functions are attached. Any failure,
            // whether from JSON or from SetData, is rethrown with the service name and component
            // type in the message, and the original exception is kept as the inner exception.
            try
            {
                var data = Deserialize<ImmutableServiceData>(service.ServiceData);
                result.SetData(data);
            }
            catch (Exception ex)
            {
                throw new Exception($"Error while loading service {service.Name} of type {result.GetComponentType().AssemblyQualifiedName}: {ex.Message}", ex);
            }

            return result;
        }

        private ServiceEvent LoadServiceEvent(Model.ServiceEvent serviceEvent)
        {
            var result = new ServiceEvent(serviceEvent.Name, serviceEvent.Id);
            result.PluginId = serviceEvent.PluginId;
            result.Parameters = Deserialize<Lanmeno.Beltaro.Interfaces.Plugin.Types.ITypeReference>(serviceEvent.Parameters);
            result.Result = Deserialize<Lanmeno.Beltaro.Interfaces.Plugin.Types.ITypeReference>(serviceEvent.Result);

            // Records come back in no guaranteed order, so they are sorted by the Sequence written
            // in SaveServiceEvent to restore the list positions.
            foreach (var function in beltaroFile.GetFunctions(result.Id).OrderBy(x => x.Sequence))
            {
                result.Functions.Add(LoadFunction(function));
            }

            return result;
        }

        /// <summary>
        /// Service functions have no child records, so only the scalar fields and the two type
        /// references are restored.
        /// </summary>
        private ServiceFunction LoadServiceFunction(Model.ServiceFunction serviceFunction)
        {
            var result = new ServiceFunction(serviceFunction.Name, serviceFunction.Id);
            result.PluginId = serviceFunction.PluginId;
            result.Parameters = Deserialize<Lanmeno.Beltaro.Interfaces.Plugin.Types.ITypeReference>(serviceFunction.Parameters);
            result.Result = Deserialize<Lanmeno.Beltaro.Interfaces.Plugin.Types.ITypeReference>(serviceFunction.Result);

            return result;
        }

        private CustomType LoadCustomType(Model.CustomType customType)
        {
            var result = new CustomType(customType.Name, customType.Id);
            AddCustomTypeProperties(result);
            return result;
        }

        /// <summary>
        /// Properties are not sorted, so their order follows whatever GetCustomTypeProperties
        /// returns.
        /// </summary>
        private void AddCustomTypeProperties(CustomType customType)
        {
            foreach (var customTypeProperty in beltaroFile.GetCustomTypeProperties(customType.Id))
            {
                customType.Properties.Add(new CustomTypeProperty(customTypeProperty.Name, Deserialize<Lanmeno.Beltaro.Interfaces.Plugin.Types.ITypeReference>(customTypeProperty.TypeReference), customTypeProperty.Id));
            }
        }

        private Process LoadProcess(Model.Process process)
        {
            var result = new Process(process.Name, process.Id);
            result.SingleInstance = process.SingleInstance;
            result.Parameters = Deserialize<Lanmeno.Beltaro.Interfaces.Plugin.Types.ITypeReference>(process.Parameters);
            result.Result = Deserialize<Lanmeno.Beltaro.Interfaces.Plugin.Types.ITypeReference>(process.Result);
            result.ProcessType = process.ProcessType;
            // Generated ids are restored before the functions are loaded. Each function carries
            // its own separate register.
            result.TypeRegister.UpdateGeneratedIds(process.GeneratedIds);

            foreach (var function in beltaroFile.GetFunctions(result.Id).OrderBy(x => x.Sequence))
            {
                result.Functions.Add(LoadFunction(function));
            }

            return result;
        }

        private Domain.Function LoadFunction(Model.Function function)
        {
            // Throws if the stored function type name no longer resolves to a loadable type.
            var result = new Domain.Function(function.Name, Type.GetType(function.FunctionType, true), id: function.Id);
            result.TypeRegister.UpdateGeneratedIds(function.GeneratedIds);

            // This call and LoadExecutionPath call each other, which rebuilds nested function
            // trees of any depth in Sequence order.
            foreach (var executionPath in beltaroFile.GetExecutionPaths(result.Id).OrderBy(x => x.Sequence))
            {
                result.ExecutionPaths.Add(LoadExecutionPath(executionPath));
            }

            // As in LoadService, a failure while applying data names the function and its type,
            // and keeps the original error as the inner exception.
            try
            {
                var data = Deserialize<ImmutableFunctionData>(function.FunctionData);
                result.SetData(data);
            }
            catch (Exception ex)
            {
                throw new Exception($"Error while loading function {function.Name} of type {result.GetComponentType().AssemblyQualifiedName}: {ex.Message}", ex);
            }

            return result;
        }

        private ExecutionPath LoadExecutionPath(Model.ExecutionPath executionPath)
        {
            var result = new ExecutionPath(executionPath.Name, executionPath.Id);
            result.PluginId = executionPath.PluginId;

            // Functions are sorted by the per-path Sequence assigned in SaveExecutionPath.
            foreach (var function in beltaroFile.GetFunctions(result.Id).OrderBy(x => x.Sequence))
            {
                result.Functions.Add(LoadFunction(function));
            }

            return result;
        }

        private string Serialize(object obj)
        {
            // With TypeNameHandling.Objects, each object in the output carries a $type entry
            // naming its full assembly-qualified type.
            return JsonConvert.SerializeObject(obj, defaultJsonSerializerSettings);
        }

        private T Deserialize<T>(string value)
        {
            // The $type entries written by Serialize allow T to be an interface such as
            // ITypeReference while the concrete class is still created.
            return JsonConvert.DeserializeObject<T>(value, defaultJsonSerializerSettings);
        }

        /// <summary>
        /// Settings applied to all stored JSON. DateParseHandling.None leaves date-like strings as
        /// strings. PreserveReferencesHandling.Objects writes $id/$ref markers, so an object shared
        /// within one value is restored as a single shared instance. Because of those markers,
        /// ReferenceLoopHandling.Serialize can allow cycles without recursing forever. Full
        /// assembly names make $type values resolvable across runs.
        /// </summary>
        private static JsonSerializerSettings GetDefaultSettings()
        {
            return new JsonSerializerSettings
            {
                DateParseHandling = DateParseHandling.None,
                PreserveReferencesHandling = PreserveReferencesHandling.Objects,
                ReferenceLoopHandling = ReferenceLoopHandling.Serialize,
                TypeNameHandling = TypeNameHandling.Objects,
                TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Full,
                SerializationBinder = new NonCachingSerializationBinder()
            };
        }
    }
}
