/*
 * Designer context for a function. It adds a design-time interoperability object, built from the
 * given solution and that function, so the function's designer can reach other functions and
 * services.
 */
using IDesignTimeInteroperability = Lanmeno.Beltaro.Interfaces.Plugin.Contexts.IDesignTimeInteroperability;
using IFunctionDesignerContext = Lanmeno.Beltaro.Interfaces.Plugin.Contexts.IFunctionDesignerContext;

namespace Lanmeno.Beltaro.Domain.Contexts
{
    public class FunctionDesignerContext : DesignerContext, IFunctionDesignerContext
    {
        public FunctionDesignerContext(Solution solution, Function function)
            : base(function)
        {
            DesignTimeInteroperability = new DesignTimeInteroperability(solution, function);
        }

        public IDesignTimeInteroperability DesignTimeInteroperability { get; }
    }
}
