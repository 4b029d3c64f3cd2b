/*
 * Three presets control how CodeGenerator emits a project: CompileServices decides whether service
 * code is generated, and DebuggingService is handed to the services template.
 */
namespace Lanmeno.Beltaro.Runtime.Compiler
{
    internal class ServiceCompileSettings
    {
        public static ServiceCompileSettings CreateForDeployedSolution()
        {
            return new ServiceCompileSettings(compileServices: true);
        }

        public static ServiceCompileSettings CreateForDebuggingProcess()
        {
            return new ServiceCompileSettings();
        }

        public static ServiceCompileSettings CreateForDebuggingService()
        {
            return new ServiceCompileSettings(compileServices: true, debuggingService: true);
        }

        /// <summary>
        /// Private with defaults, so only the presets exist and the process-debugging preset
        /// compiles no services.
        /// </summary>
        private ServiceCompileSettings(bool compileServices = false, bool debuggingService = false)
        {
            CompileServices = compileServices;
            DebuggingService = debuggingService;
        }

        public bool CompileServices { get; }

        public bool DebuggingService { get; }
    }
}
