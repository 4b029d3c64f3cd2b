/*
 * Exposes a setting's type, value and secret flag to the UI, routing each change through
 * Controller.Do and skipping assignments that change nothing. UpdateResolvedValues computes the
 * resolved value on demand and turns any exception into IsValid false plus its message, so the
 * display shows the error instead of failing.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using Lanmeno.Beltaro.Sdk.UI.Commands;
using Lanmeno.IxnoTo.Icons;
using Lanmeno.Beltaro.Domain.Extensions;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.IxnoTo.Api.Model;

public class Setting : UIItem<Domain.Setting>
{
    internal Setting(Domain.Setting domainItem, UIController controller) : base(domainItem, controller, AppIcon.Setting)
    {
        // A setting counts as valid until UpdateResolvedValues first runs.
        IsValid = true;
        RemoveCommand = new DelegateCommand(Remove);
    }

    /// <summary>
    /// Removes the setting, from the settings page's row menu.
    /// </summary>
    [Browsable(false)]
    public ICommand RemoveCommand { get; }

    public ITypeReference TypeReference
    {
        get => DomainItem.TypeReference;
        set
        {
            // This is a reference comparison, so an equal but distinct instance still counts as a
            // change.
            if (ReferenceEquals(DomainItem.TypeReference, value))
                return;

            Controller.Do(() => DomainItem.TypeReference = value);
            // ValueIsNullable is derived from the type reference, so its binding has to be told to
            // refresh.
            NotifyPropertyChanged(nameof(ValueIsNullable));
        }
    }

    public string Value
    {
        get => DomainItem.Value;
        set
        {
            if (DomainItem.Value == value)
                return;

            Controller.Do(() => DomainItem.Value = value);
        }
    }

    public bool ValueIsNullable => TypeReference.AllowNullValue();

    public bool Secret
    {
        get => DomainItem.Secret;
        set
        {
            if (DomainItem.Secret == value)
                return;

            Controller.Do(() => DomainItem.Secret = value);
        }
    }

    protected override bool CanCopy => false;
    protected override bool CanCut => false;

    public string ResolvedValue { get; private set; }

    public bool IsValid { get; private set; }

    public string ValidationMessage { get; private set; }

    public void UpdateResolvedValues()
    {
        try
        {
            // A null resolved value is shown as an empty string.
            ResolvedValue = DomainItem.GetResolvedValue()?.ToString() ?? string.Empty;
            IsValid = true;
            ValidationMessage = null;
        }
        catch (Exception ex)
        {
            // On failure ResolvedValue keeps whatever it held before.
            IsValid = false;
            ValidationMessage = ex.Message;
        }

        // All three notifications fire on both the success and the failure path.
        NotifyPropertyChanged(nameof(ResolvedValue));
        NotifyPropertyChanged(nameof(IsValid));
        NotifyPropertyChanged(nameof(ValidationMessage));
    }
}
