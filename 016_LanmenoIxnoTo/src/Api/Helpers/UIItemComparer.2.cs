/*
 * Orders UI items so that items whose exact type appears in the type order come first, ranked by
 * their position in it, followed by all other items. Ties fall back to name and then Id.
 */
using System;
using System.Collections.Generic;
using Lanmeno.IxnoTo.API.Model;

namespace Lanmeno.IxnoTo.API.Helpers
{
    /// <summary>
    /// Compares two UIItem instances.
    /// By default, items are compared firstly by type (folders first) and then by name.
    /// </summary>
    public class UIItemComparer : IComparer<UIItem>
    {
        static Type[] typeOrder;

        static UIItemComparer()
        {
            // Only Folder is listed, so folders sort before all other items; matching uses the
            // exact runtime type, so a subclass of Folder is not counted.
            typeOrder = new Type[] { typeof(Folder) };
        }

        public int Compare(UIItem left, UIItem right)
        {
            // Compare first by type

            int leftTypeIndex, rightTypeIndex;
            bool leftHasTypeOrder = HasTypeOrder(left, out leftTypeIndex);
            bool rightHasTypeOrder = HasTypeOrder(right, out rightTypeIndex);

            if (leftHasTypeOrder && rightHasTypeOrder)
            {
                if (leftTypeIndex == rightTypeIndex)
                {
                    return CompareNameOrId(left, right);
                }

                return leftTypeIndex.CompareTo(rightTypeIndex);
            }
            else if (leftHasTypeOrder)
            {
                // Example: a Folder named "Zeta" against a Function named "Alpha" returns -1 here,
                // because type order beats name.
                return -1;
            }
            else if (rightHasTypeOrder)
            {
                return 1;
            }

            // By default, compare by name

            return CompareNameOrId(left, right);
        }

        static int CompareNameOrId(UIItem left, UIItem right)
        {
            // Id breaks ties between equal names, so two items with the same name compare as equal
            // only if their Ids match.
            if (left.Name.Equals(right.Name))
            {
                return left.Id.CompareTo(right.Id);
            }
            else
            {
                return left.Name.CompareTo(right.Name);
            }
        }

        bool HasTypeOrder(UIItem uiItem, out int typeIndex)
        {
            typeIndex = Array.IndexOf(typeOrder, uiItem.GetType());

            return typeIndex != -1;
        }
    }
}
