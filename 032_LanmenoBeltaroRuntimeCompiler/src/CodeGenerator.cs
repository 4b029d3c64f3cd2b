using System;
using Microsoft.CodeAnalysis;
using Lanmeno.Beltaro.Plugin.Compiler.Helpers;
using TPT = Lanmeno.Beltaro.Runtime.Compiler.Templates;

namespace Lanmeno.Beltaro.Runtime.Compiler
{
    /// <summary>
    /// Generates source code.
    /// </summary>
    internal static class CodeGenerator
    {
        /// <summary>
        /// Generates source code for a project.
        /// </summary>
        /// <param name="project">The project for which to generate source code.</param>
        /// <param name="serviceCompileSettings">Whether child services should be compiled.</param>
        /// <param name="debugMode">Whether the code will be compiled for debug mode.</param>
        /// <returns>The source code.</returns>
        public static SyntaxTree Emit(Project project, ServiceCompileSettings serviceCompileSettings, bool debugMode)
        {
            // Only the project is checked here; the other overloads pass their argument straight
            // to the template.
            if (project == null)
                throw new ArgumentNullException(nameof(project));

            // Only leading and trailing newline characters are trimmed, so indentation and blank
            // lines inside the template output are preserved; the same trim is applied to every
            // template result below.
            var processes = new TPT.ProcessesTemplate { Processes = project.Processes }.TransformText()
                .Trim(Environment.NewLine.ToCharArray());

            // When services are not compiled this stays empty, so the combined template receives
            // an empty services section rather than null.
            var services = string.Empty;

            // Services are generated only for deployed solutions and service debugging; debugging
            // a single process compiles processes alone.
            if (serviceCompileSettings.CompileServices)
                services = new TPT.ServicesTemplate { Services = project.Services, DebuggingService = serviceCompileSettings.DebuggingService }.TransformText()
                    .Trim(Environment.NewLine.ToCharArray());

            // The processes and services fragments are embedded into one outer template, so the
            // whole project becomes a single syntax tree.
            return CompilerHelpers.CreateSyntaxTree(new TPT.CodeGeneratorTemplate { ProcessesCode = processes, ServicesCode = services }.TransformText()
                .Trim(Environment.NewLine.ToCharArray()), debugMode);
        }

        /// <summary>
        /// Generates source code for project settings.
        /// </summary>
        /// <param name="settings">The project settings.</param>
        /// <param name="debugMode">Whether the code will be compiled for debug mode.</param>
        /// <returns>The source code.</returns>
        public static SyntaxTree Emit(Settings settings, bool debugMode)
        {
            return CompilerHelpers.CreateSyntaxTree(new TPT.SettingsTemplate { Settings = settings }.TransformText()
                .Trim(Environment.NewLine.ToCharArray()), debugMode);
        }

        /// <summary>
        /// Generates source code for custom type definitions.
        /// </summary>
        /// <param name="customTypeDefinitions">The custom type definitions for which to generate source code.</param>
        /// <param name="debugMode">Whether the code will be compiled for debug mode.</param>
        /// <returns>The source code.</returns>
        public static SyntaxTree Emit(CustomTypeDefinitions customTypeDefinitions, bool debugMode)
        {
            return CompilerHelpers.CreateSyntaxTree(new TPT.CustomTypeDefinitionsTemplate { CustomTypeDefinitions = customTypeDefinitions }.TransformText()
                .Trim(Environment.NewLine.ToCharArray()), debugMode);
        }

        /// <summary>
        /// Generates function declarations.
        /// </summary>
        /// <param name="functionResolver">The function resolver containing the methods to generate.</param>
        /// <param name="debugMode">Whether the code will be compiled for debug mode.</param>
        /// <returns>The source code.</returns>
        public static SyntaxTree Emit(FunctionResolver functionResolver, bool debugMode)
        {
            // Functions share the processes namespace, so the processes code can reach them by the
            // resolver's class name.
            return CompilerHelpers.CreateSyntaxTree(new TPT.FunctionDeclarationsTemplate { NamespaceName = Processes.NamespaceName, FunctionResolver = functionResolver }
                .TransformText().Trim(Environment.NewLine.ToCharArray()), debugMode);
        }

        /// <summary>
        /// Generates the function tracking process context.
        /// </summary>
        /// <param name="debugMode">Whether the code will be compiled for debug mode.</param>
        /// <returns>The source code.</returns>
        public static SyntaxTree EmitFunctionTrackingProcessContext(bool debugMode)
        {
            // Names come from the shared constants so the generated class matches the names other
            // generated code refers to.
            return CompilerHelpers.CreateSyntaxTree(new TPT.FunctionTrackingProcessContextTemplate
            {
                NamespaceName = Processes.NamespaceName,
                ClassName = FunctionTrackingProcessContext.ClassName,
                ExecutingFunctionFullNameName = FunctionTrackingProcessContext.ExecutingFunctionFullNameName,
                WrapName = FunctionTrackingProcessContext.WrapName
            }.TransformText().Trim(Environment.NewLine.ToCharArray()), debugMode);
        }
    }
}
