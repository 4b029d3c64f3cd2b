/*
 * Root of the model; its Folders array is searched to resolve every FolderId chain when building
 * paths.
 */
namespace Lanmeno.Beltaro.TestRunner.Api.SolutionHost.Model;

public class Solution
{
    public string Name { get; set; }
    public Folder[] Folders { get; set; }
    public Process[] Processes { get; set; }
    public Service[] Services { get; set; }
    public string[] ActiveServices { get; set; }
    public string[] Warnings { get; set; }
}
