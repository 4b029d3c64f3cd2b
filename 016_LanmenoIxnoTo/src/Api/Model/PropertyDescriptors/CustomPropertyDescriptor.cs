using System;
using System.ComponentModel;
using System.Globalization;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Domain.Extensions;
using Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using Lanmeno.Beltaro.Interfaces.StandardComponent;
using Lanmeno.IxnoTo.Api.Editors.InstanceValueInlineEditor;
using Lanmeno.IxnoTo.Api.Editors.ProcessInlineEditor;
using Lanmeno.IxnoTo.Api.Editors.ServiceInlineEditor;
using Lanmeno.IxnoTo.Api.Editors.TypeInlineEditor;
using Lanmeno.Wpf.PropertyGrid.Metadata;

namespace Lanmeno.IxnoTo.Api.Model.PropertyDescriptors
{
    /// <summary>
    /// Property grid row for a designer property of a function or service, named by the property's
    /// Id. Its value is the designer property itself, edited in the editor <see cref="GetEditorType"/> picks, and its
    /// text is the text of the property's value; a property that takes only fixed values gets a
    /// <see cref="StaticCustomPropertyDescriptor"/>.
    /// </summary>
    public class CustomPropertyDescriptor : PropertyDescriptor
    {
        private static readonly TypeConverter textConverter = new TextConverter();
        private readonly Type functionType;
        private readonly Func<string> getComponentName;

        protected CustomPropertyDescriptor(
            IDesignerProperty property,
            Type functionType,
            Func<string> getComponentName,
            LongRunningTaskManager longRunningTaskManager)
            : base(property.Id, GetEditorType(property) is Type editorType
                ? [new DisplayNameAttribute(property.DisplayName), new PropertyEditorAttribute(editorType)]
                : [new DisplayNameAttribute(property.DisplayName)])
        {
            this.functionType = functionType;
            this.getComponentName = getComponentName;
            LongRunningTaskManager = longRunningTaskManager;
        }

        public override Type ComponentType => functionType;

        public override bool IsReadOnly => false;

        public override Type PropertyType => typeof(IDesignerProperty);

        /// <summary>
        /// The designer property reads as the text of its value; written text is kept as it is and
        /// turned into the value by <see cref="SetValue"/>.
        /// </summary>
        public override TypeConverter Converter => PropertyType == typeof(IDesignerProperty) ? textConverter : base.Converter;

        protected LongRunningTaskManager LongRunningTaskManager { get; }

        protected string ComponentName => getComponentName();

        public static CustomPropertyDescriptor Create(
            IDesignerProperty property,
            Type functionType,
            Func<string> getComponentName,
            LongRunningTaskManager longRunningTaskManager)
        {
            return property.ValueUsage == ValueUseOption.Static
                ? new StaticCustomPropertyDescriptor(property, functionType, getComponentName, longRunningTaskManager)
                : new CustomPropertyDescriptor(property, functionType, getComponentName, longRunningTaskManager);
        }

        /// <summary>
        /// Process and service references have their own inline editors (they take the designer
        /// property or its bare value); a type reference taking only fixed values is picked with the
        /// type editor, which binds the bare value; other values are edited as instance values, and
        /// other fixed values in the grid's text box.
        /// </summary>
        private static Type GetEditorType(IDesignerProperty property)
        {
            if (property.TypeReference?.IsCompiledType<IProcessReference>() == true)
                return typeof(ProcessEditor);
            if (property.TypeReference?.IsCompiledType<IServiceReference>() == true)
                return typeof(ServiceEditor);
            if (property.ValueUsage == ValueUseOption.Static)
                return property.TypeReference?.IsCompiledType<ITypeReference>() == true ? typeof(TypeEditor) : null;
            return typeof(InstanceValueEditor);
        }

        public override object GetValue(object component)
        {
            return GetProperty(component);
        }

        /// <summary>
        /// Text marked as an expression becomes an expression over the component's data in scope,
        /// JSON with expressions a JSON expression, other text stays text. Writing back the designer
        /// property itself changes nothing.
        /// </summary>
        public override void SetValue(object component, object value)
        {
            if (value is IDesignerProperty)
                return;

            var dataInScope = ((IPropertyProvider)component).DataInScope;
            GetProperty(component).Value = value switch
            {
                string text when text.IsExpression() => CSharpExpression.Create(text, dataInScope),
                string text when text.IsJsonWithExpression() => new JsonExpression(text, dataInScope),
                _ => value
            };
        }

        public override bool CanResetValue(object component) => false;

        public override void ResetValue(object component)
        {
        }

        public override bool ShouldSerializeValue(object component) => false;

        /// <summary>
        /// The component's current designer property of this Id; the component's designer is
        /// rebuilt when its data changes, so the property is looked up on each use.
        /// </summary>
        protected IDesignerProperty GetProperty(object component)
        {
            return ((IPropertyProvider)component).GetProperty(Name);
        }

        /// <summary>
        /// Gives the text of a value (a designer property shows its value's text) and takes text or
        /// null back unchanged.
        /// </summary>
        private sealed class TextConverter : TypeConverter
        {
            public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) =>
                sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);

            public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) =>
                value is null or string ? value : base.ConvertFrom(context, culture, value);
        }
    }
}
