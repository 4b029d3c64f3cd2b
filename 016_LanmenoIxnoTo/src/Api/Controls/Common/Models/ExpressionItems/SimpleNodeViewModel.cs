using System;
using Lanmeno.Beltaro.Common.Sdk.Manager;
using Lanmeno.IxnoTo.Api.Helpers;
using Lanmeno.IxnoTo.Api.Controls.Common.Models.ExpressionItems;
using Lanmeno.Beltaro.Interfaces.Compilation.Expressions;
using Lanmeno.Beltaro.Interfaces.Compilation.BeltaroSystem;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Domain.Extensions;
using Lanmeno.IxnoTo.Api.Extensions;
using Lanmeno.Beltaro.AssemblyResolution;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.IxnoTo.Api.Controls.Common.Models.ExpressionItems
{
	/// <summary>
	/// Node that represents a function, beltaro system variable or reference.
	/// </summary>
	internal class SimpleNodeViewModel : NodeViewModel
	{
		/// <summary>
		/// Creates a node that represents an empty function parameter.
		/// </summary>
		public SimpleNodeViewModel(PluginManager pluginManager) : base(null, pluginManager) { }

		/// <summary>
		/// Creates a node that represents the specified system function.
		/// </summary>
		/// <param name="func">The system function that this node represents.</param>
		public SimpleNodeViewModel(SystemFunctionInfo func, PluginManager pluginManager) : base(null, pluginManager)
		{
			// Tag holds the SystemFunctionInfo object here, while the reference and variable
			// constructors store a qualified-name string, so readers of Tag must check its type.
			Tag = func;
			Text = func.Name;
			if (func.OutputType.IsKnownType)
			{
				// Only a known output type can be turned into a compiled type reference for
				// display; anything else is shown as "(Generic)".
				var type = Resolver.Get<ITypeReferenceFactory>().CreateCompiled(func.OutputType.Type);
				TypeText = "(" + type.GetDisplayType(pluginManager) + ")";
			}
			else
			{
				TypeText = "(Generic)";
			}
			Description = func.Description;
			Icon = ImageHelpers.LoadFunctionXamlImage();
			// Functions get the function icon; references and system variables use
			// IconDescriptor.Type instead.
			IconDescriptor = IconDescriptor.Function;
		}

		/// <summary>
		/// Creates a node that represents the specified reference.
		/// </summary>
		/// <param name="reference">The reference that this node represents.</param>
		/// <param name="parent">An optional parent node.</param>
		public SimpleNodeViewModel(IReference reference, ComplexNodeViewModel parent, PluginManager pluginManager) : base(parent, pluginManager)
		{
			// The icon comes from the reference's type, and the type text is filled only when that
			// type is present, so TypeText can stay unset.
			Icon = reference.Type.GetImageTemplate(pluginManager);
			Text = ReferenceHelpers.GetDisplayName(reference);
			if (reference?.Type != null)
				TypeText = "(" + reference.Type.GetDisplayType(pluginManager) + ")";
			QualifiedName = reference.FullName;
			// The full name is used as both QualifiedName and Tag, so two references with the same
			// full name cannot be told apart by Tag.
			Tag = reference.FullName;
			IconDescriptor = IconDescriptor.Type;
		}

		/// <summary>
		/// Creates a node that represents the specified system variable.
		/// </summary>
		/// <param name="variable">The system variable that this node represents.</param>
		/// <param name="parent">An optional parent node.</param>
		public SimpleNodeViewModel(SystemVariableInfo variable, ComplexNodeViewModel parent, PluginManager pluginManager) : base(parent, pluginManager)
		{
			// TypeText is filled only when the variable has a return type; otherwise it keeps its
			// default.
			Icon = variable.ReturnType.GetImageTemplate(pluginManager);
			Text = variable.Name;
			if (variable.ReturnType != null)
			{
				var type = Resolver.Get<ITypeReferenceFactory>().CreateCompiled(variable.ReturnType);
				TypeText = "(" + type.GetDisplayType(pluginManager) + ")";
			}
			QualifiedName = variable.QualifiedName;
			Tag = variable.QualifiedName;
			IconDescriptor = IconDescriptor.Type;
		}
	}
}
