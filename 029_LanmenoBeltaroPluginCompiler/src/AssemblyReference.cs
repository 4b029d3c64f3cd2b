namespace Lanmeno.Beltaro.Plugin.Compiler
{
    /// <summary>
    /// Represents an assembly reference
    /// </summary>
    public class AssemblyReference
    {
        /// <summary>
        /// Gets or sets the reference assembly
        /// </summary>
        public string Reference { get; set; }

        /// <summary>
        /// Gets or sets the reference location
        /// </summary>
        public string Location { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the refrence is in the global assembly cache
        /// </summary>
        public bool InGAC { get; set; }
    }
}
