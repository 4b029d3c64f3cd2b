/*
 * Builds a folder-style tree node for one function category whose children are the visible
 * functions in that category, sorted by name. The icon follows the expanded state: each time
 * IsExpanded is set, the override swaps the icon between the two templates loaded in the
 * constructor.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using Lanmeno.IxnoTo.Resources;

namespace Lanmeno.IxnoTo.Process.Controls.FunctionControl.ViewModel
{
    /// <summary>
    /// View model for category
    /// </summary>
    public class CategoryViewModel : NodeViewModel
    {
        ControlTemplate expandedIcon;
        ControlTemplate collapsedIcon;

        public CategoryViewModel(string category, MainViewController controller)
            : base(null)
        {
            expandedIcon = controller.GetImage(AppIcon.CloseFolder);
            collapsedIcon = controller.GetImage(AppIcon.OpenFolder);

            Text = category;
            // This icon is replaced straight away, because setting IsExpanded below runs the
            // override and switches to expandedIcon.
            Icon = collapsedIcon;
            Tag = category;
            IsExpanded = true;

            // Category matching uses exact, case-sensitive Equals, and hidden functions are left
            // out, so a category with no visible matches gets no children.
            foreach (var function in controller.UIController.ComponentManager.Functions.Where(function => function.Category.Equals(category) && function.IsVisible).OrderBy(function => function.Name))
            {
                FunctionViewModel functionViewModel = new FunctionViewModel(function, this);
                Children.Add(functionViewModel);
            }
        }

        /// <summary>
        /// Specifies whether the items are expanded or collapsed
        /// </summary>
        public override bool IsExpanded
        {
            get
            {
                return base.IsExpanded;
            }
            set
            {
                base.IsExpanded = value;
                // The icon is kept in step with every change to the expanded state.
                Icon = value ? expandedIcon : collapsedIcon;
            }
        }
    }
}
