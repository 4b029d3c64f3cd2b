/*
 * Does for services what the missing-function placeholder does for functions. EmptyService
 * remembers the unresolved assembly-qualified type name and passes it to the designer and code
 * generator it creates. The designer shows the name as a Type property and flags it as an error
 * during validation. The generator throws rather than producing code, so a service whose type
 * cannot be found fails in the designer and again when code is generated.
 */
using System;
using Lanmeno.Beltaro.Common.SDK.Interfaces.System.Services;
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Plugin.Common.CodeGeneration;
using Lanmeno.Beltaro.Plugin.Common.Validation.Custom;

namespace Lanmeno.Beltaro.Domain.Helpers
{
    /// <summary>
    /// Provider for missing services.
    /// </summary>
    public class EmptyService
        : ServiceProvider, ISystemServiceProvider
    {
        /// <summary>
        /// Stays null if the parameterless constructor is used, which leads the generator to its
        /// generic "Unknown or missing service type" message.
        /// </summary>
        private string typeAssemblyQualifiedName;

        public EmptyService()
        {
        }

        public EmptyService(string typeAssemblyQualifiedName)
            : this()
        {
            this.typeAssemblyQualifiedName = typeAssemblyQualifiedName;
        }

        public override ServiceDesigner CreateDesigner(IDesignerContext context)
        {
            return new EmptyServiceDesigner(context, typeAssemblyQualifiedName);
        }

        public override ServiceDesigner CreateDesigner(IServiceData data, IDesignerContext context)
        {
            return new EmptyServiceDesigner(data, context, typeAssemblyQualifiedName);
        }

        public override ServiceCodeGenerator CreateCodeGenerator()
        {
            // Unlike the function variant, no service data reaches the generator; only the type
            // name is passed.
            return new EmptyServiceCodeGenerator(typeAssemblyQualifiedName);
        }
    }

    public class EmptyServiceDesigner
        : ServiceDesigner, ICustomValidation
    {
        private IServiceData serviceData;

        public EmptyServiceDesigner(IDesignerContext context, string typeAssemblyQualifiedName)
            : base(context)
        {
            AddTypeProperty(typeAssemblyQualifiedName);
        }

        public EmptyServiceDesigner(IServiceData data, IDesignerContext context, string typeAssemblyQualifiedName)
            : base(data, context)
        {
            AddTypeProperty(typeAssemblyQualifiedName);
            // Only set here; the context-only constructor leaves it null, so GetServiceData
            // returns null for such a designer.
            this.serviceData = data;
        }

        protected override void InitializeProperties(System.Collections.Generic.IReadOnlyDictionary<string, IPropertyData> properties)
        {
        }

        public override IServiceData GetServiceData()
        {
            return serviceData;
        }

        public void Validate(CustomValidationResults validations, ValidateDynamicValue validationMethod)
        {
            // Both constructors add Type, so validation normally reports e.g. "Cannot find service
            // type [X]." for a stored name X.
            Property property = Properties["Type"];
            if (property != null) {
                validations.AddValidationResult("Type", string.Format("Cannot find service type [{0}].", property.Value), CustomValidationType.Error);
            }
        }

        private void AddTypeProperty(string typeAssemblyQualifiedName)
        {
            Properties.Add(new Property("Type", typeof(string), ValueUseOption.Unallowed, typeAssemblyQualifiedName));
        }
    }

    internal class EmptyServiceCodeGenerator
         : ServiceCodeGenerator
    {
        private string typeAssemblyQualifiedName;

        public EmptyServiceCodeGenerator(string typeAssemblyQualifiedName)
        {
            this.typeAssemblyQualifiedName = typeAssemblyQualifiedName;
        }

        public override void GenerateCode(IServiceBuilder serviceBuilder)
        {
            // Throws in both branches; the name is quoted only when it is neither null nor empty.
            if (!String.IsNullOrEmpty(typeAssemblyQualifiedName))
                throw new Exception(String.Format("Cannot find service type [{0}].", typeAssemblyQualifiedName));
            else
                throw new Exception("Unknown or missing service type");
        }
    }
}
