/*
 * Builds update notes from an update's component summary: empty when there are no incompatible
 * packages, generic plugin-update advice when there are, and that advice plus a sorted list of
 * plugins still missing updates when any exist.
 */
using Lanmeno.Beltaro.Common.SDK.Interfaces;
using System.Linq;

namespace Lanmeno.Beltaro.Common.SDK.Helpers
{
    /// <summary>
    /// Functions relating to <see cref="IApplicationUpdateInfo"/> objects.
    /// </summary>
    public static class UpdateNotesHelpers
    {
        /// <summary>
        /// Generates automatic update notes for an <see cref="IApplicationUpdateInfo"/> object.
        /// </summary>
        public static string GetApplicationUpdateNotes(IApplicationUpdateInfo updateInfo)
        {
            // A null update gives empty notes rather than an exception.
            if (updateInfo == null) return string.Empty;

            // Compare old and new plugin versions
            string autoUpdateNotes = string.Empty;
            if (updateInfo.ComponentSummary.IncompatiblePackages.Any())
            {
                if (updateInfo.ComponentSummary.MissingUpdates.Any())
                {
                    // Example: missing updates "B" and "A" produce "...new version: A, B. Do not
                    // install..." because OrderBy sorts the names first.
                    autoUpdateNotes = string.Format(
                        "Update plugins to compatible versions after the application update. The following plugins are not yet available for the new version: {0}. Do not install this version if you still use these plugins.",
                        string.Join(", ", updateInfo.ComponentSummary.MissingUpdates.OrderBy(s => s)));
                }
                else
                {
                    autoUpdateNotes = "Update plugins to compatible versions after the application update.";
                }
            }

            return autoUpdateNotes;
        }
    }
}
