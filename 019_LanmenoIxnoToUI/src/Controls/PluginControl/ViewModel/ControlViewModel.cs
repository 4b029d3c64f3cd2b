using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using GongSolutions.Wpf.DragDrop;
using Lanmeno.Beltaro.Common.Sdk.Extensions;
using Lanmeno.Beltaro.Common.Sdk.Manager;
using Lanmeno.IxnoTo.Api;
using Lanmeno.IxnoTo.Api.Analytics;

namespace Lanmeno.IxnoTo.UI.Controls.PluginControl.ViewModel
{
    /// <summary>
    /// Plugin control view model
    /// </summary>
    /// <seealso cref="INotifyPropertyChanged" />
    /// <seealso cref="IDragSource" />
    public class ControlViewModel : INotifyPropertyChanged, IDragSource
    {
        private readonly UIController controller;
        private string searchText;
        private bool isShowingInactiveProcessTabs;

        /// <summary>
        /// Initializes a new instance of the <see cref="ControlViewModel"/> class.
        /// </summary>
        /// <param name="controller">The UI controller.</param>
        public ControlViewModel(UIController controller)
        {
            this.controller = controller;
            this.controller.SolutionOpened += controller_SolutionOpened;
            this.controller.SolutionClosed += controller_SolutionClosed;
            Plugins = new ObservableCollection<PluginViewModel>();
            this.controller.PluginManager.PluginsInUseChanged += UpdatePlugins;
        }

        /// <summary>
        /// Gets the plugins collection
        /// </summary>
        public ObservableCollection<PluginViewModel> Plugins { get; }

        /// <summary>
        /// Gets a value indicating whether a solution is loaded.
        /// </summary>
        public bool IsSolutionLoaded => controller.IsSolutionLoaded;

        /// <summary>
        /// Gets or sets the search text.
        /// </summary>
        public string SearchText
        {
            get { return searchText; }
            set
            {
                // An unchanged value raises no refilter and no notification.
                if (searchText != value)
                {
                    // Expanded-search state is reset only when the text goes from non-blank to
                    // blank. It is not reset on every edit.
                    if (string.IsNullOrWhiteSpace(value) && !string.IsNullOrWhiteSpace(searchText))
                    {
                        foreach (var node in Plugins)
                        {
                            if (node is ComplexViewModel)
                                node.ResetExpandedSearch();
                        }
                    }

                    searchText = value;
                    FilterNodes();
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Called when an item has been dragged to this drag source...
        /// </summary>
        /// <param name="dragInfo">The drag info.</param>
        public void StartDrag(IDragInfo dragInfo)
        {
            // While debugging, or with no source item, the drag is refused with no data and no
            // effect.
            if (controller.IsDebugging || dragInfo.SourceItem == null)
            {
                dragInfo.Data = null;
                dragInfo.Effects = DragDropEffects.None;
                return;
            }

            if (!(dragInfo.SourceItem is NodeViewModel node))
                throw new Exception("Dragged item is not of type NodeViewModel.");
            if (!(node.Tag is ItemDescriptor))
                return;

            dragInfo.Data = node.Tag as ItemDescriptor;
            dragInfo.Effects = DragDropEffects.Copy;

            // Only function descriptors show inactive process tabs as drop targets. The flag
            // records this so the cleanup undoes only what was shown.
            if (dragInfo.Data is FunctionItemDescriptor)
            {
                isShowingInactiveProcessTabs = true;
                controller.ShowInactiveProcessTabsForDragDrop();
            }
        }

        /// <summary>
        /// When implemented in a derived class, returns whether a drag can be started with the specified info.
        /// </summary>
        /// <param name="dragInfo">The drag info.</param>
        public bool CanStartDrag(IDragInfo dragInfo)
        {
            return true;
        }

        /// <summary>
        /// Called when an item has been dropped on this drag source with the
        /// <see cref="DragDropEffects" /> specified in the <see cref="IDropInfo.Effects" />
        /// property of the <see cref="IDropInfo" />. The drag source can perform custom clean-up
        /// in this method.
        /// </summary>
        /// <remarks>
        /// This method is not invoked when the <see cref="IDropInfo.Effects" /> property has
        /// the value <see cref="DragDropEffects.Move" /> because the implementation of the drop
        /// target is assumed to have removed the appropriate item from the drag source. To
        /// customize the behaviour, the drop target can explicitly clear the value of the
        /// <see cref="IDropInfo.Effects" /> property of the <see cref="IDropInfo" /> in its
        /// <see cref="IDropTarget.DragDrop" /> method.
        /// </remarks>
        /// <param name="dropInfo">The drop info.</param>
        public void Dropped(IDropInfo dropInfo)
        {
            RemoveDragDropIndicatorsFromTabs();
        }

        /// <summary>
        /// Called after Dropped() when an drag/drop operation is finished?
        /// </summary>
        /// <param name="operationResult">Specifies the status of the DragDrop operation... This allows IDragSource and IDropTarget
        /// to be informed prior to the Drag item(s) being cleaned up instead of relying on the GiveFeedback property
        /// to be altered one final time... Prior method of informing of the drop effect is still respected...</param>
        /// <param name="dragInfo">
        /// Provides information about the dragged data. This is only for use when
        /// DataObject.DoDragDrop was used to drag and drop data and not for use with the
        /// MODE.ELEMENT structure that can move an UIElement around on a canvas or panel...
        /// </param>
        public void DragDropOperationFinished(DragDropEffects operationResult, IDragInfo dragInfo)
        {
        }

        /// <summary>
        /// Called upon the DND operation being cancelled.
        /// </summary>
        public void DragCancelled()
        {
            RemoveDragDropIndicatorsFromTabs();
        }

        /// <summary>
        /// Called when an exception occurs inside the TryCatch block. This method provides the
        /// opportunity to handle the exception.
        /// </summary>
        /// <param name="exception">
        /// The exception.
        /// Is always a <see cref="ArgumentNullException"/> in the DragDropManager.
        /// </param>
        /// <returns>
        /// True if the exception was handled, otherwise false.
        /// </returns>
        public bool TryCatchOccurredException(Exception exception)
        {
            return true;
        }

        private void RemoveDragDropIndicatorsFromTabs()
        {
            // Both Dropped and DragCancelled call this. The flag makes the tab indicators be
            // removed once per drag.
            if (isShowingInactiveProcessTabs)
            {
                isShowingInactiveProcessTabs = false;
                controller.RemoveDragDropIndicatorsFromProcessTabs();
            }
        }

        private void controller_SolutionOpened(string _)
        {
            OnPropertyChanged(nameof(IsSolutionLoaded));
        }

        private void controller_SolutionClosed(string _, string __)
        {
            // Clearing the search through the setter also resets expanded-search state and
            // refilters.
            SearchText = null;
            OnPropertyChanged(nameof(IsSolutionLoaded));
        }

        private void UpdatePlugins(object sender, EventArgs args)
        {
            // Plugins is changed inside a Dispatcher.Invoke so the bound collection is updated on
            // the UI thread. When Application.Current is null, nothing is updated.
            Application.Current?.Dispatcher.Invoke(() =>
            {
                // When the manager has no plugins, everything is cleared at once instead of being
                // removed one by one.
                if (!controller.PluginManager.Plugins.Any())
                {
                    Plugins.Clear();
                }
                else
                {
                    // Adding before removing keeps insertion positions valid, because both steps
                    // only ever look at the current Plugins contents.
                    AddPlugins();
                    RemovePlugins();
                }
            });
        }

        private void AddPlugins()
        {
            var comparer = new PluginDescriptorComparer();
            foreach (var pluginDescriptor in controller.PluginManager.Plugins)
            {
                var existingPlugins = Plugins.Select(p => p.Tag as PluginDescriptor);
                if (!existingPlugins.Any(p => p.Identity.Equals(pluginDescriptor.Identity)))
                {
                    // Standard plugins start expanded and others start collapsed.
                    var plugin = new PluginViewModel(pluginDescriptor, controller)
                    {
                        IsExpanded = pluginDescriptor.IsStandardPlugin()
                    };
                    // The existing plugin that sorts after the new one, if there is one.
                    // existingPlugins is a deferred query, so it reflects plugins inserted earlier
                    // in this loop. Example: with [Standard X, B, D], a new non-standard C is
                    // inserted before D. When nothing sorts after it, the new plugin is appended.
                    var previousDescriptor = existingPlugins.FirstOrDefault(p => comparer.Compare(p, pluginDescriptor) > 0);
                    if (previousDescriptor == null)
                    {
                        Plugins.Add(plugin);
                    }
                    else
                    {
                        Plugins.Insert(
                            Plugins.IndexOf(Plugins.First(p => p.Tag == previousDescriptor)),
                            plugin);
                    }

                    // A plugin that arrives while a search is active is filtered straight away, so
                    // it does not show unfiltered.
                    if (!string.IsNullOrEmpty(SearchText))
                    {
                        plugin.ResetExpandedSearch();
                        FilterNode(plugin);
                    }
                }
            }
        }

        private void RemovePlugins()
        {
            // Iterates over a copy, because removing from the ObservableCollection while
            // enumerating it would throw.
            foreach (var existingPlugin in Plugins.ToList())
            {
                if (!controller.PluginManager.Plugins.Any(
                    p => p.Identity.Equals((existingPlugin.Tag as PluginDescriptor).Identity)))
                {
                    Plugins.Remove(existingPlugin);
                }
            }
        }

        private void FilterNodes()
        {
            // Analytics are logged on every search change with non-empty text, including
            // whitespace-only text.
            if (!string.IsNullOrEmpty(SearchText))
            {
                DesignerAnalyticsPlugins.PluginFilterInstalled(DesignerAnalyticsClient.Log);
            }
            foreach (var node in Plugins)
            {
                FilterNode(node);
            }
        }

        private void FilterNode(PluginViewModel node)
        {
            node.SetVisibility(SearchText);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region Nested type
        class PluginDescriptorComparer : IComparer<PluginDescriptor>
        {
            public int Compare(PluginDescriptor x, PluginDescriptor y)
            {
                // Descriptors with equal hash codes compare as equal.
                if (x.GetHashCode() == y.GetHashCode())
                    return 0;
                // Standard plugins sort before non-standard ones, and titles decide within each
                // group.
                if (x.IsStandardPlugin() && !y.IsStandardPlugin())
                    return -1;
                if (!x.IsStandardPlugin() && y.IsStandardPlugin())
                    return 1;
                // A culture-sensitive comparison where a null title sorts first.
                return string.Compare(x.Title, y.Title);
            }
        }
        #endregion
    }
}
