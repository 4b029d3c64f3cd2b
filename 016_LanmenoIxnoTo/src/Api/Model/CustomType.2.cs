/*
 * Wraps a domain custom type for the UI and exposes its properties as a lazily built collection of
 * property wrappers taken from the controller. Changes travel both ways: edits to the UI
 * collection go to HandleUICollectionChanged, while domain notifications about Properties arrive
 * in ItemChanged and are forwarded to HandleDomainCollectionChanged on that same collection. New
 * properties are added by changing the domain list inside Controller.Do.
 */
using System;
using System.Linq;
using System.ComponentModel;
using Lanmeno.IxnoTo.API.Helpers;
using Lanmeno.Wpf.PropertyGrid.Metadata;
using Lanmeno.IxnoTo.API.Editors.CustomTypeEditor;
using Lanmeno.IxnoTo.Resources;
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Domain;

namespace Lanmeno.IxnoTo.API.Model
{
	[DisplayName("Type")]
	public class CustomType : UIItem<Lanmeno.Beltaro.Domain.CustomType>, IInPlaceNameEditorItem
    {
        private UIItemObservableCollection<CustomTypeProperty, Lanmeno.Beltaro.Domain.CustomTypeProperty> properties;

        internal CustomType(Lanmeno.Beltaro.Domain.CustomType domainItem, UIController controller)
            : base(domainItem, controller, AppIcon.CustomTypeSmall) { }


        [PropertyEditor(typeof(CustomTypeEditor))]
        [ReadOnly(false)]
        [Browsable(true)]
        public UIItemObservableCollection<CustomTypeProperty, Lanmeno.Beltaro.Domain.CustomTypeProperty> Properties
        {
            get
            {
                // Built on first read from the domain properties, with the domain list passed as
                // the backing list; reading Properties in ItemChanged also builds it.
                properties ??= new UIItemObservableCollection<CustomTypeProperty, Lanmeno.Beltaro.Domain.CustomTypeProperty>(
                    DomainItem.Properties.Select(p => Controller.Get<CustomTypeProperty>(p)),
                    HandleUICollectionChanged, DomainItem.Properties
                );
                return properties;
            }
        }

        /// <summary>
        /// A null Parent also yields true, since the is-test fails on null.
        /// </summary>
        public bool AllowChangeProperties => !(DomainItem.Parent is ServiceEvent);

        public CustomTypeProperty AddProperty(string name, ITypeReference typeReference, string defaultValue)
        {
            var property = new Lanmeno.Beltaro.Domain.CustomTypeProperty(name, typeReference, defaultValue, null);
            Controller.Do(() => DomainItem.Properties.Add(property));
            // The wrapper is looked up from the controller by the domain object rather than built
            // here.
            return Controller.Get<CustomTypeProperty>(property);
        }

        public ITypeReference ToTypeReference()
        {
            return DomainItem.ToTypeReference();
        }

        protected override void ItemChanged(PropertyChangedEventArgsBase args)
        {
            base.ItemChanged(args);

            // Only collection changes of Properties are forwarded; other changes go to the base
            // alone.
            if (args.PropertyName == nameof(Properties) && args.IsCollectionProperty)
                HandleDomainCollectionChanged(Properties, args.AsCollectionPropertyChangedEventArgs());
        }
    }
}
