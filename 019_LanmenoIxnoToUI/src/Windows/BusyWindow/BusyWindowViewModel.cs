namespace Lanmeno.IxnoTo.UI.Windows.BusyWindow;

/// <summary>
/// The BusyWindow's ViewModel
/// </summary>
/// <param name="componentName">
/// Name of component to state to the user that it is busy
/// </param>
public sealed class BusyWindowViewModel(string componentName)
{
    /// <summary>
    /// Gets the message shown to the user while the component is busy
    /// </summary>
    /// <value>The <see cref="string"/>.</value>
    public string Message
    {
        // The component name is inserted as given; a null name leaves a gap in the sentence.
        get { return "Please wait a moment while " + componentName + " does some work..."; }
    }
}
