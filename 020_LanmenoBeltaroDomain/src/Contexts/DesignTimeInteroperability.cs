/*
 * Lets a function's designer reach other parts of the solution at design time. It resolves a C#
 * expression that holds a reference to the function the reference points at, then asks that
 * function's designer for typed data. It also looks up a service and one of its service functions
 * by ID and gets parameter initial values or attributes from the service's designer. Reference
 * lookups search only the nearest enclosing process of the function given at construction.
 */
using System.Collections.Immutable;
using IDesignerProperty = Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties.IDesignerProperty;
using IDesignTimeInteroperability = Lanmeno.Beltaro.Interfaces.Plugin.Contexts.IDesignTimeInteroperability;

namespace Lanmeno.Beltaro.Domain.Contexts
{
    internal sealed class DesignTimeInteroperability : IDesignTimeInteroperability
    {
        private readonly Solution solution;
        private readonly Function function;

        public DesignTimeInteroperability(Solution solution, Function function)
        {
            this.solution = solution;
            this.function = function;
        }

        public bool TryGetDataFromReferenceItem<T>(object value, out T data)
        {
            if (!(value is CSharpExpression expression)
                || !expression.IsSimpleExpression
                || !expression.HasReferences)
            {
                data = default;
                return false;
            }
            // Single throws if the expression holds more than one reference.
            var reference = expression.References.Single();
            var referenceItem = FindReferenceItem(reference.Id);
            if (referenceItem == null)
            {
                data = default;
                return false;
            }
            // The cast holds because DoesDomainItemMatchReferenceId only matches functions. A
            // match on an execution path ID yields the function that owns that path.
            return ((Function)referenceItem).CreateDesigner().TryGetDataForTypeReference(reference.Type, out data);
        }

        public IReadOnlyDictionary<string, object> GetServiceFunctionParameterInitialValues(string serviceId, string serviceFunctionId)
        {
            // First throws when no service, or no service function of that service, has the given
            // ID; the attributes method below does the same.
            var service = solution.AllServices.First(s => s.Id == serviceId);
            var serviceFunction = service.ServiceFunctions.First(f => f.Id == serviceFunctionId);
            return service.CreateDesigner().GetServiceFunctionParameterInitialValues(serviceFunction.PluginId);
        }

        public IReadOnlyDictionary<string, IDesignerProperty> GetServiceFunctionParameterAttributes(
            string serviceId, string serviceFunctionId, IReadOnlyDictionary<string, IDesignerProperty> properties)
        {
            var service = solution.AllServices.First(s => s.Id == serviceId);
            var serviceFunction = service.ServiceFunctions.First(f => f.Id == serviceFunctionId);
            // Results are keyed by each attribute's Id, and duplicate Ids make
            // ToImmutableDictionary throw.
            return service.CreateDesigner()
                .GetServiceFunctionParameterAttributes(serviceFunction.PluginId, properties)
                .ToImmutableDictionary(p => p.Id);
        }

        private DomainItem FindReferenceItem(string referenceId)
        {
            var process = GetProcess();
            // The process itself is checked before its descendants, so the first match in that
            // order wins.
            return Enumerable.Repeat(process, 1).Concat(process.GetDescendants())
                .FirstOrDefault(item => DoesDomainItemMatchReferenceId(item, referenceId));
        }

        private ProcessBase GetProcess()
        {
            var domainItem = function.Parent;
            // Walks up parents until it reaches a ProcessBase. If the chain ends without one, the
            // null Parent makes the next step throw.
            while (!(domainItem is ProcessBase))
            {
                domainItem = domainItem.Parent;
            }
            return (ProcessBase)domainItem;
        }

        private static bool DoesDomainItemMatchReferenceId(DomainItem item, string referenceId)
        {
            return item is Function func
                && (func.Id == referenceId || func.ExecutionPaths.Any(e => e.Id == referenceId));
        }
    }
}
