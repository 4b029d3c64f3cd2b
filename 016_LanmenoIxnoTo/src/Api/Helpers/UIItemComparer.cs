using Lanmeno.IxnoTo.Api.Model;
using System;
using System.Collections.Generic;

namespace Lanmeno.IxnoTo.Api.Helpers
{
    /// <summary>
    /// Orders folders, then events, then service functions, each group sorted by name and then by
    /// id. Test projects go last.
    /// </summary>
    public class UIItemComparer : IComparer<UIItem>
    {
        // Determines the order of UI item types, by index, in descending order. 
        // When a type appears more than once, them the left item is placed before the right item.
        private static readonly Type[] typeOrder =
        [
            typeof(Folder), // Folders on top
            typeof(Event), // Then events
            typeof(ServiceFunction), // Then any functions and services in alphabetical order by name / id
            typeof(TestProject) // Test projects at the end - not using alphabetical order as it rarely matters
        ];

        /// <summary>
        /// Types missing from typeOrder compare only by name. An item of a listed type compared
        /// with an unlisted one goes first, unless it is a TestProject, which goes last.
        /// </summary>
        public int Compare(UIItem left, UIItem right)
        {
            var hasTypeOrderLeft = HasTypeOrder(left, out var leftType);
            var hasTypeOrderRight = HasTypeOrder(right, out var rightType);

            // Test projects always at the end
            if (hasTypeOrderLeft && hasTypeOrderRight)
            {
                if (leftType == rightType)
                    return CompareNameOrId(left, right);

                // The lower index in typeOrder sorts first, so a Folder (index 0) sorts before an
                // Event (index 1).
                return leftType.CompareTo(rightType);
            }
            else if (hasTypeOrderLeft)
            {
                // Test projects being placed by themselves, at the end
                if (left is TestProject)
                    return 1;

                // Some other item being placed by itself, in the wrong place (this block should be unreachable)
                return -1;
            }
            else if (hasTypeOrderRight)
            {
                // Test projects being placed by themselves, at the end
                if (right is TestProject)
                    return -1;

                // Some other item being placed by itself, in the wrong place (this block should be unreachable)
                return 1;
            }

            return CompareNameOrId(left, right);
        }

        /// <summary>
        /// Name comparison is case-sensitive, uses the current culture and throws on a null Name.
        /// </summary>
        private static int CompareNameOrId(UIItem left, UIItem right)
        {
            // For legacy purposes, functions with the same name seemed to display in a certain order and this is replicated here.
            if (left.Name.Equals(right.Name))
                return left.Id.CompareTo(right.Id);

            return left.Name.CompareTo(right.Name);
        }

        /// <summary>
        /// The exact runtime type must match, so subclasses of the listed types are treated as
        /// unlisted.
        /// </summary>
        private bool HasTypeOrder(UIItem uiItem, out int typeIndex)
        {
            typeIndex = Array.IndexOf(typeOrder, uiItem.GetType());
            return typeIndex != -1;
        }
    }
}
