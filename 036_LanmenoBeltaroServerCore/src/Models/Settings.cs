/*
 * Holds a solution name and a list of settings; GetServerSettings keeps only the overridden ones
 * as a name-to-value map.
 */
using System.Collections.Generic;
using System.Linq;

namespace Lanmeno.Beltaro.Server.Core.Models
{
    public class Settings
    {
        public string SolutionName { get; set; }

        public List<Setting> ModifiedSettings { get; set; }

        public IDictionary<string, string> GetServerSettings()
        {
            // A Name repeated among the overridden settings makes ToDictionary throw.
            return this.ModifiedSettings.Where(s => s.Overridden).ToDictionary(s => s.Name, s => s.Value);
        }
    }

    public class Setting
    {
        public string Name { get; set; }

        public string Value { get; set; }

        public bool Overridden { get; set; }
    }
}
