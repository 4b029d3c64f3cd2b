namespace Lanmeno.Beltaro.Runtime.SDK
{
    using System;
    using System.Collections.Generic;

    // Represents the setting values of a service at runtime (after input arguments have been passed in).
    [Serializable]
    public class SettingValues
    {
        private IDictionary<string, object> values;

        public SettingValues(IDictionary<string, object> values = null)
        {
            // A null dictionary is replaced by an empty one, so lookups never meet a null map.
            this.values = values ?? new Dictionary<string, object>(0);
        }

        public bool ContainsSettingName(string settingName)
        {
            return values.ContainsKey(settingName);
        }

        // The indexed setting value.
        public object this[string settingName]
        {
            get { return values[settingName]; }
        }
    }
}
