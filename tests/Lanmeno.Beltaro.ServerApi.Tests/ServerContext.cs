using Lanmeno.Beltaro.Installation;
using Lanmeno.Beltaro.Installation.Data;
using Lanmeno.Beltaro.Installation.Info;
using Lanmeno.Beltaro.Installation.Settings;
using Lanmeno.Licensing;

namespace Lanmeno.Beltaro.ServerApi.Tests;

/// <summary>
/// The server's application context with its data (and so its licence file, users and solutions)
/// in a temporary folder, and its packages from a local feed.
/// </summary>
internal sealed class ServerContext : IApplicationContext, IDataLocation, ISettings
{
    private readonly ApplicationContext installed = new("Server", null);

    public ServerContext(string folder, string packageFeed)
    {
        ApplicationDataPath = folder;
        BeltaroNuGetUri = packageFeed;
        LicenseManager = new LicenseManager("Beltaro", "Server", folder, null, false);
    }

    public IDataLocation Data => this;
    public IApplicationInfo Info => installed.Info;
    public ILicenseManager LicenseManager { get; }
    public ISettings Settings => this;

    public string UserDataPath => ApplicationDataPath;
    public string ApplicationDataPath { get; }
    public string SharedApplicationDataPath => installed.Data.SharedApplicationDataPath;

    // Packages come from a local folder feed, so no network is used.
    public bool AllowCustomUpdates => false;
    public bool AllowDisableAnalytics => false;
    public string DefaultBeltaroNuGetUri => BeltaroNuGetUri;
    public string PluginUpdateRepository => BeltaroNuGetUri;
    public bool AllowPrereleasePackages => false;
    public string BeltaroNuGetUri { get; set; }
    public bool IsOfflinePackageSource => true;
    public bool SendAnalytics { get; set; }
    public void Save() { }
}
