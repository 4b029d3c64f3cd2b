using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Lanmeno.IxnoTo.Api.Editors.Common
{
    /// <summary>
    /// Provides the common base for resource selectors.
    /// </summary>
    public abstract class ResourceSelectorBase : INotifyPropertyChanged
    {
        private object value;
        
        /// <summary>
        /// Initializes the properties common to all resource selectors.
        /// </summary>
        /// <param name="typeProperty">The type property the selected item is to be associated with.</param>
        /// <param name="scopedData">The scoped data provider.</param>
        /// <param name="controller">The resource selection controller.</param>
        protected ResourceSelectorBase(ITypeProperty typeProperty, ScopedData scopedData, UIController controller)
        {
            // Stored as given, with no null checks.
            this.TypeProperty = typeProperty;
            this.ScopedData = scopedData;
            this.Controller = controller;
        }
        
        /// <summary>
        /// Raised to notify changes (implements <see cref="INotifyPropertyChanged"/>).
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets the type property the selected item is to be associated with.
        /// </summary>
        public ITypeProperty TypeProperty { get; }

        /// <summary>
        /// Gets the scoped data provider.
        /// </summary>
        public ScopedData ScopedData { get; }

        /// <summary>
        /// Gets the resource selection controller.
        /// </summary>
        public UIController Controller { get; }

        /// <summary>
        /// Gets or sets the value of the selected resource.
        /// </summary>
        public object Value
        {
            get { return value; }
            set
            {
                // Every set raises PropertyChanged, even when the new value equals the old one.
                this.value = value;
                // The name must match the property so bindings on Value refresh.
                OnPropertyChanged("Value");
            }
        }

        /// <summary>
        /// Issues a <see cref="PropertyChanged"/> event for the change.
        /// </summary>
        /// <param name="propertyName">The name of the property that has changed.</param>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The null-conditional call reads the handler once and does nothing when there are no
            // subscribers.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
