/*
 * Same shape as CustomTypeDescriptor: three settable strings, unvalidated and null until set.
 */
namespace Lanmeno.Beltaro.Runtime.Api.SolutionMetadata
{
  public class FolderDescriptor
  {
    public string Id { get; set; }

    public string FolderId { get; set; }

    public string Name { get; set; }
  }
}
