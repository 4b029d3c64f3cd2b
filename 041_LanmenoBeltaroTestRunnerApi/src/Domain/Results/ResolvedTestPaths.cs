/*
 * Carries the outcome of checking the user's test paths: the paths to run and the messages for the
 * paths that were rejected.
 */
namespace Lanmeno.Beltaro.TestRunner.Api.Domain.Results;

internal class ResolvedTestPaths
{
    internal ResolvedTestPaths()
    {
        // Null rather than empty means "no filter": TestList.RunTests runs every test for null but
        // runs nothing for an empty list.
        this.TestPaths = null;
        this.TestPathErrors = Array.Empty<string>();
    }

    internal ResolvedTestPaths(IEnumerable<string> testPaths, IEnumerable<string> testPathErrors)
    {
        this.TestPaths = testPaths;
        this.TestPathErrors = testPathErrors;
    }

    public IEnumerable<string> TestPaths { get; }

    public IEnumerable<string> TestPathErrors { get; }
}
