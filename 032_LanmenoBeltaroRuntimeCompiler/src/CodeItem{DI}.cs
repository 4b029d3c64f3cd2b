namespace Lanmeno.Beltaro.Runtime.Compiler
{
    using Lanmeno.Beltaro.Plugin.Compiler;

    /// <summary>
    /// Represents a code item in the compilation unit.
    /// </summary>
    /// <typeparam name="DI">The type of domain item represented.</typeparam>
    internal abstract class CodeItem<DI> : CodeItem where DI : Lanmeno.Beltaro.Domain.DomainItem
    {
        /// <summary>
        /// Constructs the code item.
        /// </summary>
        /// <param name="domainItem">The domain item.</param>
        public CodeItem(DI domainItem) : base(domainItem)
        {
        }
    }
}
