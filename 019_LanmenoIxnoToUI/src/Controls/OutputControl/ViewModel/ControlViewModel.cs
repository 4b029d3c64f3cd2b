using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using Lanmeno.IxnoTo.Api.Model;

namespace Lanmeno.IxnoTo.UI.Controls.OutputControl.ViewModel
{
    /// <summary>
    /// The definition of the current item's data: the result type of the selected function, or the
    /// type of the selected process parameters or result, with its fields.
    /// </summary>
    internal sealed class ControlViewModel : INotifyPropertyChanged
    {
        private ITypeReference typeReference;

        public ControlViewModel(MainViewController controller)
        {
            controller.UIController.CurrentObjectChanged += currentObject =>
            {
                typeReference = currentObject switch
                {
                    Function function => function.Result,
                    ProcessBaseParameter parameter => parameter.TypeReference,
                    _ => null
                };
                OnPropertyChanged(nameof(TypeName));
                OnPropertyChanged(nameof(Fields));
            };
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string TypeName => typeReference?.Name;

        public IEnumerable<ITypeProperty> Fields => typeReference?.GetProperties().ToList() ?? [];

        private void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
