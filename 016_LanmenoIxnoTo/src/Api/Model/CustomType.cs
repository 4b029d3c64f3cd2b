/*
 * Wraps a domain custom type for the UI and exposes its properties as a collection of UI items
 * built on first use. The domain list holds the properties; the UI collection is made from
 * controller-supplied wrappers of each domain property. It is linked both ways: UI edits go
 * through HandleUICollectionChanged, and domain-side changes come back through ItemChanged.
 * AddProperty and the collection both work on the domain list, so the two views stay in step.
 */
using System.ComponentModel;
using System.Windows.Controls;
using Lanmeno.IxnoTo.Api.Editors.CustomTypeEditor;
using Lanmeno.IxnoTo.Api.Helpers;
using Lanmeno.IxnoTo.Api.Interfaces;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using Lanmeno.IxnoTo.Icons;
using Lanmeno.Wpf.PropertyGrid.Metadata;

namespace Lanmeno.IxnoTo.Api.Model
{
    [DisplayName("Type")]
    public class CustomType : UIItem<Domain.CustomType>, IInPlaceNameEditorItem
    {
        /// <summary>
        /// Stays null until Properties is first read; ItemChanged checks for null before mirroring
        /// changes into it.
        /// </summary>
        private UIItemObservableCollection<CustomTypeProperty, Domain.CustomTypeProperty> properties;

        internal CustomType(Domain.CustomType domainItem, UIController controller)
            : base(domainItem, controller, AppIcon.CustomType)
        {
        }

        [PropertyEditor(typeof(CustomTypeEditor))]
        [ReadOnly(false)]
        [Browsable(true)]
        public UIItemObservableCollection<CustomTypeProperty, Domain.CustomTypeProperty> Properties
        {
            get
            {
                if (properties == null)
                {
                    // Takes a UI wrapper per domain property, the UI-change callback and the
                    // domain list it backs.
                    properties = new UIItemObservableCollection<CustomTypeProperty, Domain.CustomTypeProperty>
                        (
                            DomainItem.Properties.Select(p => Controller.Get<CustomTypeProperty>(p)), // get UI Items from domain items
                            HandleUICollectionChanged,
                            DomainItem.Properties
                        );
                }
                return properties;
            }
        }

        /// <summary>
        /// Types whose domain parent is a ServiceEvent report that their properties cannot be
        /// changed.
        /// </summary>
        public bool AllowChangeProperties => !(DomainItem.Parent is ServiceEvent);

        public CustomTypeProperty AddProperty(string name, ITypeReference typeReference)
        {
            // The new property gets the given name and type; its third constructor argument is
            // left null.
            Domain.CustomTypeProperty property = new Domain.CustomTypeProperty(name, typeReference, null);
            Controller.Do(() => DomainItem.Properties.Add(property));
            // Returns the controller's UI item for the same domain object just added.
            return Controller.Get<CustomTypeProperty>(property);
        }

        public ITypeReference ToTypeReference()
        {
            return DomainItem.ToCustomTypeReference();
        }

        protected override void ItemChanged(PropertyChangedEventArgsBase args)
        {
            base.ItemChanged(args);
            // Domain-side changes to Properties are mirrored into the UI collection once it
            // exists; until then it is built later from the current domain list.
            if (args.PropertyName == "Properties" && args.IsCollectionProperty && properties != null)
            {
                HandleDomainCollectionChanged(properties, args.AsCollectionPropertyChangedEventArgs());
            }
        }
    }
}
