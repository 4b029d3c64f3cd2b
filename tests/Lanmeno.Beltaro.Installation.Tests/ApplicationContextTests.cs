/*
 * Checks the application context on its first start, its installation id for each application
 * type, and its handling of license files it can't verify. Each test instance creates its own
 * temporary folder and a new application type name. It points HOME and XDG_CONFIG_HOME into that
 * folder, and Dispose deletes the machine data folder of that type as well as the temporary
 * folder. Environment variables are process-wide, so their values hold for everything the test
 * starts.
 */
using System.Diagnostics;
using System.Text;
using Lanmeno.Beltaro.Installation;
using Lanmeno.Beltaro.Installation.Data;
using Xunit;

namespace Lanmeno.Beltaro.Installation.Tests;

/// <summary>
/// Starts the application context as every program does, on data folders made for each test:
/// the user's folder under a temporary XDG_CONFIG_HOME, the machine's under a new application type.
/// </summary>
public class ApplicationContextTests : IDisposable
{
    private readonly string tempPath = Directory.CreateTempSubdirectory("beltaro-installation-").FullName;
    /// <summary>
    /// The 32 hex digits of the Guid make the type name unique, so the machine-wide data folder
    /// does not collide with other runs.
    /// </summary>
    private readonly string applicationType = "Test" + Guid.NewGuid().ToString("N");
    private readonly List<string> log = new();

    public ApplicationContextTests()
    {
        Environment.SetEnvironmentVariable("HOME", tempPath);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(tempPath, "config"));
    }

    public void Dispose()
    {
        Directory.Delete(new DataLocation(applicationType).ApplicationDataPath, true);
        Directory.Delete(tempPath, true);
    }

    /// <summary>
    /// Every log call is recorded as "level: message", which
    /// LicenseFileWithWrongSignatureReadsAsNoLicense searches.
    /// </summary>
    private ApplicationContext Start() => new(applicationType, (level, message) => log.Add($"{level}: {message}"));

    [Fact]
    public void StartsOnEmptyDataFolderAndCreatesFoldersAndSettings()
    {
        var context = Start();

        Assert.StartsWith(Path.Combine(tempPath, "config"), context.Data.UserDataPath);
        Assert.True(Directory.Exists(context.Data.UserDataPath));
        // The machine folder's path contains "Beltaro", then the application type, then 6.
        Assert.Contains($"Beltaro {applicationType} 6", context.Data.ApplicationDataPath);
        Assert.True(File.Exists(Path.Combine(context.Data.ApplicationDataPath, "Settings.json")));
        // Installation.data holds the installation id as plain text.
        Assert.Equal(context.Info.InstallationId, File.ReadAllText(Path.Combine(context.Data.ApplicationDataPath, "Installation.data")));
        Assert.True(context.Settings.SendAnalytics);
        Assert.Equal(context.Settings.DefaultBeltaroNuGetUri, context.Settings.BeltaroNuGetUri);
        Assert.Null(context.LicenseManager.CurrentLicense);
    }

    [Fact]
    public void ApplicationTypesOnOneMachineHaveTheirOwnInstallationIds()
    {
        // A null logger is accepted.
        var other = new ApplicationContext(applicationType + "Other", null);
        try
        {
            Assert.NotEqual(other.Info.InstallationId, Start().Info.InstallationId);
        }
        finally
        {
            // This second type's folder is not covered by Dispose, so it is removed here.
            Directory.Delete(other.Data.ApplicationDataPath, true);
        }
    }

    [Fact]
    public void LicenseFileWithWrongSignatureReadsAsNoLicense()
    {
        // A license in the format License reads, granting custom updates, with a signature of zeros.
        var json = "{\"Id\":\"L-1\",\"UserName\":\"User\",\"CompanyName\":\"Company\",\"Properties\":[{\"Name\":\"AllowCustomUpdates\",\"Value\":\"true\"}]}";
        // The file holds base64 JSON, then "$", then a base64 signature of 64 bytes.
        var tampered = Convert.ToBase64String(Encoding.UTF8.GetBytes(json)) + "$" + Convert.ToBase64String(new byte[64]);
        File.WriteAllText(Path.Combine(new DataLocation(applicationType).ApplicationDataPath, "Licenses.data"), tampered);

        var context = Start();

        Assert.Null(context.LicenseManager.CurrentLicense);
        Assert.True(context.LicenseManager.IsExpired(false));
        Assert.False(context.Settings.AllowCustomUpdates);
        // Without a valid license that grants custom updates, setting the feed throws
        // NotSupportedException.
        Assert.Throws<NotSupportedException>(() => context.Settings.BeltaroNuGetUri = "https://feed.example/index.json");
        Assert.Contains(log, line => line.StartsWith("Error:") && line.Contains("License is not valid."));
    }

    [Fact]
    public void UpdateLicenseRefusesUnsignedLicenseAndWritesNothing()
    {
        var context = Start();
        var unsigned = Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"Id\":\"L-2\"}"));

        // The value has no "$" and no signature part, and the call must throw before anything is
        // written.
        Assert.ThrowsAny<Exception>(() => context.LicenseManager.UpdateLicense(unsigned));
        Assert.False(File.Exists(Path.Combine(context.Data.ApplicationDataPath, "Licenses.data")));
        Assert.Null(context.LicenseManager.CurrentLicense);
    }
}
