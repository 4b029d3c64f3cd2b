namespace Lanmeno.IxnoTo.Api.Model
{
    /// <summary>
    /// Item that can edit its name in-place.
    /// </summary>
    public interface IInPlaceNameEditorItem
    {
        /// <summary>
        /// The original name of this item. <see cref="EditedName"/> is bound to this property when a user begins editing.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// The new name of this item. This property is bound to a text editor for editing this item's name, but only once the
        /// <see cref="IsEditingName"/> property is set to true.
        /// </summary>
        string EditedName { get; set; }

        /// <summary>
        /// Indicates whether this item is currently beeing edited. <see cref="EditedName"/> is bound to <see cref="Name"/> while this value is true.
        /// </summary>
        bool IsEditingName { get; set; }

        /// <summary>
        /// Checks whether <paramref name="name"/> is a valid name for this item.
        /// </summary>
        bool IsNameValid(string name);
    }
}
