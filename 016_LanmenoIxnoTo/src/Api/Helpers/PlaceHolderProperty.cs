/*
 * A minimal in-memory IDesignerProperty whose id, type reference and value usage are fixed at
 * construction, while display metadata stays settable. Changing Value raises ValueChanged.
 */
using System;
using System.Collections.Generic;
using Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using Lanmeno.Beltaro.Interfaces.Plugin.Validation;

namespace Lanmeno.IxnoTo.Api.Helpers
{
    internal sealed class PlaceHolderProperty : IDesignerProperty
    {
        public PlaceHolderProperty(string id, ITypeReference typeReference, ValueUseOption valueOption, object value)
        {
            Id = id;
            TypeReference = typeReference;
            ValueUsage = valueOption;
            this.value = value;
        }

        public string Id { get; }

        public ITypeReference TypeReference { get; }

        public ValueUseOption ValueUsage { get; }

        public IPropertyEditor Editor { get; set; }

        private object value;
        public object Value
        {
            get => value;
            set
            {
                // The == here is reference equality on object, so assigning the same instance is
                // ignored. A newly boxed but equal value type still counts as a change and raises
                // the event.
                if (this.value == value)
                    return;
                this.value = value;
                ValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public string DisplayName { get; set; }

        public int Order { get; set; }

        public string Category { get; set; }

        public string Description { get; set; }

        public bool IsVisible { get; set; }

        public IReadOnlyList<IValidator> Validations { get; set; }

        public event EventHandler ValueChanged;
    }
}
