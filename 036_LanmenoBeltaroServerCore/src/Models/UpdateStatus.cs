/*
 * Numbers the states of update checking and installing, from 0 for unknown to 6.
 */
namespace Lanmeno.Beltaro.Server.Core.Models
{
    public enum UpdateStatus
    {
        Unknown = 0,
        CheckingForUpdates = 1,
        UpToDate = 2,
        CouldNotContactUpdateServer = 3,
        UpdatesAvailable = 4,
        UpdatingApplication = 5,
        UpdatingPlugins = 6
    }
}
