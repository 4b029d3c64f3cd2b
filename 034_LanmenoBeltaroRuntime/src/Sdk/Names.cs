namespace Lanmeno.Beltaro.Runtime.SDK
{
    /// <summary>
    /// Defines the names of resources and methods required by Flex at build time.
    /// </summary>
    public static class Names
    {
        /// <summary>
        /// The name of the embedded resource containing information about the Flex assembly. Note: this must be prefixed with the assembly name when loading the resource.
        /// </summary>
        public const string AssemblyInfoResourceName = "AssemblyInfo";

        /// <summary>
        /// The name of the method that the Flex compiler calls to execute the process.
        /// </summary>
        public const string ProcessExecuteMethodName = "Execute";

        /// <summary>
        /// The name of the static method that the Flex compiler calls to get an instance of the service.
        /// </summary>
        public const string ServiceGetMethodName = "GetService";

        /// <summary>
        /// The name of the method that the Beltaro Runtime calls to get a service context.
        /// </summary>
        public const string ServiceCreateContextMethodName = "CreateServiceContext";
    }
}
