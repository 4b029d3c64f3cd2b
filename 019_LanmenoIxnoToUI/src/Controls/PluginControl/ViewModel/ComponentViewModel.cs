/*
 * Wraps an item descriptor as a node in the plugin tree: the constructor derives its display text,
 * icon and Tag, and sets up a help command. SetVisibility filters the node by search text, and
 * FindReferences hands the descriptor to the UI controller.
 */
using System.Windows.Input;
using Lanmeno.Beltaro.Common.Sdk.Manager;
using Lanmeno.IxnoTo.Api;
using Lanmeno.IxnoTo.Api.Extensions;
using Lanmeno.IxnoTo.UI.Helpers;
using Lanmeno.Beltaro.Domain.Extensions;
using Lanmeno.Beltaro.Sdk.UI.Commands;

namespace Lanmeno.IxnoTo.UI.Controls.PluginControl.ViewModel
{
    /// <summary>
    /// Component view model class
    /// </summary>
    /// <seealso cref="NodeViewModel" />
    public class ComponentViewModel : NodeViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ComponentViewModel"/> class.
        /// </summary>
        /// <param name="itemDescriptor">The item descriptor.</param>
        /// <param name="parent">The parent node.</param>
        /// <param name="uiController">The UI controller.</param>
        public ComponentViewModel(ItemDescriptor itemDescriptor, NodeViewModel parent, UIController uiController) : base(parent)
        {
            // The display name is built so that it never includes the plugin title.
            Text = itemDescriptor.GetDisplayName(new ItemDescriptorExtensions.DisplayNameOptions(ItemDescriptorExtensions.IncludePluginTitleOption.Never, true));
            Icon = itemDescriptor.GetImageTemplate();
            Tag = itemDescriptor;
            // The lambda captures the descriptor, so the command opens the HelpUrl it had at
            // construction.
            DisplayHelpCommand = new DelegateCommand(() => WebHelper.DisplayHelp(itemDescriptor.HelpUrl));
            UIController = uiController;
            ItemDescriptor = itemDescriptor;
        }

        public ICommand DisplayHelpCommand { get; }
        private UIController UIController { get; }
        private ItemDescriptor ItemDescriptor { get; }

        internal override void SetVisibility(string searchText)
        {
            var itemDescriptor = Tag as ItemDescriptor;
            // A blank search shows the node. Otherwise the trimmed text is matched
            // case-insensitively against Text, the plugin title or the keywords; a null title or
            // null keywords yield null, which fails the >= 0 test. For example, " log " matches
            // "Write Log".
            IsVisible = string.IsNullOrWhiteSpace(searchText) ||
                Text.IndexOf(searchText.Trim(), System.StringComparison.InvariantCultureIgnoreCase) >= 0 ||
                itemDescriptor.Plugin.Title?.IndexOf(searchText.Trim(), System.StringComparison.InvariantCultureIgnoreCase) >= 0 ||
                itemDescriptor.SearchKeywords?.IndexOf(searchText.Trim(), System.StringComparison.InvariantCultureIgnoreCase) >= 0;
        }

        protected override void FindReferences()
        {
            // Runs when the base class's FindReferencesCommand executes.
            UIController.FindPluginComponentReferences(ItemDescriptor);
        }
    }
}
