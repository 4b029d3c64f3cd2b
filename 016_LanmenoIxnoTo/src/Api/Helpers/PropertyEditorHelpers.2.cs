/*
 * Lets a property editor change one named property of a Function or Service. It builds a fresh
 * designer for the item, hands the editor that designer's property, and writes the designer's data
 * back when the designer raises ExecuteSave.
 */
using Lanmeno.Beltaro.Common.SDK.Exceptions;
using Lanmeno.Beltaro.Common.SDK.Manager;
using Lanmeno.IxnoTo.API.Model;
using Lanmeno.IxnoTo.API.Services.Commands;
using Lanmeno.Beltaro.Plugin.UI.Editors;
using Lanmeno.Beltaro.Runtime.API.Server;
using Lanmeno.Beltaro.Runtime.Session;

namespace Lanmeno.IxnoTo.API.Helpers
{
    static class PropertyEditorHelpers
    {
        public static void EditValue(this IPropertyEditor editor, UIItem uiItem, string propertyName)
        {
            // A null item, or any item that is not a Function or Service, is ignored without
            // error.
            if (uiItem == null)
            {
                return;
            }

            if (uiItem is Function)
            {
                Function function = uiItem as Function;
                var designer = function.DomainItem.CreateDesigner(new UIDesignerContext(function));

                // The save handler is attached before editing starts, so a save raised during
                // editing is caught, and the write-back runs inside the item's Controller.Do.
                designer.ExecuteSave += (sender, args) =>
                {
                    function.Controller.Do(() =>
                    {
                        function.DomainItem.SetData(designer.GetFunctionData());
                    });
                };

                var property = designer.Properties[propertyName];
                // This calls the editor's own EditValue taking the property and designer, because
                // instance methods are chosen over this extension.
                editor.EditValue(property, designer);
            }
            else if (uiItem is Service)
            {
                Service service = uiItem as Service;
                var designer = service.DomainItem.CreateDesigner(new UIDesignerContext(service));

                designer.ExecuteSave += (sender, args) =>
                {
                    service.Controller.Do(() =>
                    {
                        service.DomainItem.SetData(designer.GetServiceData());
                    });
                };

                var property = designer.Properties[propertyName];
                editor.EditValue(property, designer);
            }
        }
    }
}
