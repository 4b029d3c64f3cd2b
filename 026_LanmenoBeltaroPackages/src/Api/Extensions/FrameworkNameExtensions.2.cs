/*
 * Converts a System.Runtime.Versioning framework name into a NuGet framework by parsing its string
 * form with the default name provider.
 */
using NuGet.Frameworks;
using System.Runtime.Versioning;

namespace Lanmeno.Beltaro.Packages.API.Extensions
{
    internal static class FrameworkNameExtensions
    {
        public static NuGetFramework ToNuGetFramework(this FrameworkName frameworkName)
        {
            return NuGetFramework.ParseFrameworkName(frameworkName.ToString(), DefaultFrameworkNameProvider.Instance);
        }
    }
}
