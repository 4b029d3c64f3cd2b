using GongSolutions.Wpf.DragDrop;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Lanmeno.Beltaro.AssemblyResolution;
using Lanmeno.Beltaro.Common.Sdk.Manager;
using Lanmeno.IxnoTo.Api.Helpers;
using Lanmeno.IxnoTo.Icons;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Domain.Extensions;
using Lanmeno.Beltaro.Interfaces.Compilation.Expressions;
using Lanmeno.Beltaro.Interfaces.Compilation.BeltaroSystem;
using Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.IxnoTo.Api.Controls.Common.Models.ExpressionItems
{
    /// <summary>
    /// A node base
    /// </summary>
    public abstract class NodeViewModel : INotifyPropertyChanged, IDragSource
    {
        private bool isExpanded;
        private bool isSelected;
        private ControlTemplate icon;

        /// <summary>
        /// This is used when no property is being edited: it is object-typed and reads values.
        /// Because object is excluded from the assignability test, resources then show only when
        /// they have displayable children.
        /// </summary>
        private static readonly IDesignerProperty defaultProperty = new PlaceHolderProperty(
                        "Default",
                        Resolver.Get<ITypeReferenceFactory>().CreateCompiled(typeof(object)),
                        ValueUseOption.Dynamic, null);

        protected PluginManager pluginManager;

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parent">The optional parent node</param>
        /// <param name="pluginManager">The plugin manager</param>
        protected NodeViewModel(NodeViewModel parent, PluginManager pluginManager)
        {
            Parent = parent;
            this.pluginManager = pluginManager;
            Children = new ObservableCollection<NodeViewModel>();
            isSelected = false;
            isExpanded = false;
        }

        /// <summary>
        /// A node that holds the system variables
        /// </summary>
        /// <param name="variables">The system variables</param>
        /// <param name="pluginManager">The plugin manager</param>
        public static NodeViewModel Create(IEnumerable<SystemVariableInfo> variables, PluginManager pluginManager) => new ComplexNodeViewModel(variables, ResourceIds.System, pluginManager);

        /// <summary>
        /// Creates all root nodes for the expression builder
        /// </summary>
        /// <param name="scopedData">The scoped data</param>
        /// <param name="pluginManager">The plugin manager</param>
        /// <param name="editedProperty">The optional value reference to filter values</param>
        public static IEnumerable<NodeViewModel> CreateAll(ScopedData scopedData, PluginManager pluginManager, IDesignerProperty editedProperty = null)
        {
            // With no edited property, references are filtered as if an object-typed value were
            // being read.
            Func<IReference, bool> referenceSelector = editedProperty == null ? ShouldDisplayItem : (r) => ShouldDisplayItemForEditedProperty(r, editedProperty);
            return CreateAll(scopedData, pluginManager, referenceSelector);
        }

        /// <summary>
        /// Creates all root nodes for the expression builder
        /// </summary>
        /// <param name="scopedData">The scoped data</param>
        /// <param name="pluginManager">The plugin manager</param>
        /// <param name="referenceSelector">Selector that determines whether a given reference should be added to the tree</param>
        public static IEnumerable<NodeViewModel> CreateAll(ScopedData scopedData, PluginManager pluginManager, Func<IReference, bool> referenceSelector)
        {
            // The query is deferred, so every enumeration runs the selector again and builds new
            // node instances.
            return scopedData.References
                .Where(referenceSelector)
                .Select(r => Create(r, null, pluginManager, referenceSelector));
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Finds a Node by qualified name
        /// </summary>
        /// <param name="qualifiedName"></param>
        /// <returns></returns>
        public NodeViewModel Find(string qualifiedName)
        {
            // This is a depth-first, pre-order search that returns the first match. Only children
            // that are already loaded are searched.
            if (QualifiedName.Equals(qualifiedName)) return this;

            foreach (var child in Children)
            {
                var returnValue = child.Find(qualifiedName);
                if (returnValue != null) return returnValue;
            }

            return null;
        }
        #endregion

        #region Drag and drop implementation
        /// <summary>
        /// Implements the start drag method for the <see cref="IDragSource"/> interface
        /// </summary>
        /// <param name="dragInfo"></param>
        public void StartDrag(IDragInfo dragInfo)
        {
            // Only string and SystemFunctionInfo tags start a drag. For any other tag Data stays
            // unset, even though CanStartDrag always returns true.
            if (Tag is string || Tag is SystemFunctionInfo)
            {
                dragInfo.Data = Tag;
                dragInfo.Effects = DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Scroll;
            }
        }

        /// <summary>
        /// Implements the can start drag method for the <see cref="IDragSource"/> interface
        /// </summary>
        /// <param name="dragInfo"></param>
        /// <returns></returns>
        public bool CanStartDrag(IDragInfo dragInfo)
        {
            return true;
        }

        /// <summary>
        /// Implements the dropped method for the <see cref="IDragSource"/> interface
        /// </summary>
        /// <param name="dropInfo"></param>
        public void Dropped(IDropInfo dropInfo)
        {
        }

        /// <summary>
        /// Implements the drag drop operation finished method for the <see cref="IDragSource"/> interface
        /// </summary>
        /// <param name="operationResult"></param>
        /// <param name="dragInfo"></param>
        public void DragDropOperationFinished(DragDropEffects operationResult, IDragInfo dragInfo)
        {
        }
        /// <summary>
        /// Implements the drag cancelled method for the <see cref="IDragSource"/> interface
        /// </summary>
        public void DragCancelled()
        {
        }

        /// <summary>
        /// Implements the try catch occurred exception method for the <see cref="IDragSource"/> interface
        /// </summary>
        /// <param name="exception"></param>
        /// <returns></returns>
        public bool TryCatchOccurredException(Exception exception)
        {
            // Returning true reports the exception to the drag-drop library as handled.
            return true;
        }
        #endregion

        #region Public Proprties
        /// <summary>
        /// Returns the parent of this item in the expression list
        /// </summary>
        public NodeViewModel Parent { get; }

        /// <summary>
        /// Returns a collection of child nodes
        /// </summary>
        public ObservableCollection<NodeViewModel> Children { get; }

        /// <summary>
        /// Gets the Node's tag, the qualified name in the case of a variable, If empty then the node is not draggable
        /// </summary>
        public object Tag { get; protected set; }

        /// <summary>
        /// Gets the Text for the node
        /// </summary>
        public string Text { get; protected set; }

        /// <summary>
        /// Gets the display type for the node
        /// </summary>
        public string TypeText { get; protected set; }

        /// <summary>
        /// Gets the description of the field
        /// </summary>
        public string Description { get; protected set; }

        /// <summary>
        /// Gets the qualified name
        /// </summary>
        public string QualifiedName { get; protected set; }

        /// <summary>
        /// Gets the icon for the node, if null an icon representing the type should be created
        /// </summary>
        public ControlTemplate Icon
        {
            get { return icon; }
            protected set
            {
                if (value == icon) return;
                icon = value;
                OnPropertyChanged(nameof(Icon));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this is expanded
        /// </summary>
        public virtual bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                // Change notification fires only on a real change, but the walk up to the parents
                // below runs even when the value is unchanged.
                if (value != isExpanded)
                {
                    isExpanded = value;
                    OnPropertyChanged(nameof(IsExpanded));
                }

                // Expand all the way up to the root.
                if (isExpanded && (Parent != null))
                    Parent.IsExpanded = true;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this node is selected
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (value != isSelected)
                {
                    isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }

        /// <summary>
        /// Gets the overlay icon type
        /// </summary>
        public IconDescriptor IconDescriptor { get; protected set; }
        #endregion

        #region static creation methods
        /// <summary>
        /// Creates a simple node with a coded icon
        /// </summary>
        /// <param name="item"></param>
        /// <param name="icon"></param>
        /// <param name="pluginManager">The plugin manager</param>
        /// <returns></returns>
        public static NodeViewModel Create(object item, ControlTemplate icon, PluginManager pluginManager)
        {
            // The item becomes the Tag as well as the text, so a string item makes a draggable
            // node.
            return Create(item.ToString(), icon, item, pluginManager);
        }

        /// <summary>
        /// Create an instance of this object with a hard coded text and an icon
        /// </summary>
        /// <param name="text"></param>
        /// <param name="icon"></param>
        /// <param name="tag">The model behind the Node</param>
        /// <param name="pluginManager">The plugin manager</param>
        /// <returns></returns>
        public static NodeViewModel Create(string text, ControlTemplate icon, object tag, PluginManager pluginManager)
        {
            return new SimpleNodeViewModel(pluginManager)
            {
                Text = text,
                Icon = icon,
                Tag = tag
            };
        }

        /// <summary>
        /// A node that is based on a reference
        /// </summary>
        internal static NodeViewModel Create(IReference reference, ComplexNodeViewModel parent, PluginManager pluginManager, Func<IReference, bool> referenceSelector = null)
        {
            // Only a non-list reference with properties becomes an expandable node. Lists are
            // always leaves.
            if (IsComplexReference(reference))
                return new ComplexNodeViewModel(reference, parent, pluginManager, referenceSelector);
            else
                return new SimpleNodeViewModel(reference, parent, pluginManager);
        }

        /// <summary>
        /// Creates a simple node from a system variable information
        /// </summary>
        internal static NodeViewModel Create(SystemVariableInfo variable, ComplexNodeViewModel parent, PluginManager pluginManager)
        {
            return new SimpleNodeViewModel(variable, parent, pluginManager);
        }
        #endregion

        #region Private Methods

        #region INPC
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        private static bool ShouldDisplayItem(IReference reference)
        {
            return ShouldDisplayItemForEditedProperty(reference, defaultProperty);
        }

        /// <summary>
        /// Returns true iff a reference for this value reference.
        /// </summary>
        /// <param name="reference"></param>
        /// <param name="editedProperty"></param>
        /// <returns></returns>
        private static bool ShouldDisplayItemForEditedProperty(IReference reference, IDesignerProperty editedProperty)
        {
            return ShouldDisplayItemForEditedProperty(reference, editedProperty, new HashSet<ITypeReference>());
        }           

        /// <summary>
        /// Returns true iff a reference should be displayed if the editing the specified designer property
        /// </summary>
        /// <param name="reference">The variable reference</param>
        /// <param name="editedProperty">The designer property being edited</param>
        /// <param name="checkedTypeReferences">The type references that have already been checked</param>
        private static bool ShouldDisplayItemForEditedProperty(IReference reference, IDesignerProperty editedProperty, ISet<ITypeReference> checkedTypeReferences)
        {
            // Each child gets its own copy of the set, holding the types on the path from the
            // top-level reference. A type seen earlier on that path counts as not displayable,
            // which stops recursion through self-referencing types.
            if (checkedTypeReferences.Contains(reference.Type))
                return false;
            checkedTypeReferences.Add(reference.Type);

            // A resource shows when the edited property's compiled, non-object type can hold it,
            // or when any of its children would show.
            if (reference.Type.IsResource)
            {
                return (editedProperty.TypeReference != null &&
                        editedProperty.TypeReference.IsCompiled &&
                        editedProperty.TypeReference.GetUnderlyingType() != typeof(object) &&
                        editedProperty.TypeReference.GetUnderlyingType().IsAssignableFrom(reference.Type.GetUnderlyingType())) ||
                       HasChildrenToDisplayForEditedProperty(reference, editedProperty, checkedTypeReferences);
            }

            // Empty process interface items
            if (IsEmptyInputOutput(reference)) 
                return false;

            // This is true when the reference has any property path entries.
            var hasChildren = reference.PropertyPath.Any();

            // Access must suit the usage: reading needs Read or ReadWrite, and writing needs Write
            // or ReadWrite. A complex reference with an empty path then qualifies on its own only
            // when writing. Because && binds tighter than ||, the trailing children check is an
            // alternative to all of this.
            return (
                (editedProperty.ValueUsage == ValueUseOption.Dynamic
                    && (reference.Access == AccessType.Read || reference.Access == AccessType.ReadWrite)) ||
                (editedProperty.ValueUsage == ValueUseOption.ValueWriting
                    && (reference.Access == AccessType.Write || reference.Access == AccessType.ReadWrite))) &&
                (hasChildren || editedProperty.ValueUsage == ValueUseOption.ValueWriting || !IsComplexReference(reference))
                || HasChildrenToDisplayForEditedProperty(reference, editedProperty, checkedTypeReferences);
        }

        private static bool HasChildrenToDisplayForEditedProperty(IReference reference, IDesignerProperty editedProperty, ISet<ITypeReference> checkedTypeReferences)
        {
            // Write-only complex references are never descended into.
            return IsComplexReference(reference) && reference.Access != AccessType.Write &&
                reference.GetProperties().Any(p => ShouldDisplayItemForEditedProperty(p, editedProperty, new HashSet<ITypeReference>(checkedTypeReferences)));
        }

        private static bool IsComplexReference(IReference reference)
        {
            // A list type is a leaf even if it has properties.
            return !reference.Type.IsList && reference.GetProperties().Any();
        }

        private static bool IsProcessInterface(IReference reference)
        {
            // Process interface types are recognised only by the suffix of their type Id.
            return reference.Type.Id.EndsWith("_Parameters") || reference.Type.Id.EndsWith("_Result");
        }

        private static bool IsSettings(IReference reference)
        {
            // All three tests must hold: a custom type reference whose Name and Id are both
            // Settings.
            return reference.Type is Domain.CustomTypeReference.ICustomTypeReference
                && reference.Type.Name == "Settings"
                && reference.Type.Id.Equals("Settings");
        }

        private static bool IsEmptyInputOutput(IReference reference)
        {
            // Process interface or settings references with no properties are hidden, since they
            // would show as empty nodes.
            return (IsProcessInterface(reference) || IsSettings(reference)) && !reference.GetProperties().Any();
        }

        #endregion
    }
}
