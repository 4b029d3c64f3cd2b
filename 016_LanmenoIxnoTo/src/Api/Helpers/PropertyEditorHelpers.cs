/*
 * Opens a property editor against a fresh designer for a UI function or service, wiring designer
 * changes back into the domain item. Other UIItem kinds are ignored.
 */
using System.Threading.Tasks;
using Lanmeno.IxnoTo.Api.Model;
using Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties;
using Lanmeno.Beltaro.Interfaces.Plugin.ServiceProvider;

namespace Lanmeno.IxnoTo.Api.Helpers
{
    internal static class PropertyEditorHelpers
    {
        public static void EditValue(this IPropertyEditor editor, UIItem uiItem, string propertyId)
        {
            if (uiItem is Function function)
            {
                var functionDesigner = function.DomainItem.CreateDesigner(new UIFunctionDesignerContext(function));
                // Each DataChanged pushes the designer's full data back into the domain item,
                // marshalled to the UI thread and run through the item's controller.
                functionDesigner.DataChanged += (_, _) => 
                    UIHelpers.ExecuteOnUIThread(() => function.Controller.Do(() => function.DomainItem.SetData(functionDesigner.GetFunctionData())));
                EditProperty(editor, function, functionDesigner.Properties[propertyId], functionDesigner);
            }
            else if (uiItem is Service service)
            {
                var serviceDesigner = service.DomainItem.CreateDesigner(new UIServiceDesignerContext(service));
                serviceDesigner.DataChanged += (_, _) => 
                    UIHelpers.ExecuteOnUIThread(() => service.Controller.Do(() => service.DomainItem.SetData(serviceDesigner.GetServiceData())));
                EditProperty(editor, service, serviceDesigner.Properties[propertyId], serviceDesigner);
            }
        }

        private static void EditProperty(IPropertyEditor editor, UIItem component, IDesignerProperty editTarget, object designer)
        {
            // An editor that works asynchronously hands back a task, which is tracked under the
            // component's name. When the task is null, nothing is tracked.
            editor.EditValue(editTarget, designer, out Task editingTask);
            if (editingTask != null)
                component.Controller.LongRunningTaskManager.RunLongRunningTaskAsync(component.Name, editingTask);
        }
    }
}
