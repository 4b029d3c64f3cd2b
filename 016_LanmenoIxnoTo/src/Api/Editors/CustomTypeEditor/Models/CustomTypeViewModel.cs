using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Lanmeno.Beltaro.Domain;
using Lanmeno.IxnoTo.Api.Model;
using Lanmeno.Beltaro.Sdk.UI.Commands;

namespace Lanmeno.IxnoTo.Api.Editors.CustomTypeEditor.Models
{
    /// <summary>
    /// Backs the custom type editor window. Changes go straight to the custom type item, so each
    /// one is undoable through the controller.
    /// </summary>
    public class CustomTypeViewModel
    {
        private readonly UIController controller;

        public CustomTypeViewModel(Model.CustomType customType, UIController controller)
        {
            CustomType = customType;
            this.controller = controller;
            AddPropertyCommand = new DelegateCommand(AddProperty, () => CustomType.AllowChangeProperties);
            RemovePropertyCommand = new DelegateCommand<Model.CustomTypeProperty>(RemoveProperty);
        }

        public Model.CustomType CustomType { get; }

        public ObservableCollection<Model.CustomTypeProperty> Properties => CustomType.Properties;

        public bool AllowChangeProperties => CustomType.AllowChangeProperties;

        public ICommand AddPropertyCommand { get; }

        public ICommand RemovePropertyCommand { get; }

        /// <summary>
        /// Adds a string field named Field1, Field2, ... with the first number not yet used.
        /// </summary>
        private void AddProperty()
        {
            var index = 1;
            while (Properties.Any(p => p.Name == "Field" + index))
                index++;

            CustomType.AddProperty("Field" + index, TypeRegister.Create().CreateCompiled(typeof(string)));
        }

        private void RemoveProperty(Model.CustomTypeProperty property)
        {
            // A type whose fields are fixed keeps them all.
            if (property != null && CustomType.AllowChangeProperties)
                Properties.Remove(property);
        }
    }
}
