/*
 * Exposes the inline editor data templates as static properties. Each property reads its template
 * by key from one instance of this resource dictionary. That instance is created on first access,
 * which runs InitializeComponent to load its entries, and later reads reuse it.
 */
using System.Windows;

namespace Lanmeno.IxnoTo.Api.Editors
{
    public partial class EditorResources : ResourceDictionary
    {
        private static EditorResources instance;

        /// <summary>
        /// Private, so the only instance is the one created through Instance.
        /// </summary>
        private EditorResources()
        {
            this.InitializeComponent();
        }

        public static DataTemplate CustomTypeInlineEditorTemplate
        {
            get
            {
                // The as cast yields null if the entry under this key is not a DataTemplate.
                return Instance["CustomTypeInlineEditorTemplate"] as DataTemplate;
            }
        }

        public static DataTemplate ProcessParameterInlineEditorTemplate
        {
            get
            {
                return Instance["ProcessParameterInlineEditorTemplate"] as DataTemplate;
            }
        }

        public static DataTemplate DefaultInlineEditorTemplate
        {
            get
            {
                return Instance["DefaultInlineEditorTemplate"] as DataTemplate;
            }
        }

        public static DataTemplate InstanceValueInlineEditorTemplate
        {
            get
            {
                return Instance["InstanceValueInlineEditorTemplate"] as DataTemplate;
            }
        }

        public static DataTemplate TypeRestrictedValueInlineEditorTemplate
        {
            get
            {
                return Instance["TypeRestrictedValueInlineEditorTemplate"] as DataTemplate;
            }
        }

        public static DataTemplate TypeValueInlineEditorTemplate
        {
            get
            {
                // The key differs from the property name: this property reads
                // "TypeInlineEditorTemplate".
                return Instance["TypeInlineEditorTemplate"] as DataTemplate;
            }
        }

        public static DataTemplate ProcessValueInlineEditorTemplate
        {
            get
            {
                // Reads the key "ProcessInlineEditorTemplate", not the property name.
                return Instance["ProcessInlineEditorTemplate"] as DataTemplate;
            }
        }

        public static DataTemplate ServiceValueInlineEditorTemplate
        {
            get
            {
                // Reads the key "ServiceInlineEditorTemplate", not the property name.
                return Instance["ServiceInlineEditorTemplate"] as DataTemplate;
            }
        }
        /// <summary>
        /// Built on the first call and then kept in the static field for all later reads.
        /// </summary>
        private static EditorResources Instance => instance ?? (instance = new EditorResources());
    }
}
