using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using Microsoft.CSharp;
using Microsoft.CodeAnalysis;
using Lanmeno.Beltaro.Plugin.Compiler.Helpers;

namespace Lanmeno.Beltaro.Plugin.Compiler
{
    /// <summary>
    /// A class to perform code compilation
    /// </summary>
    public class Compiler
    {
        /// <summary>
        /// This namespace is added to the compile unit once and shared between compiling and
        /// producing the code text.
        /// </summary>
        private CodeNamespace codeNamespace;
        private CodeCompileUnit ccu;
        private CSharpCodeProvider codeProvider;
        private CompilerParameters compilerParameters;

        /// <summary>
        /// Initializes a new instance of the <see cref="Compiler"/> class
        /// </summary>
        /// <param name="codeNamespace">The CodeDOM namespace containing the code to compile</param>
        /// <param name="referencedAssemblies">Assemblies to reference during compilation</param>
        public Compiler(CodeNamespace codeNamespace, IEnumerable<AssemblyReference> referencedAssemblies)
        {
            this.codeNamespace = codeNamespace;
            // The compiler is pinned to v4.0 so the C# features the generated code may use are
            // available.
            this.codeProvider = new CSharpCodeProvider(new Dictionary<string, string> { { "CompilerVersion", "v4.0" } });
            // Both steps iterate the references, so the sequence given must be enumerable more
            // than once.
            CreateCodeCompileUnit(referencedAssemblies);
            CreateCompilerParameters(referencedAssemblies);
        }

        /// <summary>
        /// Compiles the code previously specified and returns the compiled assembly
        /// </summary>
        public Assembly Compile()
        {
            // CodeDOM cannot compile on .NET, so the code it generates is compiled with Roslyn,
            // against the runtime's own assemblies and the referenced ones.
            var code = GenerateCode();
            var runtimeDirectory = Path.GetDirectoryName(typeof(object).Assembly.Location);
            var references = Directory.GetFiles(runtimeDirectory, "*.dll").Concat(ccu.ReferencedAssemblies.Cast<string>());
            var compilation = CompilerHelpers.CreateCompilation(new[] { CompilerHelpers.CreateSyntaxTree(code, false) }, references, compilerParameters.IncludeDebugInformation);

            using (var stream = new MemoryStream())
            {
                var emitResult = compilation.Emit(stream);

                // Check for compilation errors
                if (!emitResult.Success)
                    throw new CompilerException(ToCompilerErrors(emitResult.Diagnostics), code);

                // Compiled in memory, so the assembly is loaded without being saved to disk.
                return Assembly.Load(stream.ToArray());
            }
        }

        private static CompilerErrorCollection ToCompilerErrors(IEnumerable<Diagnostic> diagnostics)
        {
            var errors = new CompilerErrorCollection();
            foreach (var diagnostic in diagnostics)
            {
                var line = diagnostic.Location.GetLineSpan().StartLinePosition;
                errors.Add(new CompilerError(string.Empty, line.Line + 1, line.Character + 1, diagnostic.Id, diagnostic.GetMessage())
                {
                    IsWarning = diagnostic.Severity != DiagnosticSeverity.Error
                });
            }
            return errors;
        }

        /// <summary>
        /// Generates a string containing the CodeDOM that will be provided to the compiler
        /// </summary>
        /// <returns>The CodeDOM</returns>
        /// <remarks>
        /// This is not used at run-time, unless a compilation failure occurs.
        /// It is very useful for debugging code generation issues, however.
        /// </remarks>
        public string GenerateCode()
        {
            // Code generation errors are turned into text because this runs while a compile error
            // is being reported, and throwing here would hide the CompilerException.
            try
            {
                using (var sw = new StringWriter())
                {
                    // Generation uses a provider with default options, which is a different one
                    // from the pinned provider used to compile.
                    var provider = new CSharpCodeProvider();
                    provider.GenerateCodeFromCompileUnit(ccu, sw, null);
                    return sw.ToString();
                }
            }
            catch (Exception ex)
            {
                return "Error generating code: " + ex.ToString();
            }
        }

        private void CreateCodeCompileUnit(IEnumerable<AssemblyReference> referencedAssemblies)
        {
            ccu = new CodeCompileUnit();
            // GAC assemblies are listed by file name and found through the /lib paths; the others
            // are listed by full path.
            ccu.ReferencedAssemblies.AddRange(referencedAssemblies.Select(x => x.Reference).ToArray());
            ccu.Namespaces.Add(codeNamespace);
        }

        private void CreateCompilerParameters(IEnumerable<AssemblyReference> referencedAssemblies)
        {
            // Warnings count as errors, which is why string fields are initialised in the helper
            // classes.
            compilerParameters = new CompilerParameters
            {
                TreatWarningsAsErrors = true,
                WarningLevel = 2,
                IncludeDebugInformation = false,
                GenerateInMemory = true
            };

            // Only references in the GAC are counted, so /lib is appended only when there is at
            // least one path to pass.
            if (referencedAssemblies.Count(x => x.InGAC) > 0)
                compilerParameters.CompilerOptions += string.Format("/lib:\"{0}\"", string.Join("\",\"", referencedAssemblies.Where(x => x.InGAC).Select(x => x.Location).ToArray()));

            // Only write the code to file system if the debugger is attached.
            compilerParameters.TempFiles.KeepFiles = false;
            // When a debugger is attached, the temporary source files and debug symbols are kept
            // so the generated code can be stepped through.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                compilerParameters.IncludeDebugInformation = true;
                compilerParameters.TempFiles.KeepFiles = true;
            }
        }
    }
}
