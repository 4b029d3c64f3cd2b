namespace Lanmeno.Beltaro.Runtime.Compiler {
    /// <summary>
    /// The information related to the compile code.
    /// </summary>
    public class CompilerResult {
        /// <summary>
        /// Name of the project.
        /// </summary>
        public string ProjectName {
            // Set only inside the compiler assembly, so consumers read results but never alter
            // them.
            get;
            internal set;
        }

        /// <summary>
        /// Full path to assembly.
        /// </summary>
        public string CompiledAssemblyPath {
            get;
            internal set;
        }
    }
}
