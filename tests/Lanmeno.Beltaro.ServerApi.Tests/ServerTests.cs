/*
 * Tests the server object directly, with no web layer, in a new temporary folder for each test.
 * The constructor builds a Server over that folder and its "feed" subfolder, and Dispose releases
 * the server before deleting the folder. The tests cover login and adding users, and the licence
 * state when the folder holds no licence file.
 */
using Xunit;

// The Domain's id generator and the solution dependency resolver are process-wide, so the test
// classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lanmeno.Beltaro.ServerApi.Tests;

/// <summary>
/// The server's jobs without the web layer: its users and its licence.
/// </summary>
public class ServerTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets its own empty folder.
    /// </summary>
    private readonly string folder = Directory.CreateTempSubdirectory("serverapi").FullName;
    private readonly Server.Api.Server server;

    public ServerTests() => server = new Server.Api.Server(new ServerContext(folder, Path.Combine(folder, "feed")));

    public void Dispose()
    {
        server.Dispose();
        // The delete is recursive, so it also removes whatever the server wrote under the folder.
        Directory.Delete(folder, true);
    }

    [Fact]
    public void AUserAddedByTheAdministratorLogsInAndOnlyTheAdministratorAddsUsers()
    {
        var administrator = server.Login("admin", "changethis");

        server.AddUser("ann", "secret", administrator);

        var ann = server.Login("ann", "secret");
        Assert.Equal("ann", ann.UserName);
        Assert.Null(server.Login("ann", "wrong"));
        // A user who is not the administrator is refused with UnauthorizedAccessException.
        Assert.Throws<UnauthorizedAccessException>(() => server.AddUser("bob", "secret", ann));
        // The list holds exactly the built-in administrator and the added user, in this order.
        Assert.Equal(["admin", "ann"], server.Users.Select(user => user.UserName));
    }

    [Fact]
    public void WithoutALicenceFileNoLicenceIsInstalledAndTheLicenceServerRefuses()
    {
        var administrator = server.Login("admin", "changethis");

        Assert.Null(server.Context.LicenseManager.CurrentLicense);
        Assert.True(server.Context.LicenseManager.IsExpired(false));
        // Any exception type is accepted, and the next assertion shows that the failed update
        // installs nothing.
        Assert.ThrowsAny<Exception>(() => server.UpdateLicense("not a signed licence", administrator));
        Assert.Null(server.Context.LicenseManager.CurrentLicense);
        Assert.Throws<NotSupportedException>(() => server.GetRemoteLicenseManagementUrls());
    }
}
