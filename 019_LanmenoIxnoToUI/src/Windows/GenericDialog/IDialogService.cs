using System.Collections.Generic;

namespace Lanmeno.IxnoTo.UI.Windows.GenericDialog
{
  /// <summary>
  /// Describes a class that can be used to display a dialog.
  /// </summary>
  internal interface IDialogService
  {
    /// <summary>
    /// Display a generic dialog.
    /// </summary>
    /// <param name="title">The title of the window.</param>
    /// <param name="content">The dialog content</param>
    /// <param name="buttons">The buttons to display at the bottom of the window.</param>
    /// <returns>True if the dialog was successful.</returns>
    bool? Display(string title, object content, IEnumerable<ButtonData> buttons);
  }
}
