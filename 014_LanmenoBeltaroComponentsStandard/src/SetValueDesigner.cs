/*
 * Sets up the designer of the set-value block and keeps Target and Source typed alike. A new block
 * gets both as dynamic object properties; a loaded block takes them from its data. Either way the
 * same attributes are applied, and each later change of Target retypes both properties and drops a
 * Source value that no longer fits.
 */
using System;
using Lanmeno.Beltaro.Components.Standard.UpdaterSetValue;
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Plugin.Common.Types;
using Lanmeno.Beltaro.Plugin.Common.Validation;

namespace Lanmeno.Beltaro.Components.Standard
{
    /// <summary>
    /// Designer for the set-value block: Source is assigned to Target, and both take the type of
    /// Target.
    /// </summary>
    internal class SetValueDesigner : FunctionDesigner
    {
        public SetValueDesigner(IDesignerContext context)
            : base(context)
        {
            // Stamped with the updater's current version, so SetValueFunctionUpdater.TryUpdate
            // leaves this data as it is.
            Version = SetValueFunctionUpdater.Instance.CurrentVersion;

            Properties.Add(new Property("Target", typeof(object), ValueUseOption.Dynamic, null));
            Properties.Add(new Property("Source", typeof(object), ValueUseOption.Dynamic, null));

            SetPropertyAttributes();
        }

        public SetValueDesigner(IFunctionData data, IDesignerContext context)
            : base(data, context)
        {
            SetPropertyAttributes();
        }

        private void SetPropertyAttributes()
        {
            var target = Properties["Target"];
            target.Description = "The variable or property to set.";
            target.Validations.Add(new RequiredValidator());
            // Types are not recomputed when the designer is built; only a later change of Target
            // runs the handler.
            target.ValueChanged += Target_ValueChanged;

            Properties["Source"].Description = "The value to assign to the target.";
        }

        /// <summary>
        /// Keep in step with SetValue.ReferencesChanged, which applies the same types.
        /// </summary>
        private void Target_ValueChanged(object sender, EventArgs e)
        {
            var target = Properties["Target"];
            var source = Properties["Source"];

            // A Target whose type the context cannot give falls back to object.
            ITypeReference newTypeReference = Context.GetTypeReference(target.Value) ?? TypeReference.Create(typeof(object));

            target.TypeReference = newTypeReference;
            // The new type is passed in directly, so the check does not wait on
            // source.TypeReference, which is set just after.
            source.Value = SetValueShared.GetValidSourcePropertyValue(source, newTypeReference);
            source.TypeReference = newTypeReference;
        }
    }
}
