using Lanmeno.Beltaro.Persistence.ServerSupport;

namespace Lanmeno.Beltaro.TestRunner.Api.SolutionHost.Model
{
    /// <summary>
    /// Defines a custom type within the solution
    /// </summary>
    public class CustomType
    {
        /// <summary>
        /// Plain property bag, so every property may be null; nothing here checks or fills them.
        /// </summary>
        public string Id { get; set; }
        public string FolderId { get; set; }
        public string Name { get; set; }
    }
}
