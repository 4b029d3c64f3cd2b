/*
 * Builds RemoteSetting entries from a solution's settings, pairing each solution default with a
 * server override when one exists. The solution settings come either from the caller or from the
 * solution file read by GetSolutionSettings.
 */
using System;
using System.Linq;
using Lanmeno.Beltaro.Common.SDK.Manager;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Persistence;
using Lanmeno.Beltaro.SolutionHost.Interfaces;

namespace Lanmeno.Beltaro.SolutionHost.API.Helpers
{
    public static class RemoteSettingHelper
    {
        private static readonly TypeManager typeManager;

        /// <summary>
        /// Runs once per process, so every call shares one loaded TypeManager.
        /// </summary>
        static RemoteSettingHelper()
        {
            typeManager = new TypeManager();
            typeManager.Load();
        }

        public static RemoteSetting[] CreateNew(Settings solutionSettings, Settings serverSettings)
        {
            // Type is the Name of the first compiled type whose underlying assembly-qualified name
            // equals the setting's, and First throws if none matches.
            return solutionSettings.Select(s => new RemoteSetting
            {
                Name = s.Name,
                Type = typeManager.Types.First(t => t.TypeReference.IsCompiled && t.TypeReference.GetUnderlyingType().AssemblyQualifiedName == s.TypeReference.GetUnderlyingType().AssemblyQualifiedName).Name,
                SolutionValue = s.DefaultValue,
                Value = ResolveSettingValue(s, serverSettings)
            }).ToArray();
        }

        public static RemoteSetting[] CreateFromExisting(string solutionFilePath, Settings serverSettings)
        {
            return CreateNew(GetSolutionSettings(solutionFilePath), serverSettings);
        }

        private static string ResolveSettingValue(Setting setting, Settings serverSettings)
        {
            // A null serverSettings, or no server setting with exactly the same name, falls back
            // to the solution default.
            var serverSetting = serverSettings?.FirstOrDefault(s => s.Name == setting.Name);
            if (serverSetting != null) return serverSetting.DefaultValue;
            return setting.DefaultValue;
        }

        public static Settings GetSolutionSettings(string solutionFilePath)
        {
            // The file is disposed when the block exits, after the settings have been loaded.
            using (var file = Factory.Open(solutionFilePath))
            {
                var store = new Store(file);
                return store.Load().Settings;
            }
        }
    }
}
