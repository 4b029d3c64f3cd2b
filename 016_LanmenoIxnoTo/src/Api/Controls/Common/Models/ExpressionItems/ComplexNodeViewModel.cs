/*
 * Builds the expression-builder tree nodes for references, system variables and function groups,
 * loading the nodes under a reference lazily. A reference-based node fills its Children from the
 * reference's properties only when it has no parent or its parent is already loaded. Expanding a
 * node then loads any of its complex children that are not yet loaded, so each level is filled one
 * step ahead of what the user has opened. The other constructors build folder nodes whose children
 * are added at once, and they mark the node as loaded straight away.
 */
using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.Common.Sdk.Manager;
using Lanmeno.IxnoTo.Api.Helpers;
using Lanmeno.IxnoTo.Icons;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Domain.Extensions;
using Lanmeno.Beltaro.Interfaces.Compilation.BeltaroSystem;

namespace Lanmeno.IxnoTo.Api.Controls.Common.Models.ExpressionItems
{
    /// <summary>
    /// Node that is based on a Reference
    /// </summary>
    internal class ComplexNodeViewModel : NodeViewModel
    {
        /// <summary>
        /// Creates a node for the reference
        /// </summary>
        /// <param name="reference">The reference</param>
        /// <param name="parent">The parent node</param>
        /// <param name="pluginManager">The plugin manager</param>
        /// <param name="referenceSelector">An optional reference selector function to specify which nodes are included</param>
        public ComplexNodeViewModel(IReference reference, ComplexNodeViewModel parent, PluginManager pluginManager, System.Func<IReference, bool> referenceSelector = null) : base(parent, pluginManager)
        {
            this.reference = reference;
            this.referenceSelector = referenceSelector;

            // Settings references get a folder icon that swaps on expansion and no Tag, so
            // StartDrag gives them no drag data. Other references get the type icon and their
            // FullName as the Tag, which makes them draggable.
            if (reference.Id == ResourceIds.Settings)
            {
                Icon = IconManager.GetIcon(AppIcon.FolderClosed);
                changeIcon = () =>
                {
                    Icon = IsExpanded ? IconManager.GetIcon(AppIcon.FolderOpen) : IconManager.GetIcon(AppIcon.FolderClosed);
                };
            }
            else
            {
                Icon = Helpers.ImageHelpers.LoadTypeXamlImage();
                Tag = reference.FullName;
                IconDescriptor = IconDescriptor.Type;
            }

            Text = reference.GetDisplayName();

            if (reference?.Type != null)
                TypeText = "(" + reference.Type.GetDisplayType(pluginManager) + ")";

            QualifiedName = reference.FullName;

            // Trace: a root has no parent, so it calls LoadChildren, which creates each child
            // before setting its own isLoaded. Each child therefore sees an unloaded parent and
            // skips loading, so only one level below the root is built up front.
            if (parent == null || parent.isLoaded)
                LoadChildren(referenceSelector);
        }

        /// <summary>
        /// This node has no reference to read properties from, so isLoaded is set to true to keep
        /// LoadChildren from ever running for it.
        /// </summary>
        public ComplexNodeViewModel(IEnumerable<SystemVariableInfo> variables, string qualifiedName, PluginManager pluginManager) : base(null, pluginManager)
        {
            Text = qualifiedName;
            Icon = IconManager.GetIcon(AppIcon.FolderClosed);

            changeIcon = () =>
            {
                Icon = IsExpanded ? IconManager.GetIcon(AppIcon.FolderOpen) : IconManager.GetIcon(AppIcon.FolderClosed);
            };

            foreach (var variable in variables)
                Children.Add(Create(variable, this, pluginManager));

            isLoaded = true;
        }

        public ComplexNodeViewModel(string name, PluginManager pluginManager) : base(null, pluginManager)
        {
            Text = name;
            Icon = IconManager.GetIcon(AppIcon.FolderClosed);

            changeIcon = () =>
            {
                Icon = IsExpanded ? IconManager.GetIcon(AppIcon.FolderOpen) : IconManager.GetIcon(AppIcon.FolderClosed);
            };

            isLoaded = true;
        }

        /// <summary>
        /// The dictionary key becomes the folder text, and each function in the group becomes a
        /// simple leaf node.
        /// </summary>
        public ComplexNodeViewModel(KeyValuePair<string, IEnumerable<SystemFunctionInfo>> functionCollection, PluginManager pluginManager) : base(null, pluginManager)
        {
            Text = functionCollection.Key;
            Icon = IconManager.GetIcon(AppIcon.FolderClosed);

            changeIcon = () =>
            {
                Icon = IsExpanded ? IconManager.GetIcon(AppIcon.FolderOpen) : IconManager.GetIcon(AppIcon.FolderClosed);
            };

            isLoaded = true;

            foreach (var function in functionCollection.Value)
            {
                Children.Add(new SimpleNodeViewModel(function, pluginManager));
            }
        }

        public override bool IsExpanded {
            get => base.IsExpanded;
            set {
                // The base setter also expands every parent up to the root. The loop below passes
                // this node's selector down, and that selector is null for nodes built without a
                // reference.
                base.IsExpanded = value;
                changeIcon?.Invoke();
                Children.OfType<ComplexNodeViewModel>().Where(c => !c.isLoaded).ToList().ForEach(x => x.LoadChildren(referenceSelector));
            }
        }

        /// <summary>
        /// Calling this again does nothing. Properties are filtered by the selector, sorted by
        /// FullName, and the same selector is passed to every child, so the filter applies at each
        /// depth.
        /// </summary>
        public void LoadChildren(System.Func<IReference, bool> referenceSelector = null)
        {
            if (isLoaded)
                return;

            IEnumerable<IReference> references = reference.GetProperties();
            if (referenceSelector != null)
                references = references.Where(p => referenceSelector(p));

            // The loop variable hides the reference field, so Create receives each property rather
            // than this node's own reference.
            foreach (var reference in references.OrderBy(p => p.FullName))
                Children.Add(Create(reference, this, pluginManager, referenceSelector));

            isLoaded = true;
        }

        private readonly Lanmeno.Beltaro.Domain.IReference reference;
        private readonly System.Func<Lanmeno.Beltaro.Domain.IReference, bool> referenceSelector;
        /// <summary>
        /// This is set to true only after all children are added, and that order is what keeps
        /// grandchildren from loading early.
        /// </summary>
        private bool isLoaded;
        /// <summary>
        /// This is null for non-Settings reference nodes, which is why IsExpanded invokes it with
        /// ?.
        /// </summary>
        private readonly System.Action changeIcon;
    }
}
