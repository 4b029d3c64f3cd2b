/*
 * Finds, within one process, every function data property whose value is an expression that
 * references the given id, and makes one result for each such property.
 */
namespace Lanmeno.Beltaro.Domain.ReferenceFinding.ParametersResults;

public class ParametersResultFinder : IFinder
{
    private readonly ProcessBase process;
    private readonly string referenceId;

    public ParametersResultFinder(ProcessBase process, string referenceId)
    {
        this.process = process;
        this.referenceId = referenceId;
    }

    public List<ReferenceFindingResult> FindReferences()
    {
        List<ReferenceFindingResult> references = [];
        IEnumerable<Function> functions = process.GetDescendantsOfType<Function>();
        foreach (Function function in functions)
        {
            foreach (ImmutablePropertyData dataProperty in function.Data.Properties)
            {
                if (dataProperty.Value is IExpression expression && expression.References.Any(r => r.Id == referenceId))
                {
                    // Passing false for fullPath builds the path from the function's name and the
                    // property id instead of its qualified path. A property with several
                    // references to the id still gives one result, because Any stops at the first
                    // match.
                    references.Add(new ReferenceFindingResult(function, dataProperty.Id, false));
                }
            }
        }
        return references;
    }
}
