using System;
using System.Windows;
using System.Windows.Controls;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Sdk.UI.Controls
{
    /// <summary>
    /// Lets the user pick an <see cref="ITypeReference"/> into <see cref="Value"/>. The picking
    /// view comes from the designer through <see cref="Initialize"/> and reads which types to
    /// offer from the Include* properties of this control.
    /// </summary>
    public class TypeReferenceSelector : ContentControl
    {
        /// <summary>
        /// Which of the built-in compiled types are offered.
        /// </summary>
        public enum DisplayOption
        {
            All,
            /// <summary>Only those named in <see cref="BuiltInCompiledTypes"/>.</summary>
            Whitelisted,
            None
        }

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(ITypeReference), typeof(TypeReferenceSelector), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty IncludeDefaultProperty =
            DependencyProperty.Register(nameof(IncludeDefault), typeof(bool), typeof(TypeReferenceSelector), new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty IncludeBuiltInListTypesProperty =
            DependencyProperty.Register(nameof(IncludeBuiltInListTypes), typeof(bool), typeof(TypeReferenceSelector), new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty IncludeCustomTypesProperty =
            DependencyProperty.Register(nameof(IncludeCustomTypes), typeof(bool), typeof(TypeReferenceSelector), new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty IncludeBuiltInCompiledTypesProperty =
            DependencyProperty.Register(nameof(IncludeBuiltInCompiledTypes), typeof(DisplayOption), typeof(TypeReferenceSelector), new FrameworkPropertyMetadata(DisplayOption.All));

        public static readonly DependencyProperty BuiltInCompiledTypesProperty =
            DependencyProperty.Register(nameof(BuiltInCompiledTypes), typeof(string), typeof(TypeReferenceSelector), new FrameworkPropertyMetadata(string.Empty));

        public static readonly DependencyProperty IncludePluginTypesProperty =
            DependencyProperty.Register(nameof(IncludePluginTypes), typeof(bool), typeof(TypeReferenceSelector), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Set by the designer: makes the picking view for a selector. When several handlers are
        /// attached, the view of the last one is shown.
        /// </summary>
        public static event Func<TypeReferenceSelector, UIElement> Initialize;

        public TypeReferenceSelector()
        {
            Content = Initialize?.Invoke(this);
        }

        /// <summary>
        /// The chosen type; null stands for "None" where <see cref="IncludeDefault"/> allows it.
        /// </summary>
        public ITypeReference Value
        {
            get => (ITypeReference)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public bool IncludeDefault
        {
            get => (bool)GetValue(IncludeDefaultProperty);
            set => SetValue(IncludeDefaultProperty, value);
        }

        public bool IncludeBuiltInListTypes
        {
            get => (bool)GetValue(IncludeBuiltInListTypesProperty);
            set => SetValue(IncludeBuiltInListTypesProperty, value);
        }

        public bool IncludeCustomTypes
        {
            get => (bool)GetValue(IncludeCustomTypesProperty);
            set => SetValue(IncludeCustomTypesProperty, value);
        }

        public DisplayOption IncludeBuiltInCompiledTypes
        {
            get => (DisplayOption)GetValue(IncludeBuiltInCompiledTypesProperty);
            set => SetValue(IncludeBuiltInCompiledTypesProperty, value);
        }

        /// <summary>
        /// Names of the built-in compiled types offered when <see cref="IncludeBuiltInCompiledTypes"/>
        /// is <see cref="DisplayOption.Whitelisted"/>, separated by ';', ',' or '|'.
        /// </summary>
        public string BuiltInCompiledTypes
        {
            get => (string)GetValue(BuiltInCompiledTypesProperty);
            set => SetValue(BuiltInCompiledTypesProperty, value);
        }

        public bool IncludePluginTypes
        {
            get => (bool)GetValue(IncludePluginTypesProperty);
            set => SetValue(IncludePluginTypesProperty, value);
        }
    }
}
