namespace Lanmeno.Beltaro.Components.Standard.IfElseShared
{
    /// <summary>
    /// One named condition of the IfElse function; its name is also the name of its execution path.
    /// </summary>
    public class Condition
    {
        /// <summary>
        /// The name the condition had when it was loaded, used to find its execution path after a rename.
        /// </summary>
        public string OriginalName { get; set; }

        /// <summary>
        /// The name of the condition and of its execution path.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The boolean expression that is evaluated.
        /// </summary>
        public object Expression { get; set; }
    }
}
