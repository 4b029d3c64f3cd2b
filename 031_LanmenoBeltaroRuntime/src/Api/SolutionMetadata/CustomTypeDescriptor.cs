/*
 * Mutable data holder with Id, FolderId and Name strings, and no logic.
 */
namespace Lanmeno.Beltaro.Runtime.Api.SolutionMetadata
{
  public class CustomTypeDescriptor
  {
    public string Id { get; set; }

    public string FolderId { get; set; }

    public string Name { get; set; }
  }
}
