using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.Specialized;

namespace Lanmeno.Beltaro.Plugin.Common
{
    /// <summary>
    /// Base class for all component plugin designers.
    /// </summary>
    public abstract class ComponentDesigner : INotifyPropertyChanged
    {
        /// <summary>
        /// Notifies listeners that a property value has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies listeners that the design has been changed and should be saved.
        /// </summary>
        public event EventHandler ExecuteSave;

        /// <summary>
        /// Creates an instance of the <see cref="ComponentDesigner"/> class with the specified context.
        /// </summary>
        /// <param name="context">The designer context.</param>
        protected ComponentDesigner(IDesignerContext context)
        {
            // The collection is created and wired before anything else so that properties added
            // later, for example by InitializeProperties, already report changes to this designer.
            Properties = new PropertyCollection();
            // Any add, remove, replace or clear on the collection is reported as a change of the
            // Properties property, so bindings re-read it.
            Properties.CollectionChanged += this.Properties_CollectionChanged;
            // A completed value or type change on a contained property is passed on as
            // ExecuteSave, which asks the host to save the design.
            Properties.ItemChanged += this.TriggerExecuteSave;
            Context = context;
        }

        /// <summary>
        /// Gets the properties for this designer.
        /// </summary>
        public PropertyCollection Properties { get; private set; }

        /// <summary>
        /// Gets the designer context.
        /// </summary>
        public IDesignerContext Context { get; private set; }

        /// <summary>
        /// Gets the version of the component.
        /// </summary>
        protected string Version { get; set; }

        /// <summary>
        /// Initializes the properties of the designer.
        /// </summary>
        /// <param name="properties">The properties to initialize the designer with.</param>
        protected virtual void InitializeProperties(IReadOnlyDictionary<string, IPropertyData> properties)
        {
            // Dictionary keys are ignored; each entry's own Id and Name are used. A duplicate Id
            // or Name throws part way through, and entries added before it stay in the collection.
            foreach (var property in properties.Values)
            {
                this.Properties.Add(new Property(property));
            }
        }

        /// <summary>
        /// Initializes the version of the designer.
        /// </summary>
        /// <param name="version">The version to initialize the designer with.</param>
        protected virtual void InitializeVersion(string version)
        {
            this.Version = version;
        }

        private void Properties_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // This string must match the Properties member name, or listeners will not refresh.
            OnPropertyChanged("Properties");
        }

        /// <summary>
        /// Triggers the execute save event.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="eventArgs">The event data.</param>
        protected void TriggerExecuteSave(object sender, EventArgs eventArgs) { 
            // The sender is passed through unchanged, so when the call comes from ItemChanged,
            // listeners receive the changed Property rather than the designer.
            ExecuteSave?.Invoke(sender, eventArgs);
        }

        /// <summary>
        /// Triggers the property changed event.
        /// </summary>
        /// <param name="propertyName">The name of the property that has changed.</param>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
