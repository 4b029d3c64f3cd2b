using System;
using System.Collections.Generic;
using System.Linq;
using NuGet;

namespace Lanmeno.Beltaro.Server.API.Manager {
    /// <summary>
    /// Summary of information for all available plugins
    /// </summary>
    [Serializable]

    public class PluginUpdateSummary {

        /// <summary>
        /// Private, so instances are made only through the factory methods.
        /// </summary>
        private PluginUpdateSummary() {

        }

        /// <summary>
        /// Available plugins
        /// </summary>
        public List<PluginSummary> Plugins { get; private set; }

        /// <summary>
        /// The status of this update summary
        /// </summary>
        public UpdateSummaryStatus Status { get; private set; }

        /// <summary>
        /// The error message that occurred, if any
        /// </summary>
        public string Error { get; private set; }

        /// <summary>
        /// Needs a successful summary; Plugins is null for the not-initialized and error states.
        /// </summary>
        public void UpdateLocalPackages(IEnumerable<IPackage> localPackages) {
            Plugins.ForEach(pack => {
                pack.UpdateLocalPackageInformation(localPackages.FirstOrDefault(localPack => localPack.Id == pack.Id));
            });
        }

        /// <summary>
        /// Used when no server check has been attempted
        /// </summary>
        /// <returns>Not Initialized Plugin Update Summary</returns>
        internal static PluginUpdateSummary CreateNotInitialized() {
            return new PluginUpdateSummary {
                Plugins = null,
                Status = UpdateSummaryStatus.NotInitialized,
                Error = String.Empty
            };
        }

        /// <summary>
        /// Used when an error occurs while checking the server
        /// </summary>
        /// <returns>Error Plugin Update Summary</returns>
        internal static PluginUpdateSummary CreateError(string error) {
            return new PluginUpdateSummary {
                Plugins = null,
                Status = UpdateSummaryStatus.Error,
                Error = error
            };
        }

        /// <summary>
        /// Used when a server communication with the server was successful
        /// </summary>
        /// <returns>Success Plugin Update Summary</returns>
        internal static PluginUpdateSummary CreateSuccess(IEnumerable<IPackage> localPackages, IEnumerable<IPackage> serverPackages) {
            var plugins = new List<PluginSummary>();

            foreach (var availablePlugin in serverPackages.Select(pack => {
                   return new PluginSummary(
                        pack,
                        localPackages.SingleOrDefault(localPack => localPack.Id == pack.Id)
                       );
               })) {
                plugins.Add(availablePlugin);
            }

            return new PluginUpdateSummary {
                Plugins = plugins,
                Status = UpdateSummaryStatus.Success,
                Error = String.Empty
            };
        }
    }
}
