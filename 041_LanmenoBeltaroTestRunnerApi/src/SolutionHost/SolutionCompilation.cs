/*
 * Compiles a solution into a binaries directory. The solution is either passed in directly or
 * loaded from a SolutionReader, and loading fails if any data errors are reported. The directory
 * is created or cleared of dlls first. The compiler then gets a "solution descriptor" entry, which
 * CompiledSolution.Create later reads back from the built assembly.
 */
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Interfaces.Compilation.Compiler;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using Lanmeno.Beltaro.Persistence;
using Lanmeno.Beltaro.Runtime.Api;
using Lanmeno.Beltaro.AssemblyResolution;
using Lanmeno.Beltaro.Runtime.Api.SolutionMetadata;
using Solution = Lanmeno.Beltaro.Domain.Solution;

namespace Lanmeno.Beltaro.TestRunner.Api.SolutionHost;

internal static class SolutionCompilation
{
  public static void Compile(SolutionReader solutionReader, string binariesDirectory) => Compile(LoadSolution(solutionReader), binariesDirectory);

  public static void Compile(Solution solution, string binariesDirectory)
  {
    ConfigureBuildDirectory(binariesDirectory);

    var compiler = Resolver.Get<ICompiler>();
    var compilerClient = new CompilerClient(solution);
    var solutionDescriptor = SolutionDescriptor.Create(solution);
    // CompiledSolution.Create reads this descriptor back under the same key.
    var additionalData = new Dictionary<string, object> { { "solution descriptor", solutionDescriptor } };
    var typeReferenceFactory = Resolver.Get<ITypeReferenceFactory>();
    var compilerParams = new CompilerParams(compilerClient, binariesDirectory, additionalData, typeReferenceFactory, false);

    compiler.CompileSolution(compilerParams);
  }

  private static Solution LoadSolution(SolutionReader solutionReader)
  {
    // Blocks on the async load with no progress reporter and no cancellation.
    var (solution, dataErrors) = solutionReader.LoadAsync(null, CancellationToken.None).GetAwaiter().GetResult();
    // Each error becomes "component path: message", and they are joined one per line in the
    // exception text.
    var errorItems = dataErrors.Select(errorItem => errorItem.ComponentQualifiedPath + ": " + errorItem.Exception.Message);
    if (errorItems.Any())
    {
      var errorItemsText = string.Join(Environment.NewLine, errorItems);
      throw new Exception("Solution contains data errors:" + Environment.NewLine + errorItemsText);
    }
    return solution;
  }

  /// <summary>
  /// An existing directory keeps its other files; only top-level dlls are removed.
  /// </summary>
  private static void ConfigureBuildDirectory(string binariesDirectory)
  {
    if (!Directory.Exists(binariesDirectory))
      Directory.CreateDirectory(binariesDirectory);
    else
      DeleteDllFiles(binariesDirectory);
  }

  private static void DeleteDllFiles(string binariesDirectory)
  {
    foreach (var assemblyFile in Directory.GetFiles(binariesDirectory, "*.dll", SearchOption.TopDirectoryOnly))
      File.Delete(assemblyFile);
  }
}
