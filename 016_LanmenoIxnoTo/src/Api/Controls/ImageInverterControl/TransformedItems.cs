/*
 * Cache of TransformedItem objects, looked up by each item's TemplateHashCode.
 */
using System.Collections.ObjectModel;

namespace Lanmeno.IxnoTo.Api.Controls.ImageInverterControl
{
    internal class TransformedItems : KeyedCollection<int, TransformedItem>
    {
        protected override int GetKeyForItem(TransformedItem item)
        {
            return item.TemplateHashCode;
        }
    }
}
