/*
 * Wraps a domain service for the UI, mirroring its events and service functions as observable UI
 * collections and exposing the properties of a component designer. The designer is created lazily
 * through DomainItem.CreateDesigner and dropped whenever the domain Data changes, so the next
 * access builds a fresh one. Designer DataChanged events are coalesced: only one save is queued on
 * the UI dispatcher at a time, and it writes the designer's service data back through
 * Controller.Do. The property grid receives the base descriptors followed by one descriptor per
 * designer property.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Lanmeno.IxnoTo.Api.Helpers;
using Lanmeno.IxnoTo.Api.Model.PropertyDescriptors;
using Lanmeno.IxnoTo.Api.Validation;
using Lanmeno.IxnoTo.Icons;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Interfaces.Plugin.Contexts;
using Lanmeno.Beltaro.Interfaces.Plugin.ServiceProvider;

namespace Lanmeno.IxnoTo.Api.Model;

public class Service : UIItem<Domain.Service>, IInPlaceNameEditorItem, IPropertyProvider
{
    internal Service(Domain.Service domainItem, UIController controller) : base(domainItem, controller)
    {
        // Each domain event is mapped to its UI wrapper through the controller; changes made on
        // the domain side reach this collection through ItemChanged instead.
        Events = new UIItemObservableCollection<Event, ServiceEvent>(
            DomainItem.Events.Select(e => Controller.Get<Event>(e)), HandleUICollectionChanged,
            DomainItem.Events);

        ServiceFunctions =
            new UIItemObservableCollection<ServiceFunction, Domain.ServiceFunction>(
                DomainItem.ServiceFunctions.Select(f => Controller.Get<ServiceFunction>(f)),
                HandleUICollectionChanged, DomainItem.ServiceFunctions);

        Icon = GetIcon();

        // Lets a change of Data discard the cached designer.
        domainItem.PropertyChanged += Service_PropertyChanged;
    }
   
    /// <summary>
    /// Holds 0 or 1 and is only touched through Interlocked; 1 means a save is already queued on
    /// the dispatcher.
    /// </summary>
    private int isSavingChanges;
    private ServiceDebugState debugState;
    private IServiceDesigner serviceDesigner;

    private IServiceDesigner ServiceDesigner
    {
        get
        {
            if (serviceDesigner == null)
            {
                serviceDesigner = DomainItem.CreateDesigner(new UIServiceDesignerContext(this));
                // The lambda captures this local rather than the field, so a designer that was
                // later discarded still saves its own data and never reads a null or newer field.
                var designer = serviceDesigner;
                designer.DataChanged += (sender, args) => SaveWhenUIThreadReturns(designer);
            }

            return serviceDesigner;
        }
    }

    public UIItemObservableCollection<Event, ServiceEvent> Events { get; }

    public UIItemObservableCollection<ServiceFunction, Domain.ServiceFunction> ServiceFunctions { get; }

    public string ServiceTypeName => DomainItem.GetComponentName();

    public ServiceDebugState DebugState
    {
        get => debugState;
        set
        {
            // Skipping equal values avoids raising a change notification for nothing.
            if (value == debugState)
                return;

            debugState = value;
            NotifyPropertyChanged(nameof(DebugState));
        }
    }

    public ScopedData DataInScope => DomainItem.GetDataInScope();

    public Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties.IDesignerProperty GetProperty(string name)
    {
        // Reading ServiceDesigner here builds the designer if it was never created or was
        // discarded.
        return ServiceDesigner.Properties[name];
    }

    public ComplexValidationRecord Validate()
    {
        var inner = Validator.ValidateService(DomainItem);
        return new ComplexValidationRecord(DomainItem, inner);
    }

    protected override IEnumerable<PropertyDescriptor> GetPropertyDescriptors()
    {
        var propertyDescriptors =
            ServiceDesigner.Properties.Values.Select(
                property => CustomPropertyDescriptor.Create(property, typeof(Service), () => Name,
                    Controller.LongRunningTaskManager));
        // Each descriptor gets Name through a lambda, so it reads the current name rather than the
        // name at creation.
        return GetBasePropertyDescriptors().Concat(propertyDescriptors);
    }

    protected override void ItemChanged(PropertyChangedEventArgsBase args)
    {
        base.ItemChanged(args);

        // Only the two collection properties need extra routing; every other change gets the base
        // handling alone.
        if (args.PropertyName == nameof(DomainItem.Events) && args.IsCollectionProperty)
        {
            HandleDomainCollectionChanged(Events, args.AsCollectionPropertyChangedEventArgs());
        }
        else if (args.PropertyName == nameof(DomainItem.ServiceFunctions) && args.IsCollectionProperty)
        {
            HandleDomainCollectionChanged(ServiceFunctions, args.AsCollectionPropertyChangedEventArgs());
        }
    }

    private void SaveWhenUIThreadReturns(IServiceDesigner designer)
    {
        // Exchange returns the previous value, so only the caller that flips 0 to 1 queues work.
        // If three DataChanged events arrive before the dispatcher runs, one InvokeAsync is
        // queued, and it reads the designer's data once, covering all three.
        if (Interlocked.Exchange(ref isSavingChanges, 1) == 0)
        {
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                try
                {
                    // The finally block resets the flag even if SetData throws, so later changes
                    // can still be saved.
                    Controller.Do(() => DomainItem.SetData(designer.GetServiceData()));
                }
                finally
                {
                    // Reset the "saving in progress" flag
                    Interlocked.Exchange(ref isSavingChanges, 0);
                }
            });
        }
    }

    private ControlTemplate GetIcon()
    {
        return ImageHelpers.LoadPluginXamlImage(DomainItem.GetComponentType());
    }

    private void Service_PropertyChanged(PropertyChangedEventArgsBase e)
    {
        // This also fires after the save above sets Data, so the next access calls CreateDesigner
        // again.
        if (e.PropertyName == nameof(DomainItem.Data))
        {
            serviceDesigner = null;
        }
    }
}
