using Lanmeno.IxnoTo.Api.Model;

namespace Lanmeno.IxnoTo.Api
{
    /// <summary>
    /// Commands which the UI specification supports
    /// </summary>
    public class UICommands
    {
        /// <summary>
        /// Occurs when an item has been added
        /// </summary>
        public event System.EventHandler<ItemAddedEventArgs> ItemAdded;

        /// <summary>
        /// Initiliases a new instance of the <see cref="UICommands"/>
        /// </summary>
        /// <param name="controller">
        /// Instance of the <see cref="UIController"/> which these commands refer to
        /// </param>
        internal UICommands(UIController controller)
        {
            // Every instance is bound to a controller; null is rejected at construction.
            if (controller == null)
            {
                throw new System.ArgumentNullException("controller");
            }

            this.controller = controller;
        }

        /// <summary>
        /// Raises the <see cref="ItemAdded"/> event
        /// </summary>
        /// <param name="item">
        /// <see cref="UIItem"/> to pass with the event
        /// </param>
        private void OnItemAdded(UIItem item)
        {
            // Raised with this UICommands as sender; with no subscribers nothing happens.
            if (ItemAdded != null)
            {
                ItemAdded(this, new ItemAddedEventArgs(item));
            }
        }

        private readonly UIController controller;

        /// <summary>
        /// Provides the date needed for the <see cref="UICommands.ItemAdded"/> event handler
        /// </summary>
        public class ItemAddedEventArgs : System.EventArgs
        {
            /// <summary>
            /// Initiliases a new instance of the <see cref="ItemAddedEventArgs"/> class
            /// </summary>
            /// <param name="item">
            /// The <see cref="UIItem"/> which was added
            /// </param>
            public ItemAddedEventArgs(UIItem item)
            {
                // The item is stored unchecked, so Item may be null, and only this class can set
                // it.
                Item = item;
            }

            /// <summary>
            /// Gets the <see cref="UIItem"/> which was added
            /// </summary>
            public UIItem Item { get; private set; }
        }
    }
}
