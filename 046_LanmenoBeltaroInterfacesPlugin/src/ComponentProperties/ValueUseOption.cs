namespace Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties
{
    /// <summary>
    /// How the value of a property can be given.
    /// </summary>
    public enum ValueUseOption
    {
        /// <summary>
        /// Only a static value; an expression cannot be assigned.
        /// </summary>
        Static,

        /// <summary>
        /// A static value or an expression that reads values at run time.
        /// </summary>
        Dynamic,

        /// <summary>
        /// A reference that the function writes its value to.
        /// </summary>
        ValueWriting
    }
}
