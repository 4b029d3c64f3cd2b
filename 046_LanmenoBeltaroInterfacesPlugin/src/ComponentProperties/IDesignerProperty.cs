/*
 * Ties a property's id, display name, type and value to the editor and validators a designer uses.
 * ValueUsage, per ValueUseOption, says whether Value may be static, an expression or a written
 * reference.
 */
using System;
using System.Collections.Generic;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using Lanmeno.Beltaro.Interfaces.Plugin.Validation;

namespace Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties
{
    /// <summary>
    /// One property as a designer shows it.
    /// </summary>
    public interface IDesignerProperty
    {
        string Id { get; }

        string DisplayName { get; }

        ITypeReference TypeReference { get; }

        ValueUseOption ValueUsage { get; }

        object Value { get; set; }

        IPropertyEditor Editor { get; }

        IReadOnlyList<IValidator> Validations { get; }

        event EventHandler ValueChanged;
    }
}
