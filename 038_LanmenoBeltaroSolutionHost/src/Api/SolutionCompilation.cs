/*
 * Builds a solution into a bin folder in three steps that Compile runs in order. First it prepares
 * the folder, then it reads the solution through the reader, then it hands the solution to the
 * compiler with a "solution descriptor" resource. Clearing old dlls first leaves the single
 * assembly that CompiledSolution.Create later requires. Failures in loading or compiling are
 * rethrown wrapped in an exception named after the failing method.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Lanmeno.Beltaro.AssemblyResolution;
using Lanmeno.Beltaro.Interfaces.Compilation.Compiler;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using Lanmeno.Beltaro.Persistence;
using Lanmeno.Beltaro.Runtime.Api;

namespace Lanmeno.Beltaro.SolutionHost.Api
{
    /// <summary>
    /// Represents a compilation of a solution.
    /// </summary>
    internal sealed class SolutionCompilation
    {
        private readonly string binFolderPath;
        private readonly SolutionReader reader;

        public SolutionCompilation(SolutionReader reader, string binFolderPath)
        {
            this.reader = reader;
            this.binFolderPath = binFolderPath;
        }

        /// <summary>
        /// The folder must be ready before compiling, and a load failure throws before the compiler
        /// runs.
        /// </summary>
        public void Compile()
        {
            ConfigureBuildDirectory();
            var solution = LoadSolution();
            CompileSolution(solution);
        }
        
        private void CompileSolution(Domain.Solution solution)
        {
            var compiler = Resolver.Get<ICompiler>();
            try
            {
                // The descriptor goes in under "solution descriptor", the key
                // CompiledSolution.Create reads back; Debugger.IsAttached is passed through as the
                // last compiler argument.
                compiler.CompileSolution(new CompilerParams(new CompilerClient(solution), binFolderPath, 
                    new Dictionary<string, object>
                    {
                        { "solution descriptor", Runtime.Api.SolutionMetadata.SolutionDescriptor.Create(solution) }
                    },
                    Resolver.Get<ITypeReferenceFactory>(),
                    Debugger.IsAttached));
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
        }
        
        private Domain.Solution LoadSolution()
        {
            Domain.Solution solution = null;
            try
            {
                // The asynchronous load is waited on synchronously, with a null first argument and
                // no cancellation.
                var (loadedSolution, dataErrors) =
                    reader.LoadAsync(null, CancellationToken.None).GetAwaiter().GetResult();
                solution = loadedSolution;
            
                // Any data error fails the load; each is listed on its own line as the component
                // path and the exception message.
                if (dataErrors.Any())
                {
                    throw new Exception($"Solution contains data errors:{Environment.NewLine}{
                        string.Join(Environment.NewLine, dataErrors.Select(e => $"{e.ComponentQualifiedPath}: {e.Exception.Message}"))}");
                }
            }
            catch (Exception ex)
            {
                // HandleError always throws, so the return below is reached only after a load with
                // no data errors.
                HandleError(ex);
            }

            return solution;
        }
        
        private void ConfigureBuildDirectory()
        {
            if (!Directory.Exists(binFolderPath))
            {
                Directory.CreateDirectory(binFolderPath);
            }
            else
            {
                // Only dll files directly in the folder are deleted; other files and subfolders
                // stay.
                DeleteDllFiles();   
            }
        }
        
        private void DeleteDllFiles()
        {
            foreach(var file in Directory.GetFiles(binFolderPath, "*.dll", SearchOption.TopDirectoryOnly))
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// CallerMemberName makes the outer message read, for example, "LoadSolution failed". An
        /// inner message over 16,000 characters is replaced by a new exception holding its first
        /// 15,997 characters plus "...", exactly 16,000. A 20,000-character message therefore loses
        /// its tail along with the original exception's type and stack trace.
        /// </summary>
        private static void HandleError(Exception exception, [CallerMemberName] string methodName = null) =>
            throw new Exception($"{methodName} failed",
                exception.Message.Length <= 16_000 ? exception : new Exception($"{exception.Message[..15_997]}..."));
    }
}
