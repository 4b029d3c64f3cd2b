/*
 * Stands in for a function whose type cannot be resolved. EmptyFunction keeps the requested
 * assembly-qualified type name and passes it to each designer and code generator it creates. The
 * designer shows that name as a Type property and reports it as a validation error. The generator
 * throws instead of emitting code, so the missing type shows up both in the designer and when code
 * is generated.
 */
using System;
using Lanmeno.Beltaro.Common.SDK.Interfaces.System.Functions;
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Plugin.Common.CodeGeneration;
using Lanmeno.Beltaro.Plugin.Common.Validation.Custom;

namespace Lanmeno.Beltaro.Domain.Helpers
{
    /// <summary>
    /// Provider for missing functions
    /// </summary>
    public class EmptyFunction
        : FunctionProvider, ISystemFunctionProvider
    {
        /// <summary>
        /// Null when the parameterless constructor is used; the designer and generator then receive
        /// null, and the generator throws its "Unknown or missing function type" message.
        /// </summary>
        private string typeAssemblyQualifiedName;

        public EmptyFunction()
        {
        }

        public EmptyFunction(string typeAssemblyQualifiedName)
            : this()
        {
            this.typeAssemblyQualifiedName = typeAssemblyQualifiedName;
        }

        public override string SearchKeywords
        {
            get { return ""; }
        }


        public override string Category
        {
            get { return ""; }
        }

        public override FunctionDesigner CreateDesigner(IDesignerContext context)
        {
            return new EmptyFunctionDesigner(context, typeAssemblyQualifiedName);
        }

        public override FunctionDesigner CreateDesigner(IFunctionData data, IDesignerContext context)
        {
            return new EmptyFunctionDesigner(data, context, typeAssemblyQualifiedName);
        }

        public override FunctionCodeGenerator CreateCodeGenerator(IFunctionData data)
        {
            return new EmptyFunctionCodeGenerator(data, typeAssemblyQualifiedName);
        }

        public bool IsVisible
        {
            get { return false; }
        }

        public System.Windows.Controls.ControlTemplate ImageTemplate
        {
            get { return null; }
        }
    }

    public class EmptyFunctionDesigner
        : FunctionDesigner, ICustomValidation
    {
        private IFunctionData functionData;

        public EmptyFunctionDesigner(IDesignerContext context, string typeAssemblyQualifiedName)
            : base(context)
        {
            AddTypeProperty(typeAssemblyQualifiedName);
        }

        public EmptyFunctionDesigner(IFunctionData data, IDesignerContext context, string typeAssemblyQualifiedName)
            : base(data, context)
        {
            AddTypeProperty(typeAssemblyQualifiedName);
            // Only this constructor stores the data; a designer built from a context alone returns
            // null from GetFunctionData.
            this.functionData = data;
        }

        /// <summary>
        /// Left empty: the passed property data is not read back, and the only property is the Type
        /// entry added by the constructors.
        /// </summary>
        protected override void InitializeProperties(System.Collections.Generic.IReadOnlyDictionary<string, IPropertyData> properties)
        {
        }

        public override IFunctionData GetFunctionData()
        {
            return functionData;
        }

        public void Validate(CustomValidationResults validations, ValidateDynamicValue validationMethod)
        {
            // Both constructors add Type, so normally this reports an error naming the unresolved
            // type, e.g. "Cannot find function type [X]." for a stored name X.
            Property property = Properties["Type"];
            if (property != null) {
                validations.AddValidationResult("Type", string.Format("Cannot find function type [{0}].", property.Value), CustomValidationType.Error);
            }
        }

        private void AddTypeProperty(string typeAssemblyQualifiedName)
        {
            // Type is a string property holding the unresolved name, which Validate reads back for
            // its message.
            Properties.Add(new Property("Type", typeof(string), ValueUseOption.Unallowed, typeAssemblyQualifiedName));
        }

    }

    internal class EmptyFunctionCodeGenerator
        : FunctionCodeGenerator
    {
        private string typeAssemblyQualifiedName;

        public EmptyFunctionCodeGenerator(IFunctionData data, string typeAssemblyQualifiedName)
            : base(data)
        {
            this.typeAssemblyQualifiedName = typeAssemblyQualifiedName;
        }

        public override void GenerateCode(IFunctionBuilder functionBuilder)
        {
            // Code generation never succeeds: a non-empty name yields a message quoting it, while
            // null or empty yields a generic one.
            if (!String.IsNullOrEmpty(typeAssemblyQualifiedName))
                throw new Exception(String.Format("Cannot find function type [{0}].", typeAssemblyQualifiedName));
            else
                throw new Exception("Unknown or missing function type");
        }
    }
}
