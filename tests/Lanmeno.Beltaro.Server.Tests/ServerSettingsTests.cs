using Lanmeno.Beltaro.Server.Security;
using Xunit;

namespace Lanmeno.Beltaro.Server.Tests;

/// <summary>
/// The server's users and settings store, written to and read back from a temporary folder.
/// </summary>
public class ServerSettingsTests : IDisposable
{
    private readonly string settingsPath = Directory.CreateTempSubdirectory("beltaro-server-").FullName;

    public void Dispose() => Directory.Delete(settingsPath, true);

    private Settings CreateWithWebUser()
    {
        // This creates a new file whose one user, "boss", is the administrator.
        Settings.CreateSettingsFile(settingsPath, false, "boss", "secret");
        var settings = Settings.Load(settingsPath);
        settings.Users.Add("web", "webpass").Role = UserRole.WebUser;
        // Saving and then loading again means the assertions check what was persisted, not objects
        // still held in memory.
        settings.Save(settingsPath);
        return Settings.Load(settingsPath);
    }

    [Fact]
    public void AddedUsersArePersistedAndReadBack()
    {
        var settings = CreateWithWebUser();

        Assert.Equal(new[] { "boss", "web" }, settings.Users.Cast<User>().Select(u => u.UserName));
        Assert.True(settings.Users["boss"].Administrator);
        // Lookup by user name ignores case: "WEB" finds "web".
        Assert.Equal(UserRole.WebUser, settings.Users["WEB"].Role);
    }

    [Fact]
    public void LoginMatchesTheStoredPassword()
    {
        var settings = CreateWithWebUser();

        // The two-argument indexer is the login. The name ignores case, so "Web" still finds the
        // user.
        Assert.Same(settings.Users["web"], settings.Users["Web", "webpass"]);
    }

    [Fact]
    public void WrongPasswordIsRefused()
    {
        var settings = CreateWithWebUser();

        Assert.Null(settings.Users["web", "secret"]);
        // Passwords are compared with case, so "Secret" does not match "secret".
        Assert.Null(settings.Users["boss", "Secret"]);
    }
}
