using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Reflection;
using System.Text.Json;
using Lanmeno.Beltaro.Interfaces.Compilation.Compiler;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Emit;
using Process = Lanmeno.Beltaro.Interfaces.Compilation.Compiler.Process;

namespace Lanmeno.Beltaro.SolutionDependencies.Compilation
{
    /// <summary>
    /// Compiles a solution, as the compiler client describes it, into one assembly in the build
    /// folder and returns the assembly's path. The parameters' resources are embedded in the
    /// assembly as JSON, under their keys.
    /// </summary>
    public sealed class Compiler : ICompiler
    {
        // Reading an assembly's metadata is slow and every expression check needs the framework's,
        // so each file's is read once.
        private static readonly ConcurrentDictionary<string, MetadataReference> metadataReferences = new();

        public string CompileSolution(CompilerParams compilerParams)
        {
            var solution = compilerParams.CompilerClient.GetSolution();
            return Compile(solution, solution.Processes, solution.Services, compilerParams);
        }

        public string CompileProcess(string processId, CompilerParams compilerParams)
        {
            var solution = compilerParams.CompilerClient.GetSolution();
            return Compile(solution, solution.Processes.Where(p => p.Id == processId), [], compilerParams);
        }

        public string CompileService(string serviceId, CompilerParams compilerParams)
        {
            var solution = compilerParams.CompilerClient.GetSolution();
            return Compile(solution, [], solution.Services.Where(s => s.Id == serviceId), compilerParams);
        }

        /// <summary>
        /// The assembly file is named after the solution, which the hosts take the solution's name
        /// from; the assembly's own name is made unique, so that each build loads beside the others.
        /// </summary>
        private static string Compile(Solution solution, IEnumerable<Process> processes, IEnumerable<Service> services, CompilerParams compilerParams)
        {
            var codeWriter = new SolutionCodeWriter(compilerParams.CompilerClient);
            var code = codeWriter.Write(solution, processes, services);

            var assemblyName = $"{CodeNames.GetIdentifier(solution.Name).TrimStart('@')}_{Guid.NewGuid():N}";
            var compilation = CSharpCompilation.Create(
                assemblyName,
                [CSharpSyntaxTree.ParseText(code)],
                GetMetadataReferences(codeWriter.Assemblies),
                new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary,
                    optimizationLevel: compilerParams.DebugMode ? OptimizationLevel.Debug : OptimizationLevel.Release));

            var assemblyPath = Path.Combine(compilerParams.BuildDir, string.Concat(solution.Name.Split(Path.GetInvalidFileNameChars())) + ".dll");
            var resources = compilerParams.ResourcesToEmbed.Select(resource => new ResourceDescription(resource.Key,
                () => new MemoryStream(JsonSerializer.SerializeToUtf8Bytes(resource.Value, resource.Value.GetType())), true));
            EmitResult result;
            using (var assemblyStream = File.Create(assemblyPath))
            {
                result = compilation.Emit(assemblyStream, manifestResources: resources);
            }
            if (!result.Success)
            {
                File.Delete(assemblyPath);
                throw new Exception($"Solution [{solution.Name}] failed to compile:{Environment.NewLine}{string.Join(Environment.NewLine,
                    result.Diagnostics.Where(d => d.Severity == DiagnosticSeverity.Error))}");
            }
            return assemblyPath;
        }

        /// <summary>
        /// The framework's assemblies, those the generated code names and all that are loaded, so
        /// that plugin code can use what its plugin uses; one per assembly name. A loaded assembly
        /// whose file is gone (an earlier build of a solution, its folder cleared) is left out.
        /// </summary>
        internal static ImmutableArray<MetadataReference> GetMetadataReferences(IEnumerable<Assembly> assemblies) =>
            ((string)AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES")).Split(Path.PathSeparator)
                .Concat(assemblies.Concat(AppDomain.CurrentDomain.GetAssemblies())
                    .Append(typeof(Compiler).Assembly)
                    .Where(a => !a.IsDynamic && a.Location.Length > 0)
                    .Select(a => a.Location)
                    .Where(File.Exists))
                .GroupBy(Path.GetFileNameWithoutExtension)
                .Select(g => metadataReferences.GetOrAdd(g.First(), path => MetadataReference.CreateFromFile(path)))
                .ToImmutableArray();
    }
}
