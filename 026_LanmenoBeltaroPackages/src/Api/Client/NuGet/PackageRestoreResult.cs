namespace Lanmeno.Beltaro.Packages.Api.Client.NuGet
{
    /// <summary>
    /// The outcome of a restore that succeeded. Warnings are only returned here when the caller
    /// allowed them; otherwise a restore with warnings fails like one with errors.
    /// </summary>
    /// <param name="Warnings">The warnings logged while restoring.</param>
    public sealed record PackageRestoreResult(IEnumerable<string> Warnings);
}
