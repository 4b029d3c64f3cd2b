// Stand-in for the AvalonDock.Layout extension methods (AvalonDock, not served here): walking the
// layout tree down (Descendents) and up (FindParent).

using System.Collections.Generic;

namespace AvalonDock.Layout
{
    public static class LayoutExtensions
    {
        /// <summary>
        /// Every element below the given one, depth first.
        /// </summary>
        public static IEnumerable<LayoutElement> Descendents(this LayoutElement element)
        {
            if (element is LayoutGroup group)
            {
                foreach (var child in group.Children)
                {
                    yield return child;
                    foreach (var descendent in child.Descendents())
                    {
                        yield return descendent;
                    }
                }
            }
        }

        /// <summary>
        /// The nearest element of type T above the given one, or null.
        /// </summary>
        public static T FindParent<T>(this LayoutElement element) where T : LayoutElement
        {
            var parent = element.Parent;
            while (parent != null && !(parent is T))
            {
                parent = parent.Parent;
            }

            return parent as T;
        }
    }
}
