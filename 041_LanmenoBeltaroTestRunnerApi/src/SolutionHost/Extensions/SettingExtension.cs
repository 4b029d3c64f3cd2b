/*
 * Builds the test runner's view of solution settings, taking each value from a same-named
 * alternate setting when one exists and loading secret values from secret persistence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.Persistence.ServerSupport;
using Lanmeno.Beltaro.TestRunner.Api.SolutionHost.Model;
using Lanmeno.Beltaro.TestRunner.Api.SolutionHost.Persistence;

namespace Lanmeno.Beltaro.TestRunner.Api.SolutionHost.Extensions
{
    internal static class SettingExtension
    {
        internal static Setting[] Create(IEnumerable<PersistenceSetting> solutionSettings, IEnumerable<PersistenceSetting> alternateSettings, SecretPersistence secretPersistence)
        {
            // Keyed by name, so duplicate alternate names make ToDictionary throw; alternates with
            // no matching solution setting are never used, and output follows solutionSettings
            // order.
            var alternateSettingsDictionary = alternateSettings.ToDictionary(setting => setting.Name);
            return solutionSettings.Select(solutionSetting => NewRemoteSetting(solutionSetting, alternateSettingsDictionary, secretPersistence)).ToArray();
        }

        private static Setting NewRemoteSetting(PersistenceSetting solutionSetting, Dictionary<string, PersistenceSetting> alternateSettingsDictionary, SecretPersistence secretPersistence)
        {
            bool alternateSettingAvailable = alternateSettingsDictionary.ContainsKey(solutionSetting.Name);
            // A secret is loaded by the Id of whichever setting supplied the value; e.g. solution
            // Url=a with alternate Url=b gives Value b, SolutionValue a, Overridden true.
            var settingForValue = alternateSettingAvailable ? alternateSettingsDictionary[solutionSetting.Name] : solutionSetting;
            string settingValue = settingForValue.IsSecret ? secretPersistence.Load(settingForValue.Id) : settingForValue.Value;
            // Name, Secret, Type and SolutionValue come from the solution setting even when an
            // alternate supplies the value.
            var remoteSetting = new Setting()
            {
                Value = settingValue,
                Name = solutionSetting.Name,
                Overridden = alternateSettingAvailable,
                Secret = solutionSetting.IsSecret,
                SolutionValue = solutionSetting.Value,
                Type = solutionSetting.BeltaroType
            };
            return remoteSetting;
        }
    }
}
