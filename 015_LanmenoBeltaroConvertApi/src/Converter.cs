/*
 * Converts a Beltaro 5 solution by loading it and then saving it as Beltaro 6 into the given
 * directory, and returns 0 on success.
 */
using Lanmeno.Beltaro.Convert.Api;
using Lanmeno.Beltaro.Convert.Api.Logging;

namespace Lanmeno.Beltaro.Convert.Api
{
    public static class Converter
    {
        public static async Task<int> RunAsync(
            string beltaro5SolutionFilePath, string beltaro6SolutionDirectory, Lanmeno.Beltaro.Convert.Api.Logging.ILogger logger)
        {
            try
            {
                var beltaro5Solution = await Beltaro5Manager.LoadSolutionAsync(beltaro5SolutionFilePath, logger);
                await Beltaro6Manager.SaveSolutionAsync(beltaro5Solution, beltaro6SolutionDirectory, logger);
                return 0;
            }
            catch (Exception ex)
            {
                // Any exception from either step is logged here and turned into the return value 1
                // rather than being rethrown.
                logger.LogError(ex);
                return 1;
            }
        }
    }
}
