/*
 * Public entry point that chooses a finder from the item's runtime type when constructed.
 * FindReferences delegates to that finder on each call.
 */
using System;
using System.Collections.Generic;

namespace Lanmeno.Beltaro.Domain.ReferenceFinding.Items
{
    public sealed class ItemReferenceFinder
    {
        private readonly IFinder finder;

        public ItemReferenceFinder(DomainItem item)
        {
            // The first matching arm wins. Item types not listed here throw NotSupportedException
            // at construction.
            finder = item switch
            {
                Process process => new ProcessReferenceFinder(process),
                CustomType customType => new CustomTypeReferenceFinder(customType),
                Function function => new FunctionOutputReferenceFinder(function),
                ServiceFunction serviceFunction => new ServiceFunctionReferenceFinder(serviceFunction),
                Setting setting => new SettingsReferenceFinder(setting),
                _ => throw new NotSupportedException($"FindReference not supported for {item.GetType()} type.")
            };
        }

        public List<ReferenceFindingResult> FindReferences()
        {
            return finder.FindReferences();
        }
    }
}
