/*
 * Callable process; a blank FolderId puts it at the solution root, otherwise FolderId must match a
 * folder in Solution.Folders.
 */
using Lanmeno.Beltaro.Domain;

namespace Lanmeno.Beltaro.TestRunner.Api.SolutionHost.Model;

public class Process
{
    public string Id { get; set; }
    public string FolderId { get; set; }
    public string Name { get; set; }
    public string WebQualifiedPath{ get; set; }
    public Parameter[] InputParameters { get; set; }
    public Parameter[] OutputParameters { get; set; }
    public ProcessType ProcessType { get; set; }
}
