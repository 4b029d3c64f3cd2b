/*
 * Builds the node list a value-option control shows: a system-variables node (unless turned off)
 * followed by nodes for the scoped data, plus optional items added later. Items places optional
 * nodes ahead of the main ones, and adding one raises PropertyChanged for Items so bound views
 * read the list again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Lanmeno.IxnoTo.Api.Controls.Common.Models.ExpressionItems;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties;

namespace Lanmeno.IxnoTo.Api.Controls.ValueOptionControl
{
    class ControlViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Filled only by the constructors and not changed afterward in this class.
        /// </summary>
        private readonly List<NodeViewModel> mainItems = new List<NodeViewModel>();
        private readonly List<NodeViewModel> optionalItems = new List<NodeViewModel>();

        public ControlViewModel() { }

        public ControlViewModel(UIController controller, ScopedData scopedData, bool displaySystemVariables = true, IDesignerProperty editedProperty = null)
        {
            if (displaySystemVariables)
            {
                mainItems.Add(NodeViewModel.Create(scopedData.SysVariables, controller.PluginManager));
            }

            mainItems.AddRange(NodeViewModel.CreateAll(scopedData, controller.PluginManager, editedProperty));
        }
        
        public ControlViewModel(UIController controller, ScopedData scopedData, bool displaySystemVariables, Func<IReference, bool> referenceSelector)
        {
            if (displaySystemVariables)
            {
                mainItems.Add(NodeViewModel.Create(scopedData.SysVariables, controller.PluginManager));
            }

            mainItems.AddRange(NodeViewModel.CreateAll(scopedData, controller.PluginManager, referenceSelector));
        }

        /// <summary>
        /// Computed on each read rather than stored, so one optional and three main nodes give four
        /// entries with the optional one first.
        /// </summary>
        public IEnumerable<NodeViewModel> Items => optionalItems.Concat(mainItems);

        public void AddOptionalItem(object item, ControlTemplate icon, UIController controller)
        {
            optionalItems.Add(NodeViewModel.Create(item, icon, controller.PluginManager));
            // Items has no setter, so this event is the only notice that the sequence grew.
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(Items)));
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
