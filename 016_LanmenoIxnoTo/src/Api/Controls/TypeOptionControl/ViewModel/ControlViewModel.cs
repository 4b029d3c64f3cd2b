/*
 * Builds the node tree for choosing a type from the controller's PluginManager and the current
 * solution. If neither custom nor plugin types are requested, the tree is flat and the built-in
 * group's children go straight to the top level. Otherwise the top level holds the built-in group
 * and the solution's custom-type group, each only if it is non-empty. After them come one group
 * per unique plugin type name, in name order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Lanmeno.Beltaro.Common.Sdk.Manager;
using Lanmeno.IxnoTo.Api.Extensions;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Domain.Extensions;
using static Lanmeno.Beltaro.Sdk.UI.Controls.TypeReferenceSelector;

namespace Lanmeno.IxnoTo.Api.Controls.TypeOptionControl.ViewModel
{
	internal class ControlViewModel : IControlViewModel
	{
		public bool IsHierarchy { get; }

		public ObservableCollection<NodeViewModel> Children { get; }

		public ControlViewModel(UIController controller,
			bool includeDefault,
			bool includeBuiltInListTypes,
			bool includeCustomTypes,
			DisplayOption includeBuiltInCompiledTypes,
			string compiledTypes,
			bool includePluginTypes)
		{
			// Skips a group that is null or has no children, so empty headings never appear.
			void AddIfNotEmpty(ComplexNodeViewModel node)
			{
				if (node != null && node.Children.Any())
				{
					Children.Add(node);
				}
			}

			if (controller == null)
				throw new ArgumentNullException(nameof(controller));

			// Children is the child collection of this unnamed node, which is not kept otherwise.
			var tempNode = new ComplexNodeViewModel(null);

			Children = tempNode.Children;

			// Built before the mode is chosen because both the flat and the hierarchical layouts
			// use it.
			var builtInTypesNode = GetBuiltInTypesNode(controller, includeDefault, includeBuiltInListTypes, includeBuiltInCompiledTypes, compiledTypes);

			IsHierarchy = includeCustomTypes || includePluginTypes;

			if (!IsHierarchy)
			{
				if (builtInTypesNode != null)
					foreach (var node in builtInTypesNode.Children)
						Children.Add(node);
				// In flat mode the custom-type and plugin-type sources are not queried at all.
				return;
			}

			AddIfNotEmpty(builtInTypesNode);

			AddIfNotEmpty(GetSolutionCustomTypesNode(controller, includeCustomTypes));

			foreach (var node in GetPluginTypesNodes(controller, includePluginTypes))
				Children.Add(node);
		}

		/// <summary>
		/// Returns the built-in types node.
		/// </summary>
		/// <remarks>
		/// Iterates over the PluginManager's standard types, which are exposed by the Common.Sdk.
		/// </remarks>
		private ComplexNodeViewModel GetBuiltInTypesNode(UIController controller, bool includeDefault, bool includeBuiltInListTypes, DisplayOption includeBuiltInCompiledTypes, string compiledTypes)
		{
			// Title and icon come from the first standard type's plugin; if there are no standard
			// types, no built-in group is produced.
			var standardPlugin = controller.PluginManager.StandardTypes.FirstOrDefault();

			if (standardPlugin == null)
			{
				return null;
			}

			var builtInTypesNode = new ComplexNodeViewModel(standardPlugin.Plugin.Title, standardPlugin.Plugin.GetImageTemplate());

			// Child order is "None" first when includeDefault is true, then compiled types sorted
			// by name, then list types in PluginManager order.
			foreach (var childNode in GetBuiltInTypesNodes(GetBuiltInCompiledTypes(controller, includeBuiltInCompiledTypes, compiledTypes), includeDefault)
				.Concat(GetStandardListTypesNodes(controller, includeBuiltInListTypes)))
			{
				builtInTypesNode.Children.Add(childNode);
			}

			return builtInTypesNode;
		}

		private IEnumerable<NodeViewModel> GetBuiltInTypesNodes(IEnumerable<TypeItemDescriptor> itemDescriptors, bool includeDefault)
		{
			if (includeDefault)
				yield return new SimpleNodeViewModel("None", "None", null);

			foreach (var itemDescriptor in itemDescriptors)
			{
				yield return new SimpleNodeViewModel(itemDescriptor);
			}
		}

		private IEnumerable<NodeViewModel> GetStandardListTypesNodes(UIController controller, bool includeBuiltInListTypes)
		{
			if (!includeBuiltInListTypes)
			{
				return Enumerable.Empty<NodeViewModel>();
			}

			// This query is deferred and runs when GetBuiltInTypesNode enumerates it.
			return from standardItem in controller.PluginManager.StandardTypes
				   where standardItem.TypeReference.IsList
				   select new SimpleNodeViewModel(standardItem);
		}

		/// <summary>
		/// Returns the solution custom type node.
		/// </summary>
		private ComplexNodeViewModel GetSolutionCustomTypesNode(UIController controller, bool includeCustomTypes)
		{
			// Null when no solution is open; the caller's AddIfNotEmpty then skips the group.
			var solution = controller?.CurrentSolution?.DomainItem;

			if (!includeCustomTypes || solution == null)
			{
				return null;
			}

			return GetCustomTypesNode(solution);
		}

		private IEnumerable<ComplexNodeViewModel> GetPluginTypesNodes(UIController controller, bool includePluginTypes)
		{
			if (!includePluginTypes)
				return Enumerable.Empty<ComplexNodeViewModel>();

			// Standard types are removed, so plugin groups never repeat the built-in entries.
			var descriptors = controller.PluginManager.Types.Except(controller.PluginManager.StandardTypes).Select(i => new ItemDescriptorInfo(i, true)).ToArray();
			// Names are sorted with the default string comparer, and each group's icon comes from
			// the plugin of the first descriptor with that name.
			var uniqueNameNodes = from uniqueName in descriptors.GetUniqueNames().OrderBy(s => s)
								  select new ComplexNodeViewModel(uniqueName, descriptors, descriptors.GetByName(uniqueName).First().Descriptor.Plugin.GetImageTemplate());
			return uniqueNameNodes;
		}

		private static IEnumerable<TypeItemDescriptor> GetBuiltInCompiledTypes(UIController controller, DisplayOption includeStandardCompiledTypes, string compiledTypes)
		{
			// Null is treated as an empty list, so Whitelisted then matches nothing.
			if (compiledTypes == null)
				compiledTypes = string.Empty;

			switch (includeStandardCompiledTypes)
			{
				case DisplayOption.All:
					return controller.PluginManager.StandardTypes
					.Where(t => t.TypeReference.IsCompiled)
					.OrderBy(t => t.Name);

				case DisplayOption.Whitelisted:
					// For example, "Int32; String,|Guid" is lower-cased and split into "int32", "
					// string" and "guid", then trimmed. Type names are lower-cased before the
					// comparison, so the match ignores case.
					var typeNames = from typeName in compiledTypes.ToLower().Split(new [] {';', ',', '|'}, StringSplitOptions.RemoveEmptyEntries) select typeName.Trim();
					return controller.PluginManager.StandardTypes
					.Where(t => t.TypeReference.IsCompiled && typeNames.Contains(t.Name.ToLower()))
					.OrderBy(t => t.Name);

				case DisplayOption.None:
					return Enumerable.Empty<TypeItemDescriptor>();

				default:
					// Any value outside the three handled options is rejected.
					throw new NotSupportedException($"Unknown display option [{includeStandardCompiledTypes}] specified.");
			}
		}

		/// <summary>
		/// Gets the specified <see cref="ItemContainer"/> and any child folders and custom types.
		/// </summary>
		/// <param name="container">The container to recurse for any child folders and custom types.</param>
		/// <returns>The <see cref="ItemContainer"/> and any child folders and custom types.</returns>
		private static ComplexNodeViewModel GetCustomTypesNode(ItemContainer container)
		{
			// Applies when the solution is null.
			if (container == null)
				return null;

			var complexNodeViewModel = new ComplexNodeViewModel(container.Name);

			// Subfolders come first and custom types after them, each group sorted by name. A
			// folder with no types still produces a node, because the recursion returns null only
			// for a null container.
			IEnumerable<NodeViewModel> childFolders = from folder in container.Items.OfType<Folder>().OrderBy(f => f.Name)
													  select GetCustomTypesNode(folder) into folderNode
													  where folderNode != null
													  select folderNode;
			foreach (var childFolder in childFolders) complexNodeViewModel.Children.Add(childFolder);

			var childTypes = from customType in container.Items.OfType<CustomType>().OrderBy(f => f.Name)
							 select new SimpleNodeViewModel(customType);
			foreach (var childType in childTypes) complexNodeViewModel.Children.Add(childType);

			return complexNodeViewModel;
		}
	}
}
