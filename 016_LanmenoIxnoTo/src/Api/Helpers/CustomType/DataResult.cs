using Lanmeno.Beltaro.Domain.Helpers;

namespace Lanmeno.IxnoTo.Api.Helpers.CustomType
{
    /// <summary>
    /// Defines the result of determining whether an CustomType model can be generated from the data type.
    /// </summary>
    internal class DataResult
    {
        /// <summary>
        /// Determines whether a CustomType model can be generated from the data type.
        /// </summary>
        public bool CanCreate { get; set; }

        /// <summary>
        /// Gets or sets the type of the data.
        /// </summary>
        /// <value>
        /// The type of the data.
        /// </value>
        public Data DataType { get; set; }

        /// <summary>
        /// Error when the data type is unsupported.
        /// </summary>
        public string Error { get; set; } = string.Empty;
    }
}
