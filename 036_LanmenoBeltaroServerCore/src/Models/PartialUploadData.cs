/*
 * Carries a name-to-value settings map and a list of service strings.
 */
using System.Collections.Generic;

namespace Lanmeno.Beltaro.Server.Core.Models
{
    public class PartialUploadData
    {
        public IDictionary<string, string> Settings { get; set; }

        public IList<string> Services { get; set; }
    }
}
