using System;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using Lanmeno.Beltaro.Beltaro5.Data;
using Lanmeno.Beltaro.Convert.Api.Converters;

namespace Lanmeno.Beltaro.Beltaro5.Loader
{
    /// <summary>
    /// The loader program that the converter starts with the solution file, the packages folder and
    /// the file to write the loaded solution to. Progress goes to standard output; the result file
    /// holds the solution, or the error that stopped the load.
    /// </summary>
    internal static class Program
    {
        private static async Task<int> Main(string[] args)
        {
            LoadResult result;
            try
            {
                result = new LoadResult { Success = true, Solution = await Loader.LoadSolution(args[0], args[1]) };
            }
            catch (Exception ex)
            {
                result = new LoadResult { Success = false, Error = ex.Message };
            }

            var options = new JsonSerializerOptions();
            options.Converters.Add(new JsonPropertyDataValueConverter());
            await File.WriteAllTextAsync(args[2], JsonSerializer.Serialize(result, options));
            return result.Success ? 0 : 1;
        }
    }
}
