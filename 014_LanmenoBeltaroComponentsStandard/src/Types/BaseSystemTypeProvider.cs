/*
 * Base for system type providers: each subclass must give an icon resource path, and is visible
 * unless it overrides IsVisible.
 */
using Lanmeno.Beltaro.Common.SDK.Interfaces.System.Components;
using Lanmeno.Beltaro.Plugin.Common.Types;

namespace Lanmeno.Beltaro.Components.Standard.Types
{
    public abstract class BaseSystemTypeProvider : TypeProvider, ISystemComponentProvider
    {
        public abstract string IconResourcePath { get; }        
        public virtual bool IsVisible => true;
    }
}
