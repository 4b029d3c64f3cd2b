using System;
using Lanmeno.Beltaro.Persistence.ServerSupport;

namespace Lanmeno.Beltaro.TestRunner.Api.SolutionHost.Model
{
    /// <summary>
    /// Defines a setting within the solution
    /// </summary>
    public class Setting
    {
        /// <summary>
        /// Name of the setting
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// BeltaroType of the setting
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Value of the setting
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Setting is secret.
        /// </summary>
        public bool Secret { get; set; }

        /// <summary>
        /// Solution value of the setting
        /// </summary>
        public string SolutionValue { get; set; }

        /// <summary>
        /// Setting is overriden
        /// </summary>
        public bool Overridden { get; set; }
    }
}
