namespace Lanmeno.Beltaro.Domain.ReferenceFinding
{
    /// <summary>
    /// Defines a type that searches for reference usages.
    /// </summary>
    internal interface IFinder
    {
        /// <summary>
        /// Finds the references to the element being searched for.
        /// </summary>
        /// <returns>List of search results.</returns>
        List<ReferenceFindingResult> FindReferences();
    }
}
