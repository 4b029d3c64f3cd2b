/*
 * Exposes a designer property that only accepts static values as a property descriptor, reporting
 * its underlying type and reading the value directly. Writes go through the long-running task
 * manager: the assignment runs on a thread-pool task registered under the component name, so
 * SetValue returns before the value is stored.
 */
using System;
using System.Threading.Tasks;
using Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties;

namespace Lanmeno.IxnoTo.Api.Model.PropertyDescriptors
{
    public class StaticCustomPropertyDescriptor : CustomPropertyDescriptor
    {
        public StaticCustomPropertyDescriptor(
            IDesignerProperty property,
            Type functionType,
            Func<string> getComponentName,
            LongRunningTaskManager longRunningTaskManager)
            : base(property,
                functionType,
                getComponentName,
                longRunningTaskManager)
        {
            // Construction fails for any value usage other than Static, so every instance
            // describes a static property.
            if (property.ValueUsage != ValueUseOption.Static)
            {
                throw new NotSupportedException("Property allows dynamic values.");
            }

            PropertyType = property.TypeReference.GetUnderlyingType();
        }

        public override Type PropertyType { get; }

        public override object GetValue(object component)
        {
            return GetProperty(component).Value;
        }

        public override void SetValue(object component, object value)
        {
            var property = GetProperty(component);
            // The property is resolved on the calling thread, and only the assignment runs inside
            // Task.Run, so a GetValue right after this call can still return the old value.
            LongRunningTaskManager.RunLongRunningTaskAsync(ComponentName, Task.Run(() => property.Value = value));
        }
    }
}
