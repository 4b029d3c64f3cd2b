/*
 * Holds the solution's settings and where their generated class lives: a GUID-based namespace, the
 * class SettingValues and a file name built from the collection's hash code. Add checks every
 * default value before creating any Setting. One bad value therefore stops the whole batch, and
 * nothing is added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.Domain.Extensions;
using Lanmeno.Beltaro.Plugin.Compiler.Helpers;
using DomainSettings = Lanmeno.Beltaro.Domain.Settings;

namespace Lanmeno.Beltaro.Runtime.Compiler
{
    internal class Settings : CodeItemCollection<Setting>
    {
        public static readonly string InstanceName = SyntaxHelpers.CreateValidIdentifier("settingValues_");

        private readonly TypeResolver typeResolver;

        public string NamespaceName { get; } = SyntaxHelpers.CreateValidIdentifier($"Settings_{Guid.NewGuid():N}");

        public string ClassName { get; } = SyntaxHelpers.CreateValidIdentifier("SettingValues");

        public Settings(TypeResolver typeResolver)
        {
            this.typeResolver = typeResolver ?? throw new ArgumentNullException(nameof(typeResolver));
        }

        public string TypeName => $"{NamespaceName}.{ClassName}";

        public string CodeFileName => $"Settings_{GetHashCode()}.cs";

        public void Add(DomainSettings domainSettings)
        {
            if (domainSettings == null)
                throw new ArgumentNullException(nameof(domainSettings));

            ValidateSettingValues(domainSettings);

            foreach (var domainSetting in domainSettings)
                Add(new Setting(domainSetting, typeResolver));
        }

        /// <summary>
        /// Collects failures rather than stopping at the first, then throws one AggregateException
        /// whose message lists each failure on its own line. For example, two bad defaults give a
        /// two-line message.
        /// </summary>
        private static void ValidateSettingValues(DomainSettings domainSettings)
        {
            var exceptions = new List<Exception>();

            foreach (var domainSetting in domainSettings)
            {
                try
                {
                    // A setting with no type reference passes this check and is rejected later by
                    // the Setting constructor.
                    domainSetting.TypeReference?.ConvertValueToType(domainSetting.Name, domainSetting.GetResolvedDefaultValue(), true);
                }
                catch (Exception ex)
                {
                    exceptions.Add(ex);
                }
            }

            if (exceptions.Any())
                throw new AggregateException(string.Join(Environment.NewLine, exceptions.Select(ex => ex.Message)), exceptions);
        }
    }
}
