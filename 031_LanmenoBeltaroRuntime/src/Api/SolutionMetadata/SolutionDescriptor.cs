/*
 * Flattens a Solution into plain descriptor arrays for its folders, custom types, processes and
 * services, plus its test project. Create is the entry point and hands each collection to its own
 * private mapper. Each item points to its parent through FolderId, which is an empty string when
 * the parent is not a Folder. Processes and service events also carry input and output parameter
 * lists, built by CreateParameterDescriptor and NewMethod, which use GetTypeName to turn each
 * parameter's type into display text.
 */
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Domain.CustomTypeReference;
using Lanmeno.Beltaro.Domain.Extensions;
using Lanmeno.Beltaro.Domain.Helpers;
using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Runtime.Api.SolutionMetadata
{
    /// <summary>
    /// Contains a subset of information about a solution for use when making remote calls.
    /// </summary>
    public sealed class SolutionDescriptor
    {
        /// <summary>
        /// The key used to store the solution descriptor in the solution cache.
        /// </summary>
        public const string Key = "solution descriptor";

        /// <summary>
        /// Gets or sets the folders in the solution.
        /// </summary>
        public FolderDescriptor[] Folders { get; set; }

        /// <summary>
        /// Gets or sets the types defined in the solution.
        /// </summary>
        public CustomTypeDescriptor[] CustomTypes { get; set; }

        /// <summary>
        /// Gets or sets the processes in the solution.
        /// </summary>
        public ProcessDescriptor[] Processes { get; set; }

        /// <summary>
        /// Gets or sets the services in the solution.
        /// </summary>
        public ServiceDescriptor[] Services { get; set; }

        /// <summary>
        /// Gets or sets the test project.
        /// </summary>
        public TestProjectDescriptor TestProject { get; set; }

        /// <summary>
        /// Creates a new instance of the SolutionDescriptor class using the specified solution.
        /// </summary>
        /// <param name="solution">The solution to use to create the descriptor.</param>
        /// <returns>A new SolutionDescriptor instance.</returns>
        public static SolutionDescriptor Create(Solution solution)
        {
            // Each collection is copied into a new array, so the descriptor is a snapshot taken at
            // call time. A null collection throws from Select, while a null test project just
            // leaves TestProject null.
            return new SolutionDescriptor
            {
                Folders = CreateFolderDescriptors(solution.AllFolders),
                CustomTypes = CreateCustomTypeDescriptors(solution.AllCustomTypes),
                Processes = CreateProcessDescriptors(solution.AllProcesses),
                Services = CreateServiceDescriptors(solution.AllServices),
                TestProject = CreateTestProjectDescriptor(solution.TestProject)
            };
        }

        /// <summary>
        /// The checks run in a fixed order: custom types first, then lists, then compiled types,
        /// and anything else falls back to a name built from its Id.
        /// </summary>
        private static string GetTypeName(ITypeReference typeReference)
        {
            if (typeReference is ICustomTypeReference customTypeReference)
            {
                return NamedItemUtilities.GetDisplayQualifiedPath(customTypeReference.QualifiedPath, ".");
            }

            // The list case recurses on the content type, so a list whose content type prints as
            // System.Int32 becomes "List<Int32>".
            if (typeReference.IsList)
                return "List<" + GetTypeName(typeReference.GetEnumerableContentType()) + ">";

            // Replace removes every "System." occurrence, including inside generic arguments, so
            // "System.Collections.Generic.Dictionary`2[System.String,System.Int32]" becomes
            // "Collections.Generic.Dictionary`2[String,Int32]".
            if (typeReference.IsCompiled)
                return typeReference.GetUnderlyingType().ToString().Replace("System.", "");

            // INameUtility is looked up from the resolver each time this fallback is reached.
            return Beltaro.AssemblyResolution.Resolver.Get<INameUtility>().GetValidName(typeReference.Id);
        }

        private static FolderDescriptor[] CreateFolderDescriptors(IEnumerable<Folder> folders)
        {
            // Items at the root, or under a parent that is not a Folder, get an empty FolderId
            // rather than null.
            return folders.Select(f => new FolderDescriptor { Id = f.Id, Name = f.Name,
                FolderId = f.Parent is Folder parentFolder ? parentFolder.Id : string.Empty })
                .ToArray();
        }

        private static TestProjectDescriptor CreateTestProjectDescriptor(TestProject testProject)
        {
            // Callers must handle a null TestProject, because no empty descriptor is made in its
            // place.
            if (testProject is null)
            {
                return null;
            }

            // FolderId is always empty here, wherever the test project sits.
            return new TestProjectDescriptor
            {
                Id = testProject.Id,
                Name = testProject.Name,
                FolderId = string.Empty
            };
        }

        private static CustomTypeDescriptor[] CreateCustomTypeDescriptors(IEnumerable<CustomType> types)
        {
            return types.Select(customType => new CustomTypeDescriptor { Id = customType.Id, Name = customType.Name,
                FolderId = customType.Parent is Folder parentFolder ? parentFolder.Id : string.Empty })
                .ToArray();
        }

        private static ProcessDescriptor[] CreateProcessDescriptors(IEnumerable<Process> processes)
        {
            // ProcessType is copied only for processes; event descriptors built below leave it at
            // its default.
            return processes.Select(process => new ProcessDescriptor { Id = process.Id, Name = process.Name,
                FolderId = process.Parent is Folder parentFolder ? parentFolder.Id : string.Empty,
                WebQualifiedPath = NamedItemUtilities.GetWebQualifiedPath(process),
                InputParameters = CreateParameterDescriptor(process.Parameters),
                OutputParameters = CreateParameterDescriptor(process.Result),
                ProcessType = process.ProcessType })
                .ToArray();
        }

        /// <summary>
        /// A type with properties yields one descriptor per property. A type with none yields a
        /// single descriptor named after its Id that describes the type itself. A null reference
        /// yields an empty array. The fallback argument is built on every call, before the
        /// properties are enumerated.
        /// </summary>
        private static ParameterDescriptor[] CreateParameterDescriptor(ITypeReference typeReference)
        {
            if (typeReference != null)
                return typeReference.GetProperties()
                    .Select(p => NewMethod(p.Name, p.TypeReference))
                    .DefaultIfEmpty(NewMethod(typeReference.Id, typeReference))
                    .ToArray();
            return new ParameterDescriptor[0];
        }

        /// <summary>
        /// Used for both property entries and the whole-type fallback. IsComplex and IsCollection
        /// are worked out independently from the same type reference.
        /// </summary>
        internal static ParameterDescriptor NewMethod(string name, ITypeReference typeRef)
        {
            return new ParameterDescriptor
            {
                Name = name,
                TypeName = GetTypeName(typeRef),
                IsComplex = typeRef.IsEditableComplexType(),
                IsCollection = typeRef.IsEnumerable
            };
        }

        private static ServiceDescriptor[] CreateServiceDescriptors(IEnumerable<Service> services)
        {
            // ProviderName comes from GetComponentName, and each service's events are mapped next
            // to it.
            return services.Select(service => new ServiceDescriptor { Id = service.Id, Name = service.Name,
                    FolderId = service.Parent is Folder parentFolder ? parentFolder.Id : string.Empty,
                    WebQualifiedPath = NamedItemUtilities.GetWebQualifiedPath(service),
                    ProviderName = service.GetComponentName(), Events = CreateEventDescriptors(service) })
                .ToArray();
        }

        private static ProcessDescriptor[] CreateEventDescriptors(Service service)
        {
            // Events reuse ProcessDescriptor, so remote callers can read their parameters the same
            // way as for processes.
            return service.Events.Select(ev => new ProcessDescriptor {  Id = ev.Id, Name = ev.Name,
                    FolderId = ev.Parent is Folder parentFolder ? parentFolder.Id : string.Empty,
                    WebQualifiedPath = NamedItemUtilities.GetWebQualifiedPath(ev),
                    InputParameters = CreateParameterDescriptor(ev.Parameters),
                    OutputParameters = CreateParameterDescriptor(ev.Result) })
                .ToArray();
        }
    }
}
