namespace Lanmeno.Beltaro.Runtime.Api.SolutionMetadata
{
    /// <summary>
    /// Contains a subset of information about a test project for use when making remote calls.
    /// </summary>
    public class TestProjectDescriptor
    {
        /// <summary>
        /// Gets or sets the id of the test project.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the id of the folder containing the test project, if any.
        /// </summary>
        public string FolderId { get; set; }

        /// <summary>
        /// Gets or sets the name of the test project.
        /// </summary>
        public string Name { get; set; }
    }
}
