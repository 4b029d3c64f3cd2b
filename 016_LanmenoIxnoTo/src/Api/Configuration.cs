/*
 * Resolves the package install folder once, on first read, to an absolute path and makes sure that
 * folder exists before any caller gets it.
 */
using System;
using System.IO;
using Lanmeno.Beltaro.Installation;
using Lanmeno.Beltaro.Installation.Helpers;

namespace Lanmeno.IxnoTo.Api;

public sealed class Configuration
{
    private readonly Lazy<string> packageInstallPath;

    public Configuration(IApplicationContext context)
    {
        ArgumentNullException.ThrowIfNull(context);

        // Passing true makes the Lazy thread-safe, so concurrent first reads run this factory once
        // and all get the same path.
        packageInstallPath = new(() =>
        {
            string path = Path.GetFullPath(ConfigurationHelpers.GetConfigValue<string>(
                Path.Combine(context.Data.UserDataPath, "Packages"),
                "PackageInstallPath"));
            // CreateDirectory does nothing if the folder already exists, so a first read never
            // fails just because the folder is there.
            Directory.CreateDirectory(path);
            return path;
        }, true);
    }

    public string PackageInstallPath => packageInstallPath.Value;
}
