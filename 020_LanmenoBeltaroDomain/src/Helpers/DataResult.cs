/*
 * Outcome of checking whether data can be converted, with its detected kind and error text.
 */
namespace Lanmeno.Beltaro.Domain.Helpers
{
    internal class DataResult
    {
        public bool CanCreate { get; set; }

        public Data DataType { get; set; }

        public string Error { get; set; } = string.Empty;
    }
}
