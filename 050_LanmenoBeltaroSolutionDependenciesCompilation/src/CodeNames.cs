using System.Text.RegularExpressions;
using Lanmeno.Beltaro.Plugin.Common;
using Microsoft.CodeAnalysis.CSharp;

namespace Lanmeno.Beltaro.SolutionDependencies.Compilation
{
    /// <summary>
    /// The names that the generated code and the compiled solution both use, so the compiled
    /// solution can find a process class or a setting property again from its id or name.
    /// </summary>
    internal static class CodeNames
    {
        public const string Namespace = "BeltaroSolution";
        public const string SettingsClassName = "SolutionSettings";
        public const string ExecuteMethodName = "Execute";
        public const string ParameterInfoFieldName = "ParameterInfo";
        public const string ResultTypeFieldName = "ResultType";
        public const string FullNameFieldName = "FullName";
        public const string SettingValuesFieldName = "Values";
        public const string CreateParametersMethodName = "CreateParameters";
        public const string EventsFieldName = "Events";
        public const string GetParametersMethodName = "GetParameters";
        public const string CreateMethodName = "Create";

        /// <summary>
        /// Makes a C# identifier of a name or id: every character that can't stand in one becomes
        /// "_", a leading digit gets a "_" before it and a keyword is escaped with "@".
        /// </summary>
        public static string GetIdentifier(string name)
        {
            var identifier = Regex.Replace(name ?? string.Empty, @"\W", "_");
            if (identifier.Length == 0 || char.IsDigit(identifier[0]))
                identifier = "_" + identifier;
            return Escape(identifier);
        }

        /// <summary>
        /// Gets the name of the parameter that stands for a property in the code a service's
        /// plugin writes: the property's valid name, as the plugin compiler's harness names it.
        /// </summary>
        public static string GetPluginParameterName(string propertyId) => Escape(Names.GetValidName(propertyId));

        private static string Escape(string identifier) =>
            SyntaxFacts.GetKeywordKind(identifier) != SyntaxKind.None ? "@" + identifier : identifier;

        public static string GetProcessClassName(string processId) => "Process_" + GetIdentifier(processId);

        public static string GetProcessClassFullName(string processId) => Namespace + "." + GetProcessClassName(processId);

        public static string GetServiceClassName(string serviceId) => "Service_" + GetIdentifier(serviceId);

        public static string GetServiceClassFullName(string serviceId) => Namespace + "." + GetServiceClassName(serviceId);

        public static string GetSettingsClassFullName() => Namespace + "." + SettingsClassName;
    }
}
