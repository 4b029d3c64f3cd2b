/*
 * Shows the solution's test project as a folder with its own icon that always reports itself as
 * expanded and cannot be cut or copied.
 */
using System.ComponentModel;
using Lanmeno.IxnoTo.Icons;
using Lanmeno.Beltaro.Domain;

namespace Lanmeno.IxnoTo.Api.Model;

public class TestProject : Folder, IInPlaceNameEditorItem
{
    internal TestProject(Domain.TestProject domainItem, UIController controller) : base(domainItem, controller, AppIcon.TestProject)
    {
    }

    [Browsable(false)]
    public override bool IsExpanded { get => true; } // Always expanded.

    protected override bool CanCut => false;

    protected override bool CanCopy => false;
}
