using System;
using System.ComponentModel;
using System.Linq;
using AvalonDock.Layout;
using Lanmeno.IxnoTo.Api.CustomTypes;
using Lanmeno.IxnoTo.Api.Model;
using Lanmeno.IxnoTo.UI.Controls.PropertyControl;

namespace Lanmeno.IxnoTo.UI
{
    /// <summary>
    /// The dockable container for the properties window.
    /// </summary>
    internal class PropertyControlDockContent : ADockableContent
    {
        /// <summary>
        /// Holds the same reference as the base mainViewController.
        /// </summary>
        private MainViewController controller;
        /// <summary>
        /// Set by Init. The CurrentObjectChanged handler writes to it, so Init must run before any
        /// selection change.
        /// </summary>
        private LayoutAnchorable anchor;
        private const string defaultTabName = "Properties";

        public override string ContentId => "PropertyControlDockContent";
        public PropertyControl PropertyControl { get; private set; }
        protected override Layout.DockingLayout.DockSide DefaultDockSide => Layout.DockingLayout.DockSide.Left;

        /// <summary>
        /// Initializes a new instance of the PropertyControlDockContent class.
        /// </summary>
        /// <param name="mainViewController">Reference to the main view controller.</param>
        public PropertyControlDockContent(MainViewController mainViewController) : base(mainViewController)
        {
            controller = mainViewController;
            PropertyControl = new PropertyControl(mainViewController);
            controller.UIController.CurrentObjectChanged += UIController_CurrentObjectChanged;
        }

        private void UIController_CurrentObjectChanged(UIItem currentObject)
        {
            if (currentObject != null)
            {
                // Selecting a run-process function gives "Properties (RunFunction)". Clearing the
                // selection gives "Properties".
                string title = $"{defaultTabName} ({GetTypeName(currentObject)})";
                anchor.Title = title;
                anchor.ToolTip = title;
            }
            else
            {
                anchor.Title = defaultTabName;
                anchor.ToolTip = defaultTabName;
            }
        }

        /// <summary>
        /// Initialise the anchor element.
        /// </summary>
        /// <param name="anchor">The anchor.</param>
        protected override void Init(ref LayoutAnchorable anchor)
        {
            this.anchor = anchor;
            anchor.Title = defaultTabName;
            anchor.Content = PropertyControl;
            anchor.CanHide = false;
            anchor.ToolTip = defaultTabName;
        }

        private static string GetTypeName(UIItem currentObject)
        {
            // The type names of functions and services are recorded on the object itself
            if (currentObject is Function)
            {
                var function = currentObject as Function;

                // Instanced custom types are grouped together - get the type name from the Value property
                Type componentType = function.ComponentType;
                // Custom types are named by the type of their value property, not by the function
                // type name.
                if (CustomTypeReflection.IsCustomType(componentType))
                {
                    return function.GetProperty(CustomTypeReflection.GetValuePropertyName(componentType)).TypeReference.Name;
                }

                // RunProcess type is displayed differently in the UI - so treat it as a special case (must be never be appended with "Function" even if the process name ends in it)
                else if (function.IsRunProcessFunction(out _))
                {
                    // Always the literal "RunFunction", whatever the process is called.
                    return "RunFunction";
                }

                // All other function types
                else
                {
                    return (currentObject as Function).FunctionTypeName;
                }
            }
            else if (currentObject is Service)
            {
                // Services carry their type name on the object.
                return (currentObject as Service).ServiceTypeName;
            }

            // All other types have a DisplayName attribute
            var attribute = currentObject.GetType().GetCustomAttributes(true).OfType<DisplayNameAttribute>().FirstOrDefault();
            // Attributes are looked up with inherit set to true, so a DisplayName declared on a
            // base class also applies.
            if (attribute != null)
            {
                return attribute.DisplayName;
            }

            // As a last resort, just return the non-qualified type name
            return currentObject.GetType().Name;
        }
    }
}
