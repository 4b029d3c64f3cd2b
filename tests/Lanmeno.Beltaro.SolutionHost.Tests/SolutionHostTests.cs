/*
 * Tests steps of the solution host that need no compiled solution. These are the checksum-based
 * recompile decision, merging solution settings with a server settings file and reading secrets
 * from it, converting process parameters from text, and how a failed start leaves the host. Each
 * test instance gets its own temporary folder, deleted in Dispose, and shares one
 * ApplicationContext named "SolutionHost".
 */
using Lanmeno.Beltaro.Installation;
using Lanmeno.Beltaro.Packages.Api.Client;
using Lanmeno.Beltaro.Persistence.ServerSupport;
using Lanmeno.Beltaro.SolutionHost.Api;
using Lanmeno.Beltaro.SolutionHost.Api.Helpers;
using Lanmeno.Beltaro.SolutionHost.Api.Model;
using Xunit;
using LogLevel = Lanmeno.Beltaro.Common.Sdk.Logging.LogLevel;

namespace Lanmeno.Beltaro.SolutionHost.Tests
{
    /// <summary>
    /// The host's steps that run without the solution compiler: the recompile decision, the
    /// settings and secrets it reads, the conversion of process parameters, and a failed start.
    /// </summary>
    public class SolutionHostTests : IDisposable
    {
        private readonly string folder = Directory.CreateTempSubdirectory("solutionhost").FullName;
        private readonly ApplicationContext context = new("SolutionHost", null);

        public void Dispose() => Directory.Delete(folder, true);

        [Fact]
        public void ASolutionIsRecompiledOnlyWhenItsArchiveOrBinariesChange()
        {
            var archive = Path.Combine(folder, "Shop.lsoz");
            var bin = Directory.CreateDirectory(Path.Combine(folder, "bin")).FullName;
            // The file contents only need to differ between versions. Here "v1" is replaced by
            // "v2" later.
            File.WriteAllText(archive, "v1");
            File.WriteAllText(Path.Combine(bin, "Shop.dll"), "compiled");

            // No checksum file yet: the first start compiles.
            Assert.True(ChecksumHelper.ShouldRecompile(archive, bin, context));
            // Save records the current state of the archive and binaries. Right afterwards,
            // ShouldRecompile reports no change.
            ChecksumHelper.Save(archive, bin, context);
            Assert.False(ChecksumHelper.ShouldRecompile(archive, bin, context));

            // Changing only the archive's content is enough to require a new compile.
            File.WriteAllText(archive, "v2");
            Assert.True(ChecksumHelper.ShouldRecompile(archive, bin, context));
        }

        [Fact]
        public void ServerSettingsOverrideTheSolutionsAndSecretsAreReadBackFromTheServerFile()
        {
            var settingsFile = Path.Combine(folder, "Shop.settings.json");
            var solutionSettings = new[]
            {
                PersistenceSetting.Create("Compiled:String", "1", "Url", "http://test", false),
                PersistenceSetting.Create("Compiled:String", "2", "Password", "solution", true)
            };
            // The server file overrides only the Password setting (id "2"), with the value
            // "server". Url has no server entry.
            ServerSettingPersistence.Save(settingsFile, [solutionSettings[1].WithValue("server")]);

            // Merges the solution's settings with those loaded from the server file, in the
            // solution's order.
            var settings = SettingHelper.Create(solutionSettings, ServerSettingPersistence.Load(settingsFile));

            // With no server entry, Url keeps the solution's value and is not marked overridden.
            Assert.Equal(("Url", "http://test", false), (settings[0].Name, settings[0].Value, settings[0].Overridden));
            // An overridden setting keeps the solution's value next to the server's one and stays
            // marked secret.
            Assert.Equal(("server", "solution", true, true), (settings[1].Value, settings[1].SolutionValue, settings[1].Overridden, settings[1].Secret));
            // Secrets are looked up by setting id in the server file. Id "2" gives the server's
            // value.
            Assert.Equal("server", new SecretLoader(settingsFile).Load("2"));
            // Id "1" has no entry in the server file, so Load returns null.
            Assert.Null(new SecretLoader(settingsFile).Load("1"));
        }

        [Fact]
        public void ProcessParametersAreConvertedToTheTypesTheProcessDeclares()
        {
            var count = new Parameter { Name = "Count", TypeName = "Integer" };
            var order = new Parameter { Name = "Order", IsComplex = true };

            // A parameter of type name "Integer" turns the text "42" into the long 42.
            Assert.Equal(42L, count.ConvertToActualType("42", typeof(long)));
            // A complex parameter's JSON becomes a dictionary of names to values.
            var converted = Assert.IsAssignableFrom<IDictionary<string, object>>(order.ConvertToActualType("{\"Id\":7,\"Lines\":[\"a\"]}", typeof(object)));
            // The JSON number 7 comes back as a decimal, 7m, not as an int.
            Assert.Equal(7m, converted["Id"]);
            // A JSON array becomes a list of objects.
            Assert.Equal(new object[] { "a" }, (IList<object>)converted["Lines"]);
        }

        [Fact]
        public void AFailedStartLeavesTheHostUnloaded()
        {
            using var packageLoadContextProvider = new PackageLoadContextProvider();
            var host = new SolutionHost.Api.SolutionHost(context, packageLoadContextProvider);

            // None of the paths exist, so the start fails. The failure is wrapped in an Exception
            // with a fixed message.
            var error = Assert.Throws<Exception>(() => host.StartSolution(Path.Combine(folder, "Missing.lsoz"), Path.Combine(folder, "Missing.json"),
                Path.Combine(folder, "bin"), folder, folder, Path.Combine(folder, "packages"), LogLevel.Information, [], true, [], out _));

            Assert.Equal("StartSolution failed", error.Message);
            // The inner exception keeps the original cause, a missing file.
            Assert.IsType<FileNotFoundException>(error.InnerException);
            Assert.Null(host.GetSolution());
            // With no solution loaded, ExecuteProcess throws instead of running process "1".
            Assert.Equal("No solution is loaded.", Assert.Throws<Exception>(() => host.ExecuteProcess("1", new Dictionary<string, string>())).Message);
        }
    }
}
