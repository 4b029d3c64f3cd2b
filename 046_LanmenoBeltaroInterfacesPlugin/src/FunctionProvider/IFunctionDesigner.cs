using System;
using System.Collections.Generic;
using Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using Lanmeno.Beltaro.Interfaces.Plugin.Validation;

namespace Lanmeno.Beltaro.Interfaces.Plugin.FunctionProvider
{
    /// <summary>
    /// The design-time view of one function. DataChanged tells the host to read <see cref="GetFunctionData"/> again.
    /// </summary>
    public interface IFunctionDesigner
    {
        IReadOnlyDictionary<string, IDesignerProperty> Properties { get; }

        IFunctionData GetFunctionData();

        void Validate(IValidationResults validations, Func<object, (bool IsValid, string ValidationMessage)> validationMethod);

        bool TryGetDataForTypeReference<T>(ITypeReference typeReference, out T data);

        event EventHandler DataChanged;
    }
}
