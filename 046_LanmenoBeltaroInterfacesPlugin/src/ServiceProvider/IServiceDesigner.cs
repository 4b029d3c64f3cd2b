/*
 * Gives the host a service's editable properties and persisted state at design time and lets it
 * validate them. The validation method returns validity with a message, and DataChanged mirrors
 * IFunctionDesigner's event.
 */
using System;
using System.Collections.Generic;
using Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties;
using Lanmeno.Beltaro.Interfaces.Plugin.Validation;

namespace Lanmeno.Beltaro.Interfaces.Plugin.ServiceProvider
{
    /// <summary>
    /// The design-time view of one service.
    /// </summary>
    public interface IServiceDesigner
    {
        IReadOnlyDictionary<string, IDesignerProperty> Properties { get; }

        IServiceData GetServiceData();

        void Validate(IValidationResults validations, Func<object, (bool IsValid, string ValidationMessage)> validationMethod);

        /// <summary>
        /// Keyed by parameter; IDesignTimeInteroperability offers the same lookup with a service id
        /// added.
        /// </summary>
        IReadOnlyDictionary<string, object> GetServiceFunctionParameterInitialValues(string serviceFunctionId);

        /// <summary>
        /// Returns the named service function's parameters as designer properties, given properties
        /// keyed by id.
        /// </summary>
        IEnumerable<IDesignerProperty> GetServiceFunctionParameterAttributes(string serviceFunctionId, IReadOnlyDictionary<string, IDesignerProperty> properties);

        event EventHandler DataChanged;
    }
}
