/*
 * Holds service metadata; Events reuses ProcessDescriptor, so each event carries the same fields
 * as a process.
 */
namespace Lanmeno.Beltaro.Runtime.Api.SolutionMetadata
{
  public class ServiceDescriptor
  {
    public string Id { get; set; }

    public string FolderId { get; set; }

    public string Name { get; set; }

    public string WebQualifiedPath { get; set; }

    public string ProviderName { get; set; }

    public ProcessDescriptor[] Events { get; set; }
  }
}
