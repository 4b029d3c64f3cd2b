/*
 * Chooses which kind of editor a designer property should open and the icon that represents it.
 * Checks run in a fixed precedence: expression, custom editor, list, fields, then text, and the
 * first that holds wins. A bare type reference with a value is wrapped in a throwaway property so
 * it goes through the same checks.
 */
using System;
using System.Windows.Controls;
using Lanmeno.IxnoTo.Icons;
using Lanmeno.Beltaro.Domain.Extensions;
using Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using IDesignerProperty = Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties.IDesignerProperty;

namespace Lanmeno.IxnoTo.Api.Helpers
{
    internal static class LaunchEditorHelpers
    {
        /// <summary>
        /// Example: a Dynamic property holding a 40-character string, with no editor and a type
        /// reference that is neither enumerable nor an editable complex type, reaches the text
        /// check and gets Text. The same property with an editor set gets Custom.
        /// </summary>
        public static LaunchEditorType GetPreferredEditorType(IDesignerProperty property)
        {
            if (PreferExpressionEditor(property))
                return LaunchEditorType.Expression;
            if (PreferCustomEditor(property))
                return LaunchEditorType.Custom;
            if (PreferSetCollectionEditor(property))
                return LaunchEditorType.List;
            if (PreferSetFieldsEditor(property))
                return LaunchEditorType.Fields;
            if (PreferTextEditor(property))
                return LaunchEditorType.Text;
            return LaunchEditorType.None;
        }

        public static LaunchEditorType GetPreferredEditorType(ITypeReference typeReference, object value)
        {
            return GetPreferredEditorType(GetWrapperProperty(typeReference, value));
        }

        public static ControlTemplate GetLaunchEditorIcon(IDesignerProperty property)
        {
            // Custom and None share the default icon.
            switch (GetPreferredEditorType(property))
            {
                case LaunchEditorType.Expression:
                    return IconManager.GetIcon(AppIcon.FunctionArgument);
                case LaunchEditorType.Text:
                    return IconManager.GetIcon(AppIcon.PropertyGrid);
                case LaunchEditorType.List:
                    return IconManager.GetIcon(AppIcon.List);
                case LaunchEditorType.Fields:
                    return IconManager.GetIcon(AppIcon.SetFields);
                default:
                    return IconManager.GetIcon(AppIcon.UngroupedProperties);
            }
        }

        public static ControlTemplate GetLaunchEditorIcon(ITypeReference typeReference, object value)
        {
            return GetLaunchEditorIcon(GetWrapperProperty(typeReference, value));
        }

        private static IDesignerProperty GetWrapperProperty(ITypeReference typeReference, object value)
        {
            // The wrapper has a fresh Guid id, Dynamic usage and no Editor, so the custom-editor
            // branch can never be chosen for it.
            return new PlaceHolderProperty(Guid.NewGuid().ToString(), typeReference, ValueUseOption.Dynamic, value);
        }

        private static bool PreferExpressionEditor(IDesignerProperty property)
        {
            // Only Dynamic properties whose current value is a CSharpExpression get the expression
            // editor. Anything else falls through to the custom-editor check.
            return property.ValueUsage == ValueUseOption.Dynamic &&
                   property.Value is Domain.CSharpExpression;
        }

        private static bool PreferTextEditor(IDesignerProperty property)
        {
            if (property.ValueUsage != ValueUseOption.Dynamic) return false;
            var value = property.Value;

            // Long text means more than 30 characters or containing Environment.NewLine. Null or
            // non-string values never qualify.
            return value is string && (((string)value).Length > 30 || ((string)value).Contains(Environment.NewLine));
        }

        private static bool PreferSetCollectionEditor(IDesignerProperty property)
        {
            // A missing type reference counts as not enumerable here.
            return property.ValueUsage == ValueUseOption.Dynamic && property.TypeReference?.IsEnumerable == true;
        }

        private static bool PreferSetFieldsEditor(IDesignerProperty property)
        {
            return property.ValueUsage == ValueUseOption.Dynamic && property.TypeReference.IsEditableComplexType();
        }

        private static bool PreferCustomEditor(IDesignerProperty property)
        {
            return property.Editor != null;
        }
    }
}
