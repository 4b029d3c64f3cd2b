using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GongSolutions.Wpf.DragDrop;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Interfaces.Compilation.BeltaroSystem;
using Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties;
using Lanmeno.IxnoTo.Api.Controls.Common.Models.ExpressionItems;
using Lanmeno.IxnoTo.Api.Helpers;

namespace Lanmeno.IxnoTo.Api.Controls.ResourcesControl
{
    /// <summary>
    /// Interaction logic for ResourcesControl.xaml: the variables, system variables and system
    /// functions an expression can use, to be dragged or double-clicked into the expression editor.
    /// </summary>
    public partial class ResourcesControl : UserControl, IDragSource
    {
        /// <summary>
        /// Saved column widths are keyed by column position, like the expression editor's rows.
        /// </summary>
        private const string ColumnKeyFormat = "ResourcesControl_Column_{0}";

        public ResourcesControl()
        {
            InitializeComponent();
            MouseDoubleClick += ResourcesControl_MouseDoubleClick;
        }

        /// <summary>
        /// Lists the references in scope (filtered for the edited property when there is one),
        /// the system variables and one folder of system functions per type.
        /// </summary>
        public void ShowValues(ScopedData scopedData, UIController controller, IDesignerProperty modifiedProperty)
        {
            var pluginManager = controller.PluginManager;
            var nodes = NodeViewModel.CreateAll(scopedData, pluginManager, modifiedProperty).ToList();

            if (scopedData.SysVariables.Any())
                nodes.Add(NodeViewModel.Create(scopedData.SysVariables, pluginManager));

            foreach (var type in SystemFunctionHelpers.GetSystemFunctionTypes())
            {
                nodes.Add(new ComplexNodeViewModel(
                    new KeyValuePair<string, IEnumerable<SystemFunctionInfo>>(type.Name, SystemFunctionHelpers.GetSystemFunctionsForType(type)),
                    pluginManager));
            }

            resourceTreeView.ItemsSource = nodes;
        }

        #region Layout Persistence

        public void ApplyAdditionalLayoutInfo(Dictionary<string, string> layoutInfo)
        {
            var converter = new GridLengthConverter();
            for (var i = 0; i < resourcesGrid.ColumnDefinitions.Count; i++)
            {
                // Columns without a saved key keep their XAML width.
                if (layoutInfo.TryGetValue(string.Format(ColumnKeyFormat, i), out var width))
                    resourcesGrid.ColumnDefinitions[i].Width = (GridLength)converter.ConvertFromString(width);
            }
        }

        public void FetchAdditionalLayoutInfo(Dictionary<string, string> layoutInfo)
        {
            var converter = new GridLengthConverter();
            for (var i = 0; i < resourcesGrid.ColumnDefinitions.Count; i++)
                layoutInfo.Add(string.Format(ColumnKeyFormat, i), converter.ConvertToString(resourcesGrid.ColumnDefinitions[i].Width));
        }

        #endregion

        /// <summary>
        /// Replaces the editor's selected text with the double-clicked resource; the editor's own
        /// handler then puts the caret after it. The editor is this control's data context.
        /// </summary>
        private void ResourcesControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (DataContext is not Editors.ExpressionEditor.ExpressionEditor editor || resourceTreeView.SelectedItem is not NodeViewModel node)
                return;

            var text = node.Tag switch
            {
                string name => name,
                SystemFunctionInfo systemFunction => systemFunction.TemplateExpression,
                _ => null
            };
            if (text == null)
                return;

            var start = editor.TextSelectionStart;
            editor.ExpressionContent = (editor.ExpressionContent ?? string.Empty).Remove(start, editor.TextSelectionLength).Insert(start, text);
            editor.TextSelectionStart = start;
            editor.TextSelectionLength = text.Length;
        }

        #region IDragSource implementation

        /// <summary>
        /// The dragged node decides what the drag carries.
        /// </summary>
        public void StartDrag(IDragInfo dragInfo)
        {
            (dragInfo.SourceItem as NodeViewModel)?.StartDrag(dragInfo);
        }

        public bool CanStartDrag(IDragInfo dragInfo)
        {
            return dragInfo.SourceItem is NodeViewModel;
        }

        public void Dropped(IDropInfo dropInfo) { }

        public void DragDropOperationFinished(DragDropEffects operationResult, IDragInfo dragInfo) { }

        public void DragCancelled() { }

        public bool TryCatchOccurredException(Exception exception)
        {
            // Returning true marks any drag exception as handled, as the nodes do.
            return true;
        }

        #endregion
    }
}
