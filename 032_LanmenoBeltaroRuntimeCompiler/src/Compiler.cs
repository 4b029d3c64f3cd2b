using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Lanmeno.Beltaro.Common.SDK;
using Lanmeno.Beltaro.Common.SDK.Interfaces.System.Functions;
using Lanmeno.Beltaro.Common.SDK.Logging;
using Lanmeno.Beltaro.Domain.Helpers;
using Lanmeno.Beltaro.Plugin.Compiler.Helpers;
using Lanmeno.Beltaro.Runtime.Compiler.Extensions;
using Lanmeno.Beltaro.Runtime.SDK;
using DomainFunction = Lanmeno.Beltaro.Domain.Function;
using DomainProcess = Lanmeno.Beltaro.Domain.ProcessBase;
using DomainService = Lanmeno.Beltaro.Domain.Service;
using DomainSolution = Lanmeno.Beltaro.Domain.Solution;

namespace Lanmeno.Beltaro.Runtime.Compiler
{
    /// <summary>Compiles domain items to .NET assemblies.</summary>
    public static class Compiler
    {
        /// <summary>
        /// Matches a generated call such as this.&lt;context&gt;.Log(ProcessLogType.&lt;kind&gt;,
        /// "&lt;id&gt;" and captures the quoted id lazily, so only the first argument is taken when
        /// a line holds more quoted strings.
        /// </summary>
        private const string logStatementRegexPatternFormat = @"this\.{0}\.Log\(Lanmeno\.Beltaro\.Runtime\.SDK\.ProcessLogType\.{1}, \""(?<functionId>.+?)\""";
        /// <summary>
        /// Matches a public or private method declaration whose name is followed directly by an
        /// opening parenthesis.
        /// </summary>
        private const string methodSignaturePatternFormat = @"(public|private) .+? {0}\(";

        /// <summary>
        /// The start and end log patterns must track the exact text the code generator writes; if
        /// that text changes, error messages lose their function names.
        /// </summary>
        private static readonly Regex functionStartLogRegex = new Regex(string.Format(logStatementRegexPatternFormat, Process.ContextName, ProcessLogType.FunctionStart), RegexOptions.Compiled);
        private static readonly Regex functionEndLogRegex = new Regex(string.Format(logStatementRegexPatternFormat, Process.ContextName, ProcessLogType.FunctionEnd), RegexOptions.Compiled);
        /// <summary>
        /// Reaching an Execute signature while scanning upward means the error line sits outside
        /// any function body.
        /// </summary>
        private static readonly Regex processMethodRegex = new Regex(string.Format(methodSignaturePatternFormat, "Execute"), RegexOptions.Compiled);

        private static readonly Logger logger = LogManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Compiles the specified Beltaro solution into a .NET assembly for execution.
        /// </summary>
        /// <param name="domainSolution">The Beltaro domain solution.</param>
        /// <param name="buildDir">The directory into which the .NET assembly and intermediate source code files will be written.</param>
        /// <returns>
        /// The full path of the .NET assembly.
        /// </returns>
        public static string Compile(DomainSolution domainSolution, string buildDir)
        {
            // Passing null for the required processes is how the whole solution is included, as
            // opposed to the process and service overloads, which pass a set.
            return Compile(Solution.Create(domainSolution, null), buildDir, ServiceCompileSettings.CreateForDeployedSolution());
        }

        /// <summary>
        /// Compiles the specified Beltaro process and its dependencies into a .NET assembly for execution.
        /// </summary>
        /// <param name="domainProcess">The Beltaro domain process (or external process).</param>
        /// <param name="buildDir">The directory into which the .NET assembly and intermediate source code files will be written.</param>
        /// <returns>
        /// The full path of the .NET assembly.
        /// </returns>
        public static string Compile(DomainProcess domainProcess, string buildDir)
        {
            // Holds process ids; it doubles as the visited set, so cycles between processes end
            // the recursion.
            var requiredProcesses = new HashSet<string>();
            ExtractRequiredProcesses(domainProcess, requiredProcesses);

            return Compile(Solution.Create(domainProcess.GetSolution(), requiredProcesses), buildDir, ServiceCompileSettings.CreateForDebuggingProcess());
        }

        /// <summary>
        /// Compiles the specified Beltaro service, its event handlers, and all processes in its parent solution into a .NET assembly for execution.
        /// </summary>
        /// <param name="service">The Beltaro service.</param>
        /// <param name="buildDir">The directory into which the .NET assembly and intermediate source code files will be written.</param>
        /// <returns>
        /// The full path of the .NET assembly.
        /// </returns>
        public static string Compile(DomainService service, string buildDir)
        {
            var requiredProcesses = new HashSet<string>();
            ExtractRequiredProcessesForServiceEvents(service, requiredProcesses);

            return Compile(Solution.Create(service.GetSolution(), requiredProcesses), buildDir, ServiceCompileSettings.CreateForDebuggingService());
        }
        
        /// <summary>
        /// Shared path for all overloads; every emitted tree goes into a single compilation, so one
        /// assembly holds the processes, settings, custom types and functions.
        /// </summary>
        private static string Compile(Solution solution, string buildDir, ServiceCompileSettings serviceCompileSettings)
        {
            ValidateBuildDir(buildDir);
            
            try
            {
                // Having a debugger attached decides whether source files are written, whether
                // debug compilation is used, and whether line numbers appear in error messages.
                var debugMode = Debugger.IsAttached;
                var syntaxTrees = new List<SyntaxTree>();

                // For each project (process or external process) in the solution, emit code for all of its functions (one class per function).
                foreach (var project in solution.Projects)
                    syntaxTrees.Add(EmitProject(project, serviceCompileSettings, buildDir, debugMode));

                // Emit code for the solution's settings
                syntaxTrees.Add(EmitSettings(solution.Settings, buildDir, debugMode));

                // Emit code for the solution's custom types
                syntaxTrees.Add(EmitCustomTypes(solution.CustomTypeDefinitions, buildDir, debugMode));

                // Emit code for the solution's functions
                syntaxTrees.Add(EmitFunctions(solution.FunctionResolver, buildDir, debugMode));

                // Always added, whatever the solution holds.
                syntaxTrees.Add(EmitFunctionTrackingProcessContext(buildDir, debugMode));
                var compilation = CreateCompilation(syntaxTrees, solution.ReferenceAssemblies, debugMode);

                // Check for compiler errors
                var errorDiagnostics = compilation.GetDiagnostics().Where(d => d.DefaultSeverity == DiagnosticSeverity.Error);
                // Filters on DefaultSeverity, so a diagnostic whose severity was raised or lowered
                // by options is judged by its default level.
                if (errorDiagnostics.Any())
                    throw new Exception(FormatCompilerErrorMessage(errorDiagnostics, solution));
                
                // Write the assembly to disk
                var assemblyFilePath = Path.Combine(buildDir, solution.AssemblyFileName);
                // Only reached when there are no errors, so a failed compile never writes an
                // assembly.
                WriteAssemblyToDisk(compilation, solution, assemblyFilePath, debugMode);

                return assemblyFilePath;
            }
            catch (Exception ex)
            {
                logger.Log(ex);
                // Keeps the original stack trace on the exception before it is rethrown.
                PreserveStackTrace(ex);
                throw;
            }
        }

        private static SyntaxTree EmitSettings(Settings settings, string buildDir, bool debugMode)
        {
            var syntaxTree = CodeGenerator.Emit(settings, debugMode);
            WriteSyntaxTreeToDisk(syntaxTree, Path.Combine(buildDir, settings.CodeFileName), debugMode);
            return syntaxTree;
        }

        private static SyntaxTree EmitCustomTypes(CustomTypeDefinitions customTypeDefinitions, string buildDir, bool debugMode)
        {
            var syntaxTree = CodeGenerator.Emit(customTypeDefinitions, debugMode);
            WriteSyntaxTreeToDisk(syntaxTree, Path.Combine(buildDir, customTypeDefinitions.CodeFileName), debugMode);
            return syntaxTree;
        }

        private static SyntaxTree EmitFunctions(FunctionResolver functionResolver, string buildDir, bool debugMode)
        {
            var syntaxTree = CodeGenerator.Emit(functionResolver, debugMode);
            WriteSyntaxTreeToDisk(syntaxTree, Path.Combine(buildDir, functionResolver.CodeFileName), debugMode);
            return syntaxTree;
        }

        private static SyntaxTree EmitProject(Project project, ServiceCompileSettings serviceCompileSettings, string buildDir, bool debugMode)
        {
            var syntaxTree = CodeGenerator.Emit(project, serviceCompileSettings, debugMode);
            WriteSyntaxTreeToDisk(syntaxTree, Path.Combine(buildDir, project.CodeFileName), debugMode);
            return syntaxTree;
        }
        
        private static SyntaxTree EmitFunctionTrackingProcessContext(string buildDir, bool debugMode)
        {
            var syntaxTree = CodeGenerator.EmitFunctionTrackingProcessContext(debugMode);
            WriteSyntaxTreeToDisk(syntaxTree, Path.Combine(buildDir, FunctionTrackingProcessContext.CodeFileName), debugMode);
            return syntaxTree;
        }
        
        private static void WriteSyntaxTreeToDisk(SyntaxTree syntaxTree, string syntaxFilePath, bool debugMode)
        {
            // Intermediate source is written only when a debugger is attached; otherwise the build
            // directory gets only the assembly.
            if (!debugMode)
                return;
            
            CompilerHelpers.WriteSyntaxTreeToDisk(syntaxTree, syntaxFilePath);
        }

        private static CSharpCompilation CreateCompilation(IEnumerable<SyntaxTree> syntaxTrees, IEnumerable<string> referenceAssemblies, bool debugMode)
        {
            var compilation = CompilerHelpers.CreateCompilation(syntaxTrees, referenceAssemblies, debugMode);

            // Suppress the assembly reference version unification warning
            var compilationOptions = compilation.Options;
            // This replaces any specific diagnostic options already set by the helper, leaving
            // CS1701 as the only entry.
            compilationOptions = compilationOptions.WithSpecificDiagnosticOptions(new[] { new KeyValuePair<string, ReportDiagnostic>("CS1701", ReportDiagnostic.Suppress) });
            
            return compilation.WithOptions(compilationOptions);
        }

        private static string WriteAssemblyInfoToDisk(AssemblyInfo assemblyInfo)
        {
            // The random name with an AssemblyInfo extension also becomes the embedded resource
            // name below.
            var assemblyInfoFilePath = Path.Combine(Path.GetTempPath(), Path.ChangeExtension(Path.GetRandomFileName(), "AssemblyInfo"));

            using (var assemblyInfoStream = File.Open(assemblyInfoFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                var assemblyInfoBytes = Encoding.UTF8.GetBytes(assemblyInfo.SerializeToJson());
                assemblyInfoStream.Write(assemblyInfoBytes, 0, assemblyInfoBytes.Length);
            }

            return assemblyInfoFilePath;
        }

        private static void WriteAssemblyToDisk(CSharpCompilation compilation, Solution solution, string assemblyFilePath, bool debugMode)
        {
            string assemblyInfoFilePath = null;
            try
            {
                assemblyInfoFilePath = WriteAssemblyInfoToDisk(solution.CreateAssemblyInfo());

                // The resource is opened lazily through the callback, so the temp file has to
                // exist until the assembly write finishes.
                var resourceDescriptions = new[] {
                    new ResourceDescription(Path.GetFileName(assemblyInfoFilePath), () => File.OpenRead(assemblyInfoFilePath), isPublic: true)
                };

                CompilerHelpers.WriteAssemblyToDisk(compilation, assemblyFilePath, debugMode, resourceDescriptions);
            }
            finally
            {
                // Cleanup failures are swallowed so that they cannot hide an exception from the
                // write itself.
                try
                {
                    if (File.Exists(assemblyInfoFilePath))
                    {
                        File.Delete(assemblyInfoFilePath);
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Walks run-process functions depth first and collects every process reachable from the
        /// given one; it throws on an invalid or unresolvable reference.
        /// </summary>
        private static void ExtractRequiredProcesses(DomainProcess process, HashSet<string> processesToInclude)
        {
            // Already visited: this stops recursion on cyclic or shared references.
            if (processesToInclude.Contains(process.Id))
                return;

            // Add process to list of child processes
            processesToInclude.Add(process.Id);

            // Find out which other processes are referenced from this process (i.e. run process functions)
            // and add recursively
            foreach (var function in process.AllFunctions.Where(f => typeof(IRunProcessFunction).IsAssignableFrom(f.GetComponentType())))
            {
                // A new component instance is created only to read the process reference from the
                // function data.
                var processRef = ((IRunProcessFunction)Activator.CreateInstance(function.GetComponentType())).GetProcessReference(function.GetFunctionData());
                if (!processRef.IsValid)
                    throw new Exception($"Reference to function \"{processRef.Name}\" is not valid.");

                // Process ids are stored as GUIDs without hyphens, so the reference id is
                // formatted with "N" to match.
                var fn = process.GetSolution().Projects.SelectMany(x => x.AllProcesses).FirstOrDefault(p => p.Id == processRef.Id.ToString("N"));
                if (fn == null)
                    throw new Exception($"Cannot find function \"{processRef.Name}\".");

                ExtractRequiredProcesses(fn, processesToInclude);
            }
        }

        private static void ExtractRequiredProcessesForServiceEvents(DomainService service, HashSet<string> processesToInclude)
        {
            // A service with no events yields an empty set, which Solution.Create receives instead
            // of null.
            foreach (var serviceEvent in service.Events)
            {
                // Recursively search the executed processes for references to other processes
                ExtractRequiredProcesses(serviceEvent, processesToInclude);
            }
        }

        private static void ValidateBuildDir(string buildDir)
        {
            // An empty string is rejected with ArgumentNullException, the same as null.
            if (string.IsNullOrEmpty(buildDir))
                throw new ArgumentNullException(nameof(buildDir));
            if (!Directory.Exists(buildDir))
                throw new DirectoryNotFoundException($"Directory [{buildDir}] does not exist.");
        }

        private static void PreserveStackTrace(Exception exception)
        {
            // Calls a non-public Exception method through reflection; if a runtime lacks that
            // method, GetMethod returns null and this throws.
            typeof(Exception).GetMethod("InternalPreserveStackTrace", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(exception, null);
        }

        private static string FormatCompilerErrorMessage(IEnumerable<Diagnostic> errorDiagnostics, Solution solution)
        {
            var sb = new StringBuilder();
            foreach (var diagnostic in errorDiagnostics)
            {
                // Roslyn lines are zero based; adding one gives the one-based number shown to
                // users and used as the Take count below.
                var errorLineNumber = diagnostic.Location.GetMappedLineSpan().Span.Start.Line + 1;
                var generatedCode = diagnostic.Location.SourceTree?.ToString().Split('\n') ?? new string[0];
                var functionName = GetFunctionNameForLine(errorLineNumber, generatedCode, solution);
                sb.AppendLine($"{(string.IsNullOrEmpty(functionName) ? "Error" : functionName)}{(Debugger.IsAttached ? $" (line {errorLineNumber})" : string.Empty)}: {diagnostic.GetMessage()}");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Scans upward from the error line; the nearest start log gives the function, while an end
        /// log or Execute signature found first means no function.
        /// </summary>
        private static string GetFunctionNameForLine(int errorLineNumber, IEnumerable<string> generatedCode, Solution solution)
        {
            string GetFunctionNameFromId(string functionId)
            {
                // SingleOrDefault throws when two functions share an id; if none matches, the raw
                // id is shown instead.
                var function = solution.Projects.SelectMany(p => p.Processes).SelectMany(p => p.DomainItem.AllFunctions).SingleOrDefault(s => s.Id == functionId);
                return function == null ? functionId : function.GetQualifiedPath().GetDisplayQualifiedPath(".");
            }

            // Take(errorLineNumber) includes the error line itself, so a start log on that same
            // line counts.
            foreach (var line in generatedCode.Take(errorLineNumber).Reverse())
            {
                // If we find a function end log statement or the start of the Execute method, there is no function name associated with the current line.
                if (functionEndLogRegex.IsMatch(line) || processMethodRegex.IsMatch(line))
                    return null;
                // If we find a function start log statement, we can get the name of the current function.
                else if (functionStartLogRegex.IsMatch(line))
                    return GetFunctionNameFromId(functionStartLogRegex.Match(line).Groups["functionId"].Value);
            }

            return null;
        }
    }
}
