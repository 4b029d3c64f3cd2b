using System;
using System.Collections.Generic;
using Lanmeno.IxnoTo.UI.Controls.TestExplorerControl.ViewModel;

namespace Lanmeno.IxnoTo.UI.Controls.TestExplorerControl.Converters
{
    /// <summary>
    /// Orders folders first, then plain view models by name and id, then projects last.
    /// </summary>
    internal class ViewModelComparer :
        IComparer<BaseViewModel>
    {
        /// <summary>
        /// Position in this array is the rank among special types, so folders sort before projects.
        /// </summary>
        private static readonly Type[] typeOrder = [ typeof(TestFolderViewModel), typeof(TestProjectViewModel) ];

        /// <summary>
        /// Precondition: neither argument is null, since both have GetType and Name read.
        /// </summary>
        public int Compare(BaseViewModel left, BaseViewModel right)
        {
            // Compare types
            bool leftSpecialType = HasTypeOrder(left, out int leftTypeIndex);
            bool rightSpecialType = HasTypeOrder(right, out int rightTypeIndex);
            if (leftSpecialType && rightSpecialType)
            {
                // Two special types of the same kind fall back to name then id, like plain items.
                if (leftTypeIndex == rightTypeIndex)
                {
                    // Same special type - compare names
                    return CompareNameOrId(left, right);
                }
                // Different special types
                return leftTypeIndex.CompareTo(rightTypeIndex);
            }
            else if (leftSpecialType)
            {
                // Only the left view model has a special type
                return left is TestProjectViewModel ? 1 : -1;
            }
            else if (rightSpecialType)
            {
                // Only the right view model has a special type
                return right is TestProjectViewModel ? -1 : 1;
            }
            // Neither view model has a special type - compare names
            return CompareNameOrId(left, right);
        }

        /// <summary>
        /// Compare names
        /// If the names are equal then compare ids
        /// </summary>
        /// <param name="left">Left view model</param>
        /// <param name="right">Right view model</param>
        /// <returns>CompareTo result</returns>
        private static int CompareNameOrId(BaseViewModel left, BaseViewModel right) =>
            left.Name.Equals(right.Name) ? left.Id.CompareTo(right.Id) : left.Name.CompareTo(right.Name);

        /// <summary>
        /// Check whether the specified view model has a special type
        /// </summary>
        /// <param name="viewModel">View model</param>
        /// <param name="typeIndex">Retrieves type index if one is found</param>
        /// <returns>true if the specified view model has a special type, otherwise false</returns>
        private bool HasTypeOrder(BaseViewModel viewModel, out int typeIndex)
        {
            // Matches the exact runtime type, so subclasses of these view models count as plain
            // items.
            typeIndex = Array.IndexOf(typeOrder, viewModel.GetType());
            return typeIndex != -1;
        }
    }
}
