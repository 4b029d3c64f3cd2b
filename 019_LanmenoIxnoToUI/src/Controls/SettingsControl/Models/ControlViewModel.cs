/*
 * Builds the bindable source for the settings list by joining two containers in a
 * CompositeCollection: the current solution's settings sorted by name, then one placeholder row
 * for adding a new setting. The solution's Settings collection stays the source of truth, and its
 * add and remove events are mirrored into a local copy. Each mirrored setting gets a
 * PropertyChanged handler that refreshes resolved values. A reactive subscription on the
 * controller's property changes keeps Header current when the solution is renamed, and Dispose
 * detaches all of these handlers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Data;
using Lanmeno.IxnoTo.Api;
using Lanmeno.IxnoTo.Api.Model;
using Lanmeno.Beltaro.Domain;
using Setting = Lanmeno.IxnoTo.Api.Model.Setting;
using Solution = Lanmeno.Beltaro.Domain.Solution;

namespace Lanmeno.IxnoTo.UI.Controls.SettingsControl.Models;

public class ControlViewModel : INotifyPropertyChanged, IDisposable
{
    #region Fields
    private readonly UIController controller;
    private List<IDisposable> rxSubscriptions;
    /// <summary>
    /// UI-facing copy of the solution's settings; it starts sorted by name, but later additions are
    /// appended at its end rather than inserted in order.
    /// </summary>
    private readonly ObservableCollection<Setting> settings;
    #endregion

    #region Constructor
    public ControlViewModel(UIController controller)
    {
        this.controller = controller;

        this.SettingsWithDefault = [];

        // Add current settings
        this.settings = new ObservableCollection<Setting>(this.controller.CurrentSolution.Settings.OrderBy(s => s.Name, System.StringComparer.CurrentCultureIgnoreCase));
        foreach (Setting setting in this.settings)
        {
            this.ModifySettingChangedEvents(setting, true);
        }

        var settingsContainer = new CollectionContainer
        {
            Collection = this.settings
        };

        // The settings container goes in first and the placeholder container second, so the
        // placeholder follows every setting; SettingsControl relies on this when it treats the
        // item at Count - 1 as the default row.
        this.SettingsWithDefault.Add(settingsContainer);
        
        // Add default setting
        var defaultSetting = new DefaultSettingModel(this.controller);
        CollectionContainer defaultSettingsContainer = new CollectionContainer()
        {
            Collection = new ObservableCollection<DefaultSettingModel>([defaultSetting])
        };

        this.SettingsWithDefault.Add(defaultSettingsContainer);

        // Pairs with the call in Dispose, which disposes each subscription and sets the list to
        // null.
        this.ModifyChangeBroadcasterEvents(true);

        // Add events handlers for adding/removing Setting objects from the settings collection and vice versa
        this.ModifySettingsChangedEvent(true);
    }
    #endregion

    #region Properties
    public void Dispose()
    {
        this.ModifyChangeBroadcasterEvents(false);
        this.ModifySettingsChangedEvent(false);
        foreach (Setting setting in this.settings)
        {
            this.ModifySettingChangedEvents(setting, false);
        }
    }

    /// <summary>
    /// For a solution named App this yields App.Settings; bindings re-read it when the
    /// Solution.Name subscription raises PropertyChanged for Header.
    /// </summary>
    public string Header => $"{this.controller.CurrentSolution.Name}.Settings";

    public CompositeCollection SettingsWithDefault { get; private set; }
    #endregion

    #region Methods
    /// <summary>
    /// Only Add and Remove actions are acted on; each added or removed setting also gets its
    /// PropertyChanged handler attached or detached here.
    /// </summary>
    private void Settings_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                foreach (Setting setting in e.NewItems)
                {
                    this.ModifySettingChangedEvents(setting, true);

                    // Note that this will only update the UI, the actual add
                    // has happened and we listen to that via a INotifyCollectionChanged event instead
                    this.settings.Add(setting);
                }

                break;

            case NotifyCollectionChangedAction.Remove:
                foreach (Setting setting in e.OldItems)
                {
                    this.ModifySettingChangedEvents(setting, false);

                    // Note that this will only update the UI, the actual remove
                    // has happened and we listen to that via a INotifyCollectionChanged event instead
                    this.settings.Remove(setting);
                }

                break;
        }
    }

    private void ModifySettingsChangedEvent(bool add)
    {
        // If the controller, its solution or the solution's Settings is null, no handler is
        // attached or detached.
        if (this.controller?.CurrentSolution?.Settings == null)
        {
            return;
        }

        if (add)
        {
            this.controller.CurrentSolution.Settings.CollectionChanged += this.Settings_CollectionChanged;
        }
        else
        {
            this.controller.CurrentSolution.Settings.CollectionChanged -= this.Settings_CollectionChanged;
        }
    }

    private void ModifySettingChangedEvents(Setting setting, bool add)
    {
        if (add)
        {
            setting.PropertyChanged += this.Setting_PropertyChanged;
        }
        else
        {
            setting.PropertyChanged -= this.Setting_PropertyChanged;
        }
    }

    private void Setting_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // A change to TypeReference or Value on any one setting makes every setting in the list
        // recompute its resolved values, not just the sender; other property names are ignored.
        if (e.PropertyName == nameof(Setting.TypeReference) || e.PropertyName == nameof(Setting.Value))
        {
            // Notify binding to update UI
            foreach (Setting setting in this.settings)
            {
                setting.UpdateResolvedValues();
            }
        }
    }

    private void ModifyChangeBroadcasterEvents(bool add)
    {
        if (add)
        {
            // Only Name changes on objects whose runtime type is exactly Solution pass the filter,
            // because GetType is compared directly.
            this.rxSubscriptions = [
                this.controller.AllPropertyChanges
                    .Where(args => args.Owner.GetType() == typeof(Solution) && args.PropertyName == nameof(Solution.Name))
                    .Subscribe(args =>
                    {
                        this.OnPropertyChanged(nameof(this.Header));
                    }),
            ];
        }
        else
        {
            foreach (var sub in this.rxSubscriptions)
            {
                sub.Dispose();
            }

            this.rxSubscriptions.Clear();
            this.rxSubscriptions = null;
        }
    }
    #endregion

    #region INotifyPropertyChanged
    public event PropertyChangedEventHandler PropertyChanged;

    private void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
    #endregion
}
