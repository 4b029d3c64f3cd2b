namespace Lanmeno.Beltaro.Interfaces.Plugin.Contexts
{
    /// <summary>
    /// The designer context of a function.
    /// </summary>
    public interface IFunctionDesignerContext : IDesignerContext
    {
        IDesignTimeInteroperability DesignTimeInteroperability { get; }
    }
}
