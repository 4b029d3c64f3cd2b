using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.Common.SDK.Interfaces;
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Plugin.Common.Validation.Custom;

namespace Lanmeno.Beltaro.Components.Standard
{
    /// <summary>
    /// A designer class for the RunProcess function.
    /// </summary>
    public class RunProcessDesigner : FunctionDesigner, ICustomValidation
    {
        private const string parametersCatergoryName = "Parameters";

        #region Constructors

        /// <summary>
        /// Creates a new designer using the provided context.
        /// </summary>
        /// <param name="context">An object supplying context for the designer.</param>
        /// <param name="process">The process to run.</param>
        public RunProcessDesigner(IDesignerContext context, IProcessReference process) : base(context)
        {
            // Add properties
            if (process != null)
            {
                // The property id stays "Process", but it is shown under the padded "Function"
                // name.
                Properties.Add(new Property("Process", GetNewProcessPropertyName(), typeof(IProcessReference), ValueUseOption.DesignOnly, process));
                // Each input of the chosen process becomes a Parameters property with no value set
                // yet.
                foreach (var inputProperty in process.Input.GetProperties())
                {
                    Properties.Add(new Property(inputProperty.Id, inputProperty.Name, inputProperty.TypeReference, ValueUseOption.Design, null)
                    {
                        Category = parametersCatergoryName
                    });
                }
                // The step's output mirrors the called process's output.
                Output = process.Output;
            }

            SetPropertyAttributes();
        }

        /// <summary>
        /// Creates a new designer for the provided function.
        /// </summary>
        /// <param name="data">The data for the function to design.</param>
        /// <param name="context">An object supplying context for the designer.</param>
        public RunProcessDesigner(IFunctionData data, IDesignerContext context)
            : base(data, context)
        {
        }

        #endregion

        /// <summary>Gets the process reference represented by the designer's state.</summary>
        public IProcessReference Process => RunProcess.GetProcessReference(Properties);

        #region ICustomValidation methods

        /// <summary>
        /// Runs custom validation logic for the component.
        /// </summary>
        /// <param name="validations">A collection object with which to add validation results.</param>
        /// <param name="validationMethod">A method that provides custom validation logic against dynamic values.</param>
        public void Validate(CustomValidationResults validations, ValidateDynamicValue validationMethod)
        {
            // Process is rebuilt from the current properties on every call, so the warning
            // reflects the latest selection.
            if (!Process.IsValid)
            {
                validations.AddValidationResult(GetNewProcessPropertyName(), $"Reference to function [{Process.Name}] is not valid.", CustomValidationType.Warning);
            }
        }

        #endregion

        #region Protected Implementation

        /// <summary>
        /// Gets a <see cref="IFunctionData"/> object representing the current state of the designer.
        /// </summary>
        /// <returns>A <see cref="IFunctionData"/> object representing the current state of the designer.</returns>
        public override IFunctionData GetFunctionData()
        {
            // Using OldProcessPropertyName (because component properties are alphabetically sorted by the Function Data class)
            var functionData = new FunctionData();
            var processProperty = Properties.GetItemById("Process");
            if (processProperty != null)
            {
                // The id and value are kept, but the property is saved under the padded "Process" name
                // instead of the display name.
                var processParentChildProperty = new Property(processProperty.Id, GetOldProcessPropertyName(), typeof(IProcessReference), processProperty.ValueUsage, processProperty.Value);

                functionData.Properties.Add(processParentChildProperty);
            }
            // Every other property is copied after the process property, unchanged.
            foreach (var p in Properties.Where(x => x.Id != "Process"))
                functionData.Properties.Add(p);

            functionData.Output = Output;
            functionData.Version = Version;
            return functionData;
        }

        /// <summary>
        /// Initialises the properties of the designer using the provided properties.
        /// </summary>
        /// <param name="properties">The properties from a <see cref="IFunctionData"/> object.</param>
        protected override void InitializeProperties(IReadOnlyDictionary<string, IPropertyData> properties)
        {
            if (properties.ContainsKey("Process"))
            {
                // Using NewProcessPropertyName (because it was doing the job of the function property).
                var processProperty = properties["Process"];
                // The saved name is swapped back to the display name. InitializeProperties and
                // GetFunctionData must use the same pair of names.
                var processChildProperty = new Property(processProperty.Id, GetNewProcessPropertyName(), typeof(IProcessReference), processProperty.ValueUsage, processProperty.Value);

                var process = processProperty.Value as IProcessReference;
                Properties.Add(processChildProperty);

                // If the reference is valid, inputs are rebuilt from the process definition. If
                // not, the saved properties are kept as they were so their values survive.
                if (process.IsValid)
                    InitializePropertiesForValidReference(process, properties);
                else
                {
                    foreach (var p in properties.Where(x => x.Key != "Process"))
                        Properties.Add(new Property(p.Value));
                }
            }
            SetPropertyAttributes();
        }

        private void InitializePropertiesForValidReference(IProcessReference process, IReadOnlyDictionary<string, IPropertyData> properties)
        {
            foreach (var property in process.Input.GetProperties())
            {
                var newProperty = new Property(property.Id, property.Name, property.TypeReference, ValueUseOption.Design, null)
                {
                    Category = parametersCatergoryName
                };

                // Saved values are matched by id first, then by name, so a value is kept if either
                // still matches. Inputs with no match start as null, and saved properties the
                // process no longer has are dropped.
                if (properties.ContainsKey(property.Id))
                {
                    newProperty.Value = properties[property.Id].Value;
                }
                else if (properties.Values.Any(x => x.Name == property.Name))
                {
                    newProperty.Value = properties.Values.First(x => x.Name == property.Name).Value;
                }

                Properties.Add(newProperty);
            }
            Output = process.Output;
        }

        private void SetPropertyAttributes()
        {
            // Hook up editor for process property to create a UI Property out of the CLR property we store the process in
            var processProperty = Properties.GetItemById("Process");
            // The Process property is absent when the context constructor got a null process, or
            // when the saved data had no "Process" key.
            if (processProperty != null)
            {
                processProperty.Category = "Details";
#if WINDOWS
                processProperty.Editor = typeof(Editors.ProcessToRunEditor.ProcessToRunEditor);
#endif
            }
        }

        // Extra white space characters are a work-around to make function parameter and label properties appear in the order we want and be named differently.
        private static string GetNewProcessPropertyName() => $"Function         \u200B";
        private static string GetOldProcessPropertyName() => $"Process         \u200B";
        #endregion
    }
}
