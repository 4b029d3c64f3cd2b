/*
 * Provides the Run Process function: its designers, a lookup of the process reference stored in
 * its Process property, and reconciliation of its other properties with that process's inputs when
 * references change. ReferencesChanged drops properties that no longer match an input by id and
 * name. It re-adds those it can pair with an input by name or id, keeping their value. It then
 * aligns their type references.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Plugin.Utilities;
using Lanmeno.Beltaro.Common.SDK.Interfaces;
using Lanmeno.Beltaro.Common.SDK.Interfaces.System.Components;
using Lanmeno.Beltaro.Common.SDK.Interfaces.System.Functions;
using Lanmeno.Beltaro.Common.SDK.System.Functions;
using Lanmeno.Beltaro.Plugin.Common.CodeGeneration;
using Lanmeno.Beltaro.Plugin.Common.Types;

namespace Lanmeno.Beltaro.Components.Standard
{
	/// <summary>
	/// Function provider class for the RunProcess function.
	/// </summary>
	public class RunProcess : FunctionProvider, ISystemComponentProvider, IRunProcessFunction
	{
		/// <summary>
		/// Id of the property holding the IProcessReference; reconciliation skips it and
		/// GetProcessReference reads it.
		/// </summary>
		internal const string processPropertyId = "Process";

		private IProcessReference process;

		/// <summary>
		/// Constructs a new RunProcess function.
		/// </summary>
		public RunProcess() { }

		/// <summary>
		/// Constructs a new RunProcess function from a process reference.
		/// </summary>
		/// <param name="process">The reference to the process to be executed.</param>
		public RunProcess(IProcessReference process) : this()
		{
			this.process = process;
		}

		public bool IsVisible { get { return false; } }

		public string IconResourcePath { get { return "/Resources/RunProcess.xaml"; } }

		public override string SearchKeywords { get { return "run process execute"; } }

		public override FunctionDesigner CreateDesigner(IDesignerContext context)
		{
			return new RunProcessDesigner(context, process);
		}

		public override FunctionCodeGenerator CreateCodeGenerator(IFunctionData data)
		{
			throw new Exception("CreateCodeGenerator not implemented for RunProcess.");
		}

		public override FunctionDesigner CreateDesigner(IFunctionData data, IDesignerContext context)
		{
			return new RunProcessDesigner(data, context);
		}

		/// <summary>
		/// Returns the reference to the process that will be executed.
		/// </summary>
		/// <param name="data">The function data for the Run Process function.</param>
		/// <returns>The reference to the process that will be executed.</returns>
		public IProcessReference GetProcessReference(IFunctionData data)
		{
			return GetProcessReference(data.Properties.Values);
		}
		public override IFunctionData ReferencesChanged(IFunctionData data, IReferenceContext context)
		{
			// Without a Process property or a valid process there is nothing to reconcile against,
			// so the base behaviour applies.
			IPropertyData processProperty = data.FindPropertyById(processPropertyId);

			if (processProperty == null)
			{
				return base.ReferencesChanged(data, context);
			}

			IProcessReference processReference = processProperty.GetValue<IProcessReference>();

			if (processReference == null || !processReference.IsValid)
			{
				return base.ReferencesChanged(data, context);
			}

			var inputPropertiesIds = processReference.Input.GetProperties().Select(p => p.Id).ToList();
			var inputPropertiesNames = processReference.Input.GetProperties().Select(p => p.Name).ToList();

			var propertyIdsToRemove = new List<string>();

			foreach (var kvp in data.Properties)
			{
				if (kvp.Key == processPropertyId)
				{
					continue;
				}

				// A property is kept only if its id and its name each appear among the inputs, not
				// necessarily on the same input; otherwise it is queued for removal.
				if (!inputPropertiesIds.Contains(kvp.Key) || !inputPropertiesNames.Contains(kvp.Value.Name))
				{
					propertyIdsToRemove.Add(kvp.Key);
				}
			}

			foreach (var propId in propertyIdsToRemove)
			{
				var propertyToRemove = data.FindPropertyById(propId);
				data = data.RemoveProperty(propertyToRemove);

				// Example: a property with id a and name X, where input a is now named Y, fails
				// the name lookup, is matched by id, and returns as Y with its old value and value
				// usage.
				var newTypeProperty = processReference.Input.GetProperty(propertyToRemove.Name);
				if (newTypeProperty == null)
				{
					newTypeProperty = processReference.Input.GetProperties().FirstOrDefault(p => p.Id == propertyToRemove.Id);
				}

				if (newTypeProperty != null)
				{
					var newProperty = new Property(newTypeProperty.Id, newTypeProperty.Name, newTypeProperty.TypeReference, propertyToRemove.ValueUsage, null)
					{ Value = propertyToRemove.Value };
					data = data.AddProperty(newProperty);
				}
			}

			foreach (ITypeProperty inputProp in processReference.Input.GetProperties())
			{
				IPropertyData inputData = data.FindPropertyById(inputProp.Id);
				// A null current type reference makes the whole expression false, so only
				// differing non-null references are overwritten, in place on the found property.
				if (inputData != null && (!inputData.TypeReference?.Equals(inputProp.TypeReference) ?? false))
				{
					inputData.TypeReference = inputProp.TypeReference;
				}
			}

			return data;
		}

		internal static IProcessReference GetProcessReference(IEnumerable<IPropertyData> properties)
		{
			// Throws when no Process property exists; if one exists but its value is not an
			// IProcessReference, the as cast yields null.
			if (properties.FirstOrDefault(x => x.Id == processPropertyId) == null)
			{
				throw new Exception("No process found.");
			}

			return properties.First(x => x.Id == processPropertyId).Value as IProcessReference;
		}
	}
}
