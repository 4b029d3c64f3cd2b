/*
 * Designer for the for-each component: a required List property and a Loop execution path whose
 * output type follows the list's item type. A new function starts with List typed object and no
 * value. A loaded function has its types rebuilt from the stored List at once. Every change to
 * List reruns BuildDataOut, and validation warns only when a set value is not a list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Plugin.Common.Types;
using Lanmeno.Beltaro.Plugin.Common.Validation;
using Lanmeno.Beltaro.Plugin.Common.Validation.Custom;

namespace Lanmeno.Beltaro.Components.Standard
{
    public class ForEachDesigner : FunctionDesigner, ICustomValidation
    {
        public ForEachDesigner(IDesignerContext context)
            : base(context)
        {
            this.Properties.Add(new Property("List", typeof(object), ValueUseOption.Dynamic, null));
            this.ExecutionPaths.Add("Loop", "Loop", null);
            
            SetExecutionPathAttributes();
            InitializeProperties();
        }

        public ForEachDesigner(IFunctionData data, IDesignerContext context)
            : base(data, context)
        {
            InitializeProperties();
            BuildDataOut();
        }

        /// <summary>
        /// Null and empty-string values are skipped, since RequiredValidator covers a missing
        /// value. Anything else that ForEachShared rejects gets a warning rather than an error.
        /// </summary>
        public void Validate(CustomValidationResults validations, ValidateDynamicValue validationMethod)
        {
            var listProperty = this.Properties["List"];

            if (listProperty.Value == null || (listProperty.Value is string && string.IsNullOrEmpty(listProperty.Value as string)))
                return;

            ITypeReference itemType;
            if (!ForEachShared.IsValidListType(listProperty.Value, this.Context, out itemType))
                validations.AddValidationResult("List", "Value must be a list type.",
                    CustomValidationType.Warning);
        }

        /// <summary>
        /// Reapplies the HighlyIterative hint after the base class has set up the execution paths.
        /// </summary>
        protected override void InitializeExecutionPaths(IReadOnlyDictionary<string, IExecutionPathData> executionPaths)
        {
            base.InitializeExecutionPaths(executionPaths);
            SetExecutionPathAttributes();
        }

        private void SetExecutionPathAttributes()
        {
            this.ExecutionPaths["Loop"].IterationHint = IterationHint.HighlyIterative;
        }

        private void InitializeProperties()
        {
            var list = this.Properties["List"];
            list.Validations.Add(new RequiredValidator());
            list.ValueChanged += (sender, args) => BuildDataOut();
            list.Description = "List of items to iterate.";
        }

        private void BuildDataOut()
        {
            var list = this.Properties["List"];
            ITypeReference listType, itemType;

            ForEachShared.GetItemTypes(list.Value, this.Context, out listType, out itemType);

            list.TypeReference = listType;
            // Single requires exactly one execution path, Loop. With a second path, this call
            // would throw.
            this.ExecutionPaths.Single().Output = itemType;
        }
    }
}
