/*
 * Merges a solution's settings with settings defined for the current server to produce the API
 * Setting list.
 */
using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.Persistence.ServerSupport;
using Lanmeno.Beltaro.SolutionHost.Api.Model;

namespace Lanmeno.Beltaro.SolutionHost.Api.Helpers
{
    public static class SettingHelper
    {
        public static Setting[] Create(
            IEnumerable<PersistenceSetting> solutionSettings,
            IEnumerable<PersistenceSetting> currentServerSettings)
        {
            // Server settings are keyed by name, so two server settings with the same name make
            // ToDictionary throw.
            var serverSettings = currentServerSettings.ToDictionary(setting => setting.Name);
            return solutionSettings
                .Select(solutionSetting =>
                {
                    var overridden = serverSettings.ContainsKey(solutionSetting.Name);
                    // The server value wins when a server setting has the same name. For example,
                    // a solution value "10" with a server value "20" gives Value "20",
                    // SolutionValue "10" and Overridden true. Server settings whose names do not
                    // occur in the solution are ignored.
                    var value = overridden ? serverSettings[solutionSetting.Name].Value : solutionSetting.Value;
                    return new Setting
                    {
                        Value = value,
                        Name = solutionSetting.Name,
                        Overridden = overridden,
                        Secret = solutionSetting.IsSecret,
                        SolutionValue = solutionSetting.Value,
                        Type = solutionSetting.BeltaroType
                    };
                })
                .ToArray();
        }
    }
}
