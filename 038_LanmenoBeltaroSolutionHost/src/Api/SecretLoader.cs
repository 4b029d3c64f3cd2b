using System;
using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.Persistence;
using Lanmeno.Beltaro.Persistence.ServerSupport;

namespace Lanmeno.Beltaro.SolutionHost.Api
{
    /// <summary>
    /// Secret loader.
    /// </summary>
    internal sealed class SecretLoader : ISecretLoader
    {
        private readonly Lazy<IReadOnlyList<PersistenceSetting>> secretSettings;
    
        public SecretLoader(string settingsFilePath)
        {
            // Lazily load the settings to ensure the value is always up to date.
            this.secretSettings = new Lazy<IReadOnlyList<PersistenceSetting>>(() =>
                ServerSettingPersistence.Load(settingsFilePath));
        }
        
        /// <inheritdoc />
        public string Load(string name) => secretSettings.Value
            .Where(s => s.IsSecret)
            .Where(s => s.Id == name)
            .Select(s => s.Value)
            .FirstOrDefault();
    }
}
