/*
 * Provides the Set Value function, which assigns a source value to a target. It creates its
 * designers and code generator. It keeps source and target on the same type when references
 * change, and hands version upgrades to a shared updater.
 */
using Lanmeno.Beltaro.Components.Standard.UpdaterSetValue;
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Plugin.Common.CodeGeneration;
using Lanmeno.Beltaro.Plugin.Common.Types;
using Lanmeno.Beltaro.Plugin.Utilities;

namespace Lanmeno.Beltaro.Components.Standard
{
	public class SetValue : FunctionProvider
	{
		public override FunctionDesigner CreateDesigner(IDesignerContext context)
		{
			return new SetValueDesigner(context);
		}

		public override FunctionDesigner CreateDesigner(IFunctionData data, IDesignerContext context)
		{
			return new SetValueDesigner(data, context);
		}

		public override FunctionCodeGenerator CreateCodeGenerator(IFunctionData data)
		{
			return new SetValueCodeGenerator(data);
		}

		public override string SearchKeywords { get; } = "set value assign";

		public override IFunctionData ReferencesChanged(IFunctionData data, IReferenceContext context)
		{
			IPropertyData source = data.FindPropertyById("Source");
			IPropertyData target = data.FindPropertyById("Target");

			// The target's value is resolved to a type through the context; when that gives null,
			// object is used.
			ITypeReference newTypeReference = context.GetTypeReference(target.Value) ?? TypeReference.Create(typeof(object));

			// A shared helper given the new type supplies the value the source is updated with.
			object sourceValue = SetValueShared.GetValidSourcePropertyValue(source, newTypeReference);

			// Both properties receive the same type, the second update running on the data
			// returned by the first.
			return data.UpdateProperty(target, target.Id, target.Name, newTypeReference, target.Value, target.IsVisible, target.ValueUsage)
					   .UpdateProperty(source, source.Id, source.Name, newTypeReference, sourceValue, source.IsVisible, source.ValueUsage);
		}

		public override bool TryUpdateToLatestVersion(IFunctionData data, IUpdateContext context, out IFunctionData updatedData)
		{
			return SetValueFunctionUpdater.Instance.TryUpdate(data, context, out updatedData);
		}
	}
}
