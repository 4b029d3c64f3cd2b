using System;

namespace Lanmeno.Wpf.PropertyGrid.Metadata
{
    /// <summary>
    /// Names the <see cref="Editor"/> the property grid uses to show and edit a property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Class, AllowMultiple = false)]
    public sealed class PropertyEditorAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyEditorAttribute"/> class.
        /// </summary>
        /// <param name="editorType">A type deriving from <see cref="Editor"/> with a parameterless constructor.</param>
        public PropertyEditorAttribute(Type editorType)
        {
            EditorType = editorType;
        }

        /// <summary>
        /// The type of the editor.
        /// </summary>
        public Type EditorType { get; }
    }
}
