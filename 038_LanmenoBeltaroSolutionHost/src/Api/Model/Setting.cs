using System;

namespace Lanmeno.Beltaro.SolutionHost.Api.Model
{
    /// <summary>
    /// Represents an environment setting.
    /// </summary>
    public class Setting
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this is secret.
        /// </summary>
        public bool Secret { get; set; }

        /// <summary>
        /// Gets or sets the value stored in the solution.
        /// </summary>
        public string SolutionValue { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the environment setting has been overridden.
        /// </summary>
        /// <value>
        ///   <c>true</c> if overridden; otherwise, <c>false</c>.
        /// </value>
        public bool Overridden { get; set; }
    }
}
