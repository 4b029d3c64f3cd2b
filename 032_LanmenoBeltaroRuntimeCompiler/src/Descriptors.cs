/*
 * Turns domain projects, folders, processes and services into descriptor objects, pairing each
 * process, service and event with its generated CodeDom counterpart looked up by id. Processes,
 * services and events that have no entry in the code dictionaries are left out of the result. A
 * service descriptor holds event descriptors, and each event descriptor builds a full process
 * descriptor from the process code stored under the event's id. Parameter descriptors merge three
 * sources: the type reference's properties, the domain type's default values and the generated
 * class members, which give both the compiled and the display type names.
 */
using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Domain.Helpers;
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Runtime.SDK;

namespace Lanmeno.Beltaro.Runtime.Compiler
{
    internal class Descriptors
    {
        public static ProjectDescriptor GenerateProjectDescriptor(Project project)
        {
            // Only the project name is copied into the descriptor.
            var p = new ProjectDescriptor
            {
                Name = project.Name
            };

            return p;
        }

        public static FolderDescriptor[] GenerateFolderDescriptor(IEnumerable<Folder> folders)
        {
            // An item whose Parent is not a Folder gets an empty FolderID, which is how top-level
            // items are marked.
            return folders.Select(x => new FolderDescriptor
            {
                ID = x.Id,
                Name = x.Name,
                FolderID = x.Parent is Folder ? x.Parent.Id : ""
            }).ToArray();
        }

        public static ProcessDescriptor[] GenerateProcessesDescriptors(IEnumerable<Process> processes, TypeResolver typeDic, IDictionary<string, CodeDomProcess> code)
        {
            var processDescriptors = new List<ProcessDescriptor>();
            // Only processes with an entry in the code dictionary get a descriptor, so the
            // returned array can be shorter than the input.
            foreach (var process in processes.Where(proc => code.ContainsKey(proc.Id)))
            {
                processDescriptors.Add(GenerateProcessDescriptor(code[process.Id], typeDic));
            }

            return processDescriptors.ToArray();
        }

        public static ProcessDescriptor GenerateProcessDescriptor(CodeDomProcess process, TypeResolver typeDic)
        {
            // Input parameters come from the generated input class members. Output parameters are
            // built only when HasOutput is set; otherwise they are an empty array.
            return new ProcessDescriptor
            {
                Id = process.BeltaroProcess.Id,
                ExposeAsWebService = process.ExposeAsWebService,
                FolderID = process.BeltaroProcess.Parent is Folder ? (process.BeltaroProcess.Parent as Folder).Id : "",
                Name = process.BeltaroProcess.Name,
                WebQualifiedPath = NamedItemUtilities.GetWebQualifiedPath(process.BeltaroProcess),
                CompiledName = process.ProcessTypeName,
                InputTypeName = process.InputTypeName,
                InputParameters = GenerateParameterDescriptor(process.InputTypeReference, process.BeltaroProcess.Input, typeDic, process.InputClass.Members),
                OutputParameters = process.HasOutput ? GenerateParameterDescriptor(process.OutputTypeReference, process.BeltaroProcess.Output, typeDic, process.OutputClass.Members) : new ParameterDescriptor[]{ }
            };
        }

        public static ServiceDescriptor[] GenerateServiceDescriptors(IEnumerable<Service> services, TypeResolver typeResolver, IDictionary<string, CodeDomService> serviceCode, IDictionary<string, CodeDomProcess> procCode)
        {
            var serviceDescriptors = new List<ServiceDescriptor>();
            foreach (var service in services.Where(serv => serviceCode.ContainsKey(serv.Id)))
            {
                // ServiceTypeName comes from the domain component type, while CompiledName comes
                // from the generated service code keyed by the same service id.
                serviceDescriptors.Add(new ServiceDescriptor
                {
                    Id = service.Id,
                    FolderID = service.Parent is Folder ? (service.Parent as Folder).Id : "",
                    Name = service.Name,
                    ServiceTypeName = service.GetComponentType().FullName,
                    CompiledName = serviceCode[service.Id].ServiceTypeName,
                    Events = GenerateEventDescriptor(service.Events, typeResolver, procCode)
                });
            }

            return serviceDescriptors.ToArray();
        }

        private static EventDescriptor[] GenerateEventDescriptor(IEnumerable<ServiceEvent> events, TypeResolver typeResolver, IDictionary<string, CodeDomProcess> code)
        {
            var eventDescriptors = new List<EventDescriptor>();
            // Event ids are used as keys into the process code dictionary, so each event is
            // compiled as its own process; events without code are skipped.
            foreach (var beltaroEvent in events.Where(e => code.ContainsKey(e.Id)))
            {
                eventDescriptors.Add(new EventDescriptor
                {
                    Id = beltaroEvent.Id,
                    Name = beltaroEvent.Name,
                    Process = GenerateProcessDescriptor(code[beltaroEvent.Id], typeResolver)
                });
            }

            return eventDescriptors.ToArray();
        }

        private static ParameterDescriptor[] GenerateParameterDescriptor(ITypeReference parameter, CustomType type, TypeResolver typeResolver, System.CodeDom.CodeTypeMemberCollection members)
        {
            // A missing type reference, such as a process with no input type, yields an empty
            // array rather than an error.
            if (parameter == null)
                return new ParameterDescriptor[] { };

            var parameterDescriptors = new List<ParameterDescriptor>();
            foreach (var property in parameter.GetProperties())
            {
                var parameterDescriptor = new ParameterDescriptor();
                parameterDescriptor.Name = property.Name;
                // The default value is taken from the domain type's property that has the same
                // name as the reference property.
                parameterDescriptor.DefaultValue = type.Properties.FirstOrDefault(t => t.Name == property.Name).DefaultValue;
                // The cast assumes the generated member for each Beltaro property is a
                // CodeMemberProperty.
                var member = (System.CodeDom.CodeMemberProperty)members.GetItemWithBeltaroName(property.Name);
                // Strips a leading '@' verbatim-identifier prefix only when something follows it,
                // so "@class" becomes "class" while a lone "@" stays as it is.
                parameterDescriptor.CompiledName = member.Name.StartsWith("@") && member.Name.Length > 1 ? member.Name.Substring(1) : member.Name;
                // For single-dimension arrays the compiled name is the element's base type plus
                // "[]", e.g. element "System.Int32" gives "System.Int32[]"; all other types are
                // named by the resolver.
                if (member.Type.ArrayRank == 1)
                {
                    parameterDescriptor.CompiledTypeName = member.Type.ArrayElementType.BaseType + "[]";
                }
                else
                {
                    parameterDescriptor.CompiledTypeName = typeResolver.GetTypeName(property.TypeReference);
                }
                parameterDescriptor.TypeName = GetTypeName(property.TypeReference, typeResolver);
                // A property counts as custom when it refers to a domain custom type or to a
                // generated type.
                parameterDescriptor.IsCustom = property.TypeReference is CustomTypeReference || property.TypeReference.IsGenerated;
                parameterDescriptor.IsCollection = property.TypeReference.IsEnumerable;
                // Nested parameters are not expanded; every descriptor gets an empty array.
                parameterDescriptor.Parameters = new ParameterDescriptor[] { };
                parameterDescriptors.Add(parameterDescriptor);
            }

            return parameterDescriptors.ToArray();
        }
        
        private static string GetTypeName(ITypeReference typeReference, TypeResolver typeResolver)
        {
            // Custom types show their qualified path joined with ".", and lists recurse into their
            // content type. If the resolver names that content type "System.String", the result is
            // "List<String>".
            if (typeReference is CustomTypeReference)
            {
                return NamedItemUtilities.GetDisplayQualifiedPath((typeReference as CustomTypeReference).QualifiedPath, ".");
            }
            else if (typeReference.IsList) // .NET generic lists
            {
                return $"List<{GetTypeName(typeReference.GetEnumerableContentType(), typeResolver)}>";
            }
            else
            {
                // Every occurrence of "System." is removed, not just a leading one.
                var typeName = typeResolver.GetTypeName(typeReference).Replace("System.", "");
                return new System.Text.RegularExpressions.Regex(@"\d+ /g").Replace(typeName, ""); 
            }
        }
    }
}
