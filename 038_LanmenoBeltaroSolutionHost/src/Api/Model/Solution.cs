using Lanmeno.Beltaro.Common.Sdk.Extensions;

namespace Lanmeno.Beltaro.SolutionHost.Api.Model
{
    /// <summary>
    /// Represents a runtime solution.
    /// </summary>
    public class Solution
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the file path.
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// Gets or sets the settings file path.
        /// </summary>
        public string SettingsFilePath { get; set; }

        /// <summary>
        /// Gets or sets the settings.
        /// </summary>
        public Setting[] Settings { get; set; }

        /// <summary>
        /// Gets or sets the folders.
        /// </summary>
        public Folder[] Folders { get; set; }

        /// <summary>
        /// Gets or sets the custom types.
        /// </summary>
        public CustomType[] CustomTypes { get; set; }

        /// <summary>
        /// Gets or sets the processes.
        /// </summary>
        public Process[] Processes { get; set; }

        /// <summary>
        /// Gets or sets the services.
        /// </summary>
        /// <value>
        /// The services.
        /// </value>
        public Service[] Services { get; set; }

        /// <summary>
        /// Gets or sets the IDs of the active services.
        /// </summary>
        public string[] ActiveServices { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this solution is active.
        /// </summary>
        public bool IsActive { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this solution is running.
        /// </summary>
        public bool IsRunning { get; set; }

        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        /// <value>
        /// The error message.
        /// </value>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Gets or sets the validation warnings.
        /// </summary>
        /// <value>
        /// The warnings.
        /// </value>
        public string[] Warnings { get; set; }
    }
}
