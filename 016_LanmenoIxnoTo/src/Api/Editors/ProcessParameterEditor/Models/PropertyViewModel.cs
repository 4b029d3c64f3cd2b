/*
 * A view model for a dialog that sets the type restriction of a ProcessBaseParameter: no
 * restriction, one specific type reference, or a custom type built from editable property rows.
 * Construction reads the parameter's current reference to choose the mode and fill the rows. The
 * list always ends with one blank default row, which becomes a real row once it is edited, and a
 * new blank row is then appended. Row edits revalidate names and raise a change for AllValid,
 * which gates the Save command. Saving builds UpdatedTypeReference and sets DialogResult to true.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Lanmeno.Beltaro.AssemblyResolution;
using Lanmeno.IxnoTo.Api.Model;
using Lanmeno.Beltaro.Domain.Extensions;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using Lanmeno.Beltaro.Sdk.UI.Commands;

namespace Lanmeno.IxnoTo.Api.Editors.ProcessParameterEditor.Models
{
    internal class PropertyViewModel : INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// This is the source of the initial type reference, the AllowSpecificType flag and the
        /// type register used to build custom types.
        /// </summary>
        private readonly ProcessBaseParameter processBaseParameter;
        /// <summary>
        /// Each row here is subscribed to FieldDefinitionChanged when added through
        /// AddModelToCollection and unsubscribed in RemoveModel.
        /// </summary>
        private ObservableCollection<PropertyModel> properties = new ObservableCollection<PropertyModel>();
        private bool? dialogResult;
        private SelectionType selection;
        private ITypeReference specificTypeReference;

        #endregion

        #region Constructors

        public PropertyViewModel(ProcessBaseParameter processBaseParameter)
        {
            this.processBaseParameter = processBaseParameter;
            Initialize();
            // The command can run only while AllValid is true; FieldDefinitionChanged calls
            // CommandManager.InvalidateRequerySuggested after row edits.
            Save = new DelegateCommand(SaveModel, () => AllValid);
        }

        #endregion

        #region Properties

        public ObservableCollection<PropertyModel> Properties => properties;

        public bool? DialogResult
        {
            get { return dialogResult; }
            set
            {
                // Per the comment in SaveModel, setting this to true closes the window with the
                // results.
                if (dialogResult != value)
                {
                    dialogResult = value;
                    OnPropertyChanged();
                }
            }
        }

        public SelectionType Selection
        {
            get { return selection; }
            set
            {
                if (selection != value)
                {
                    selection = value;
                    OnPropertyChanged();
                    // AllValid depends on Selection, so its binding is told to re-read it too.
                    AllValidPropertyChanged();
                }
            }
        }

        public ITypeReference SpecificTypeReference
        {
            get { return specificTypeReference; }
            set
            {
                // Unlike the other setters there is no equality check, so every assignment raises
                // both notifications.
                specificTypeReference = value;
                OnPropertyChanged();
                AllValidPropertyChanged();
            }
        }

        public ICommand Save { get; }

        /// <summary>
        /// Only SaveModel sets this. A null value means no type restriction.
        /// </summary>
        public ITypeReference UpdatedTypeReference { get; private set; }

        public bool AllowSpecificType => processBaseParameter.AllowSpecificType;

        /// <summary>
        /// Default rows are skipped in Custom mode, so a list with only the blank row counts as
        /// valid and saves as no restriction.
        /// </summary>
        public bool AllValid =>
            (Selection == SelectionType.None) ||
            (Selection == SelectionType.Specific && SpecificTypeReference.IsValid) ||
            (Selection == SelectionType.Custom && Properties.All(x => x.IsDefault || x.IsValidForSave()));

        #endregion

        #region Methods

        private void Initialize()
        {
            // These setters raise PropertyChanged during construction, before any outside listener
            // can have subscribed.
            Selection = SelectionType.None;
            SpecificTypeReference = GetDefaultTypeReference();

            // Determine the initial type reference value and selection type
            ITypeReference referenceInValue = processBaseParameter.TypeReference;
            // When specific types are not allowed, Custom is forced even for a null or non-custom
            // reference. That is why the null-conditional is used below. If a specific type is
            // allowed and the reference is null, the mode stays None.
            if (!AllowSpecificType || referenceInValue.IsCustomPropertiesType())
            {
                // Only allow custom type or type reference is already range of global types
                Selection = SelectionType.Custom;
                // The rows are sorted by name, so existing properties appear in alphabetical
                // order.
                var properties = referenceInValue?.GetProperties().OrderBy(t => t.Name);
                foreach (var property in properties ?? Enumerable.Empty<ITypeProperty>())
                {
                    AddModelToCollection(new PropertyModel(property, RemoveModel));
                }
            }
            else if (referenceInValue != null)
            {
                // Type reference exists, selection is specific type
                Selection = SelectionType.Specific;
                SpecificTypeReference = referenceInValue;
            }

            // Every mode starts with one blank default row at the end of the list.
            AddDefaultModel();

            ITypeReference GetDefaultTypeReference()
            {
                // Specific mode starts from the first standard type of the plugin manager, unless
                // an existing reference replaces it.
                return processBaseParameter.Controller.PluginManager.StandardTypes.FirstOrDefault().TypeReference;
            }
        }

        private void AddDefaultModel()
        {
            AddModelToCollection(new PropertyModel(RemoveModel));
        }

        /// <summary>
        /// Removing a row can clear a duplicate, so the names are checked again.
        /// </summary>
        private void RemoveModel(PropertyModel model)
        {
            model.PropertyChanged -= FieldDefinitionChanged;
            properties.Remove(model);
            ValidateNames();
            AllValidPropertyChanged();
        }

        private void AddModelToCollection(PropertyModel model)
        {
            model.PropertyChanged += FieldDefinitionChanged;
            properties.Add(model);
        }

        private void FieldDefinitionChanged(object sender, PropertyChangedEventArgs e)
        {
            PropertyModel updatedModel = sender as PropertyModel;
            // Edits to the blank row that leave its name empty do not turn it into a real row.
            if (updatedModel.IsDefault && string.IsNullOrEmpty(updatedModel.Name))
            {
                // We're already showing a default model
                return;
            }

            // The handler detaches while it updates the row, so any PropertyChanged raised below,
            // such as by setting IsDefault, does not re-enter it. It is reattached afterwards.
            updatedModel.PropertyChanged -= FieldDefinitionChanged;

            // Swap default with full model
            if (updatedModel.IsDefault)
            {
                // For example, with rows [X, blank], typing Y into the blank row gives [X, Y,
                // blank], so one blank entry always remains.
                updatedModel.IsDefault = false;
                AddDefaultModel();
            }

            if (e.PropertyName == nameof(PropertyModel.Name))
            {
                // Only name edits can change duplicate or validity results.
                ValidateNames();
            }

            updatedModel.PropertyChanged += FieldDefinitionChanged;

            CommandManager.InvalidateRequerySuggested();
            AllValidPropertyChanged();
        }

        private void ValidateNames()
        {
            // For example, with names A, B and A the list is [A]. Both A rows get "Duplicate
            // name", and B is checked by INameUtility.
            List<string> duplicateNames = Properties.Where(m => !m.IsDefault)
                                           .Select(m => m.Name)
                                           .GroupBy(n => n)
                                           .Where(c => c.Count() > 1)
                                           .Select(c => c.First())
                                           .ToList();
            foreach (PropertyModel existingModel in Properties.Where(m => !m.IsDefault))
            {
                ValidateName(duplicateNames, existingModel);
            }
        }

        private void ValidateName(List<string> duplicateNames, PropertyModel model)
        {
            var errorMessage = string.Empty;

            if (duplicateNames.Contains(model.Name))
            {
                errorMessage = "Duplicate name";
            }
            else
            {
                // A name that is not duplicated gets the message INameUtility.IsNameValid reports
                // through its out parameter.
                Resolver.Get<INameUtility>().IsNameValid(model.Name, out errorMessage);
            }

            // The message is assigned on every pass, so a row's earlier message is replaced.
            model.NameErrorMessage = errorMessage;
        }

        private void SaveModel()
        {
            switch (Selection)
            {
                // No type restriction
                case SelectionType.None:
                    UpdatedTypeReference = null;
                    break;

                // A specific, often complex, type
                case SelectionType.Specific:
                    UpdatedTypeReference = SpecificTypeReference;
                    break;

                // A custom defined type from properties
                case SelectionType.Custom:
                    // Filter out default models
                    var properties = Properties.Where(m => !m.IsDefault);
                    // A custom list with only the blank row saves as null, the same as None.
                    if (!properties.Any())
                    {
                        // None-specific type
                        UpdatedTypeReference = null;
                        break;
                    }

                    ITypeReferenceBuilder customReferenceBuilder = processBaseParameter.ProcessBase.DomainItem.TypeRegister.CreateBuilder();

                    foreach (var property in properties)
                    {
                        // Each row becomes a ReadWrite property that keeps the row's Id, Name and
                        // DataType.
                        ITypeProperty typeProperty = processBaseParameter.ProcessBase.DomainItem.TypeRegister.CreateTypeProperty(new TypePropertyDetail(property.Id, property.Name,
                                                                                                                                                         property.DataType, AccessType.ReadWrite));
                        customReferenceBuilder.AddProperty(typeProperty);
                    }

                    UpdatedTypeReference = customReferenceBuilder.CreateTypeReference();
                    break;
            }

            // Close the window with the results
            DialogResult = true;
        }

        private void AllValidPropertyChanged()
        {
            // AllValid is computed, so its change must be raised by hand.
            OnPropertyChanged(nameof(AllValid));
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        public enum SelectionType
        {
            None,
            Specific,
            Custom
        }
    }
}
