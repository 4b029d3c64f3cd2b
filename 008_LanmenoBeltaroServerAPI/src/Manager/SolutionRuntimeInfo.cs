using System.IO;

namespace Lanmeno.Beltaro.Server.API.Manager
{
    /// <summary>
    /// A solution found in the server's Active solutions folder; its name is its folder's name.
    /// </summary>
    public class SolutionRuntimeInfo
    {
        public string SolutionName { get; private set; }

        public static SolutionRuntimeInfo Create(string solutionPath)
        {
            return new SolutionRuntimeInfo { SolutionName = Path.GetFileName(solutionPath) };
        }
    }
}
