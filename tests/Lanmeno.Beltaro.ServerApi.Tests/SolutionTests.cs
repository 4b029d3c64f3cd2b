/*
 * Runs against the shared GreetingsServer fixture, whose server already holds the solution
 * "Greetings" with its process Greet. One test runs that process and reads the deployment history.
 * The other test deploys a second version through a temporary solution file and rolls it back.
 * Both tests change or read the same server, so they depend on its shared state.
 */
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Server.Api;
using Xunit;

namespace Lanmeno.Beltaro.ServerApi.Tests;

/// <summary>
/// Solutions deployed to the server, run by it, and rolled back.
/// </summary>
public class SolutionTests(GreetingsServer greetings) : IClassFixture<GreetingsServer>
{
    /// <summary>
    /// Both tests use the one server instance that the class fixture holds.
    /// </summary>
    private Server.Api.Server Server => greetings.Server;

    [Fact]
    public void ASolutionDeployedFromTheDesignerRunsItsProcess()
    {
        var deployed = Server.TryGetSolution("Greetings");

        Assert.Equal(greetings.Greet.Id, Assert.Single(deployed.Processes).Id);
        // An empty dictionary runs Greet with no start values.
        var outcome = Server.ExecuteProcess("Greetings", greetings.Greet.Id, new Dictionary<string, string>(), greetings.Administrator);
        // On failure, the process's error message becomes the assertion message.
        Assert.True(outcome.DidSucceed, outcome.FailureInfo?.ErrorMessage);
        Assert.Equal("first version", Assert.Single(Server.GetSolutionUpdateHistory("Greetings")).VersionComments.Comments);
    }

    [Fact]
    public void ASecondVersionDeployedFromTheServerIsRolledBackToTheFirst()
    {
        var farewell = new Process("Farewell");
        using (var upload = File.OpenRead(greetings.WriteArchive(greetings.Greet, farewell)))
        {
            // Create stores the upload under an identifier. Retrieve then looks the file up again
            // by that identifier, as a later request would. UploadFromServer deploys it, and
            // Delete removes the temporary file.
            var tempSolutionFile = TempSolutionFile.Create(Server, "second version", upload);
            tempSolutionFile = TempSolutionFile.Retrieve(Server, tempSolutionFile.UploadIdentifier);
            tempSolutionFile.UploadFromServer(greetings.Administrator, new Dictionary<string, string>(), []);
            tempSolutionFile.Delete();
        }
        Assert.Equal(2, Server.TryGetSolution("Greetings").Processes.Length);
        Assert.True(Server.CanRollbackSolution("Greetings", greetings.Administrator));

        Server.RollbackSolution("Greetings", "back", greetings.Administrator);

        Assert.Equal(greetings.Greet.Id, Assert.Single(Server.TryGetSolution("Greetings").Processes).Id);
        Assert.True(Server.ExecuteProcess("Greetings", greetings.Greet.Id, new Dictionary<string, string>(), greetings.Administrator).DidSucceed);
        // Rolling back to the first version leaves no earlier version, so a second rollback is
        // refused.
        Assert.False(Server.CanRollbackSolution("Greetings", greetings.Administrator));
    }
}
