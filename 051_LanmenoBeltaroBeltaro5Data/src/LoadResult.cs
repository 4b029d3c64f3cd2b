namespace Lanmeno.Beltaro.Beltaro5.Data
{
    /// <summary>
    /// What the Beltaro 5 loader writes to its result file: the loaded solution, or the error that
    /// stopped the load.
    /// </summary>
    public class LoadResult
    {
        public bool Success { get; set; }

        public string Error { get; set; }

        public Solution Solution { get; set; }
    }
}
