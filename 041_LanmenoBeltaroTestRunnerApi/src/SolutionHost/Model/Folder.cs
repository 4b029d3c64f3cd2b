/*
 * Folder node; FolderId names the parent, and a blank one marks a root.
 */
namespace Lanmeno.Beltaro.TestRunner.Api.SolutionHost.Model;

public class Folder
{
    public string Id { get; set; }
    public string FolderId { get; set; }
    public string Name { get; set; }
    public bool IsTestProject { get; set; }
}
