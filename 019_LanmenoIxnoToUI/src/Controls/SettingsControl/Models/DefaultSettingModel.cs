/*
 * Serves as the last row of the settings list and exposes the same bindable properties as a
 * setting, with fixed or discarded values. Assigning a non-empty Name is what creates a real
 * setting in the current solution.
 */
using System.Linq;
using System.Windows.Input;
using Lanmeno.Beltaro.AssemblyResolution;
using Lanmeno.Beltaro.Common.Sdk.Manager;
using Lanmeno.IxnoTo.Api;
using Lanmeno.IxnoTo.Api.Model;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using Lanmeno.Beltaro.Sdk.UI.Commands;

namespace Lanmeno.IxnoTo.UI.Controls.SettingsControl.Models;

public class DefaultSettingModel
{
    #region Fields
    private const string DefaultName = "SettingName";
    #endregion

    #region Constructor
    public DefaultSettingModel(UIController controller)
    {
        this.Controller = controller;
        // Remove can never run for the placeholder because its can-execute check always returns
        // false.
        this.RemoveCommand = new DelegateCommand(() => { }, () => false);
        // Uses the first plugin type that is compiled and has string as its underlying type; First
        // throws if no such type exists.
        this.TypeReference = controller.PluginManager.Types.First(t => t.TypeReference.IsCompiled && t.TypeReference.GetUnderlyingType() == typeof(string)).TypeReference;
    }
    #endregion

    #region Properties
    public string Name
    {
        get => string.Empty;
        // The getter always returns empty, so the row is blank again after each add. An invalid
        // name is replaced by SettingName, and the setting is added with this TypeReference, a
        // null Value and Secret false.
        set
        {
            if(string.IsNullOrEmpty(value))
            {
                return;
            }

            var namereference = Resolver.Get<INameUtility>();

            string settingName;
            if (!namereference.IsNameValid(value, out settingName))
            {
                value = DefaultName;
            }

            this.Controller.CurrentSolution.AddSetting(
                value,
                this.TypeReference,
                this.Value,
                this.Secret);
        }
    }

    public ITypeReference TypeReference { get; set; }
    public bool Secret
    {
        get => false;
        set { }
    }

    public UIController Controller { get; }
    public string Value
    {
        get => null;
        set { }
    }
    public bool ValueIsNullable => true;
    public bool IsDefault => true;
    public bool IsValid => true;
    public string ValidationMessage => null;
    public ICommand RemoveCommand { get; }
    #endregion
}
