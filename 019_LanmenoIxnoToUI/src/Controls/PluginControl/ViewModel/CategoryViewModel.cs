using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.Common.Sdk.Manager;
using Lanmeno.IxnoTo.Api;

namespace Lanmeno.IxnoTo.UI.Controls.PluginControl.ViewModel
{
    /// <summary>
    /// View model representation of a plugin category (which can have sub-categories).
    /// </summary>
    public class CategoryViewModel : ComplexViewModel
    {
        public CategoryViewModel(string name, IEnumerable<ItemDescriptorInfo> descriptors, NodeViewModel parent, UIController uiController)
            : base(parent)
        {
            Text = name;
            // Populate creates CategoryViewModel instances for sub-categories, so the whole tree
            // is built depth-first from this constructor.
            Populate(descriptors, this, uiController, false);
        }

        /// <summary>
        /// Fills parent.Children. Standard plugins get a flat list grouped by kind. Otherwise the
        /// sorted sub-categories come first, followed by this level's visible items sorted by name.
        /// </summary>
        public static void Populate(IEnumerable<ItemDescriptorInfo> descriptors, ComplexViewModel parent, UIController uiController, bool isStandardPlugin = false)
        {
            // If these are standard plugin categories show in very particular order
            if (isStandardPlugin)
            {
                var types = descriptors.Select(x => x.Descriptor).OfType<TypeItemDescriptor>().OrderBy(x => x.Name);
                // Function descriptors that are also type descriptors are excluded so each appears
                // only once, in the types group.
                var methods = descriptors.Select(x => x.Descriptor).OfType<FunctionItemDescriptor>().Where(x => x is not TypeItemDescriptor).OrderBy(x => x.Name);
                var services = descriptors.Select(x => x.Descriptor).OfType<ServiceItemDescriptor>().OrderBy(x => x.Name);

                // Add all visible descriptors to the parent in the order types, methods, services
                foreach (var descriptor in types.Cast<ItemDescriptor>().Concat(methods).Concat(services).Where(x => x.IsVisible))
                    parent.Children.Add(new ComponentViewModel(descriptor, parent, uiController));
            }
            else
            {
                // Go through the subcategories
                foreach (var node in descriptors.GetUniqueNames().OrderBy(s => s))
                {
                    // Create a node for the category
                    var category = new CategoryViewModel(node, descriptors.GetByName(node), parent, uiController);

                    // If the category node has children, include it
                    if (category.Children.Any())
                        parent.Children.Add(category);
                }

                // Go through the items for this category
                foreach (var item in descriptors.GetEmpty().Where(i => i.Descriptor.IsVisible).OrderBy(i => i.Descriptor.Name))
                {
                    // Add the item
                    parent.Children.Add(new ComponentViewModel(item.Descriptor, parent, uiController));
                }
            }
        }

        /// <summary>
        /// Categories offer no Find References.
        /// </summary>
        protected override bool CanExecuteFindReferences()
        {
            return false;
        }
    }
}
