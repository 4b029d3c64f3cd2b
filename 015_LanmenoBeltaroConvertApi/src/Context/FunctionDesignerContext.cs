using Lanmeno.Beltaro.Domain;

namespace Lanmeno.Beltaro.Convert.Api.Context
{
    /// <summary>
    /// The designer context of a function being converted, within the solution that holds it.
    /// </summary>
    public class FunctionDesignerContext : Domain.Contexts.FunctionDesignerContext
    {
        public FunctionDesignerContext(Function function)
            : base(function.GetSolution(), function)
        {
        }
    }
}
