using System;
using System.Windows;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using Lanmeno.Beltaro.Sdk.UI.Windows;

namespace Lanmeno.IxnoTo.Api.Editors.SelectTypeEditor
{
    /// <summary>
    /// Interaction logic for SelectTypeDialog.xaml: picks the element type of a list or the argument of a generic type.
    /// </summary>
    public partial class SelectTypeDialog : CustomWindow
    {
        /// <summary>
        /// The solution's custom types are listed by the selector's own designer control, so the
        /// solution is not kept here.
        /// </summary>
        public SelectTypeDialog(Model.Solution solution, TypeReferenceSelectorProperties properties)
        {
            InitializeComponent();
            typeReferenceSelector.IncludeDefault = properties.IncludeDefault;
            typeReferenceSelector.IncludeBuiltInCompiledTypes = properties.IncludeBuiltInCompiledTypes;
            typeReferenceSelector.IncludeBuiltInListTypes = properties.IncludeBuiltInListTypes;
            typeReferenceSelector.IncludeCustomTypes = properties.IncludeCustomTypes;
            typeReferenceSelector.IncludePluginTypes = properties.IncludePluginTypes;
        }

        /// <summary>
        /// Raised with the chosen type when the user confirms with OK.
        /// </summary>
        public event Action<ITypeReference> NotifyParentTypeChanged;

        /// <summary>
        /// Sets the type shown when the dialog opens.
        /// </summary>
        public void SetDataType(ITypeReference dataType)
        {
            typeReferenceSelector.Value = dataType;
        }

        /// <summary>
        /// Shows the dialog; the parent is told of the type only when the user confirms.
        /// </summary>
        public void Execute()
        {
            if (ShowDialog() == true)
                NotifyParentTypeChanged?.Invoke(typeReferenceSelector.Value);
        }

        private void OKClick(object sender, RoutedEventArgs e)
        {
            // Setting the result closes the dialog.
            DialogResult = true;
        }
    }
}
