/*
 * Holds one editable property row for a WPF view: its id, name, data type and name error message,
 * with change notifications for bindings. A new blank row gets a generated id, an empty name and a
 * compiled string type, and is marked default. A row built from an existing type property copies
 * that property's id, name and type reference and is not default. RemoveCommand passes the row to
 * the supplied callback and is enabled only while the row is not default. IsValidForSave needs
 * both an empty error message and a valid data type.
 */
using System;
using System.Windows.Input;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Domain.Helpers;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using Lanmeno.Beltaro.Sdk.UI.Commands;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Lanmeno.IxnoTo.Api.Editors.ProcessParameterEditor.Models
{
    internal class PropertyModel : INotifyPropertyChanged
    {
        private bool isDefault;
        private string name;
        private string? nameErrorMessage;
        private ITypeReference dataType;

        public PropertyModel(Action<PropertyModel> removeAction)
        {
            Id = IdGenerator.Generate();
            name = string.Empty;
            dataType = TypeRegister.Create().CreateCompiled(typeof(string));
            IsDefault = true;
            // The can-execute check reads IsDefault on each query, so a default row cannot be
            // removed until IsDefault becomes false.
            RemoveCommand = new DelegateCommand(() => removeAction?.Invoke(this), () => !IsDefault);
        }

        public PropertyModel(ITypeProperty property, Action<PropertyModel> removeAction)
        {
            // The null-forgiving operators assume the source property has Id, Name and
            // TypeReference set, and nothing here checks for null.
            Id = property.Id!;
            name = property.Name!;
            dataType = property.TypeReference!;
            IsDefault = false;
            RemoveCommand = new DelegateCommand(() => removeAction?.Invoke(this), () => !IsDefault);
        }

        public string Id { get; }

        public bool IsDefault
        {
            get => isDefault;
            set
            {
                if (isDefault != value)
                {
                    isDefault = value;
                    OnPropertyChanged();
                }
            }
        }

        public string Name
        {
            get => name;
            set
            {
                if (name != value)
                {
                    name = value;
                    OnPropertyChanged();
                }
            }
        }

        public ITypeReference DataType
        {
            get => dataType;
            set
            {
                // Since DataType is an interface, this compares references, so assigning an equal
                // but distinct type reference still raises a change.
                if (dataType != value)
                {
                    dataType = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// A null or an empty message both count as valid, so the error can be cleared with either.
        /// </summary>
        public bool NameIsValid => string.IsNullOrEmpty(NameErrorMessage);

        public string? NameErrorMessage
        {
            get => nameErrorMessage;
            set
            {
                if (nameErrorMessage != value)
                {
                    nameErrorMessage = value;
                    OnPropertyChanged();
                    // NameIsValid is computed from the message, so its change must be raised here
                    // for bindings to update.
                    OnPropertyChanged(nameof(NameIsValid));
                }
            }
        }

        public ICommand RemoveCommand { get; }

        public bool IsValidForSave() => NameIsValid && TypeIsValid();

        /// <summary>
        /// A null DataType counts as invalid rather than throwing.
        /// </summary>
        private bool TypeIsValid() => DataType?.IsValid ?? false;

        public event PropertyChangedEventHandler? PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
