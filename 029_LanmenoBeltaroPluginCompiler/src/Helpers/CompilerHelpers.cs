using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Emit;
using Microsoft.CodeAnalysis.Formatting;
using Microsoft.CodeAnalysis.Text;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Lanmeno.Beltaro.Plugin.Compiler.Helpers
{
    /// <summary>
    /// The set of static methods providing generic code compiler helper functions.
    /// </summary>
    public static class CompilerHelpers
    {
        /// <summary>
        /// One workspace is shared by all calls and created on first use; the lazy value is
        /// thread-safe, so concurrent first calls still build only one.
        /// </summary>
        private static readonly Lazy<AdhocWorkspace> adhocWorkspace = new Lazy<AdhocWorkspace>(() => new AdhocWorkspace(), true);

        /// <summary>
        /// Transform the specified C# source code into syntax tree.
        /// </summary>
        /// <param name="text">The C# source code to transform.</param>
        /// <param name="debugMode">When true, the resulting syntax tree represents a debug version of the code.</param>
        public static SyntaxTree CreateSyntaxTree(string text, bool debugMode)
        {
            // A null text parses as an empty compilation unit rather than failing.
            var originalTree = CSharpSyntaxTree.ParseText((text == null) ? string.Empty : text);

            if (!debugMode)
                return originalTree;

            if (!originalTree.TryGetRoot(out SyntaxNode root))
                throw new Exception("Cannot retrieve root from syntax tree.");

            // Debug trees are reformatted and reparsed so the embedded source matches what is
            // written to disk, and each gets a unique file path and UTF-8 encoding, which
            // GetEmbeddedTexts requires.
            var resultingTree = CSharpSyntaxTree.ParseText(
                                   Formatter.Format(root, adhocWorkspace.Value).ToFullString(),
                                   path: "generated_" + Guid.NewGuid().ToString("N") + ".cs",
                                   encoding: Encoding.UTF8);

            return resultingTree;
        }

        /// <summary>
        /// Write specified code syntax tree to disk.
        /// </summary>
        public static void WriteSyntaxTreeToDisk(SyntaxTree syntaxTree, string syntaxFilePath)
        {
            if (syntaxTree == null)
                throw new ArgumentNullException(nameof(syntaxTree));
            if (string.IsNullOrEmpty(syntaxFilePath))
                throw new ArgumentNullException(nameof(syntaxFilePath));

            // FileMode.Create truncates an existing file, so the written text fully replaces any
            // previous content.
            using (var file = File.Open(syntaxFilePath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
            {
                var data = Encoding.UTF8.GetBytes(syntaxTree.ToString());
                file.Write(data, 0, data.Length);
            }
        }

        /// <summary>
        /// Create a compilation instance that represents the whole compilation,
        /// and which can be used to emit an assembly.
        /// </summary>
        /// <param name="syntaxTrees">The set of source code syntax trees to analyse.</param>
        /// <param name="referenceAssemblyPaths">The set of file paths to assembly files that are referenced by the code.</param>
        /// <param name="debugMode">When true, the resulting compilation represents an assembly that can be debugged.</param>
        public static CSharpCompilation CreateCompilation(IEnumerable<SyntaxTree> syntaxTrees, IEnumerable<string> referenceAssemblyPaths, bool debugMode)
        {
            // An empty sequence is rejected the same way as null, since a compilation with no
            // trees has nothing to emit.
            if (syntaxTrees == null || !syntaxTrees.Any())
                throw new ArgumentNullException(nameof(syntaxTrees));

            // Duplicate reference paths differing only in case collapse to one, so the same file
            // is not added twice.
            referenceAssemblyPaths = (referenceAssemblyPaths ?? Enumerable.Empty<string>()).Distinct(StringComparer.InvariantCultureIgnoreCase);

            // Every diagnostic at warning level 2 or below is promoted to an error, so such
            // warnings fail the emit.
            var compilationOptions = new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary)
                .WithOptimizationLevel(debugMode ? OptimizationLevel.Debug : OptimizationLevel.Release)
                .WithGeneralDiagnosticOption(ReportDiagnostic.Error)
                .WithWarningLevel(2);

            // The name is built from the current tick count, so two compilations created in the
            // same tick get the same assembly name.
            return CSharpCompilation
                .Create($"Assembly_{DateTime.Now.Ticks}")
                .AddSyntaxTrees(syntaxTrees)
                .AddReferences(referenceAssemblyPaths.Select(ra => MetadataReference.CreateFromFile(ra)))
                .WithOptions(compilationOptions);
        }

        /// <summary>
        /// Emit a compiled code compilation to disk. The output can be  an executable file (.exe),
        /// a dynamic-link library (.dll), or a Windows Runtime metadata file (.winmdobj). The output
        /// can also be a compiled code module (.netmodule).
        /// </summary>
        /// <param name="compilation">The code compilation to emit.</param>
        /// <param name="assemblyFilePath">The file path to emit the compilation to.</param>
        /// <param name="debugMode">When true, the compilation is emitted as a debug build.</param>
        /// <param name="manifestResources">The resources to embed in the compilation output.</param>
        public static void WriteAssemblyToDisk(CSharpCompilation compilation, string assemblyFilePath, bool debugMode, IEnumerable<ResourceDescription> manifestResources = null)
        {
            if (compilation == null)
                throw new ArgumentNullException(nameof(compilation));
            if (string.IsNullOrEmpty(assemblyFilePath))
                throw new ArgumentNullException(nameof(assemblyFilePath));

            // Write assembly to disk
            Stream assemblyFileStream = null;
            Stream pdbStream = null;
            // Both streams are disposed in the finally block even when emit fails or the pdb file
            // cannot be opened after the assembly file was created.
            try
            {
                assemblyFileStream = GetFileStream(assemblyFilePath);
                var pdbInfoMaybe = GetPdbInfo(assemblyFilePath, debugMode);
                pdbStream = pdbInfoMaybe.Item2;

                var emitResult = compilation
                    .Emit(
                        assemblyFileStream,
                        pdbStream: pdbStream,
                        win32Resources: null,
                        manifestResources: manifestResources,
                        options: GetEmitOptions(pdbInfoMaybe.Item1, debugMode),
                        metadataPEStream: null,
                        embeddedTexts: GetEmbeddedTexts(compilation, debugMode));

                // On failure the diagnostics are joined one per line into the exception message;
                // the generic message is used only when there are none.
                if (!emitResult.Success)
                {
                    var diagnostics = emitResult.Diagnostics;
                    if (diagnostics.Any())
                        throw new Exception(string.Join(Environment.NewLine, diagnostics.Select(d => d.ToString())));

                    throw new Exception("Cannot emit assembly.");
                }
            }
            finally
            {
                assemblyFileStream?.Dispose();
                pdbStream?.Dispose();
            }
        }

        #region - Emit Helpers -

        /// <summary>
        /// FileShare.None keeps other readers and writers out until the stream is disposed.
        /// </summary>
        private static Stream GetFileStream(string assemblyFilePath) =>
            File.Open(assemblyFilePath, FileMode.Create, FileAccess.Write, FileShare.None);

        /// <summary>
        /// Release builds return nulls for both path and stream, so emit writes no symbols file.
        /// </summary>
        private static (string, Stream) GetPdbInfo(string assemblyFilePath, bool debugMode)
        {
            if (!debugMode)
                return (null, null);

            // For "out/lib.dll" the symbols go to "out/lib.pdb", next to the assembly.
            var pdbFilePath = Path.ChangeExtension(assemblyFilePath, "pdb");
            var stream = GetFileStream(pdbFilePath);
            return (pdbFilePath, stream);
        }

        /// <summary>
        /// Null options tell emit to use its defaults in release builds.
        /// </summary>
        private static EmitOptions GetEmitOptions(string pdbFilePath, bool debugMode)
        {
            if (!debugMode)
                return null;

            return new EmitOptions(
                false,
                DebugInformationFormat.PortablePdb,
                pdbFilePath,
                null, 0, 0x00, false, default, null, false, true, default, null);
        }

        private static IEnumerable<EmbeddedText> GetEmbeddedTexts(CSharpCompilation compilation, bool debugMode)
        {
            // Returns null rather than an empty sequence when there is nothing to embed.
            if (!debugMode || !compilation.SyntaxTrees.Any())
                return null;

            // Embedded sources are keyed by file path and re-encoded with the tree's encoding, so
            // both must be present on every tree.
            if (compilation.SyntaxTrees.Any(syntaxTree => string.IsNullOrEmpty(syntaxTree.FilePath)))
                throw new Exception("Syntax tree must be associated with a file.");

            if (compilation.SyntaxTrees.Any(syntaxTree => syntaxTree.Encoding == null))
                throw new Exception("Syntax tree must have an encoding value specified.");

            return compilation
                .SyntaxTrees
                .Select(syntaxTree =>
                {
                    var syntaxTreeData = syntaxTree.Encoding.GetBytes(syntaxTree.ToString());
                    // The text is marked embeddable with a SHA-1 checksum so debuggers can match
                    // it against the symbols file.
                    var sourceText = SourceText.From(syntaxTreeData, syntaxTreeData.Length, null, SourceHashAlgorithm.Sha1, false, true);
                    return EmbeddedText.FromSource(syntaxTree.FilePath, sourceText);
                });
        }

        #endregion
    }
}
