/*
 * Mutable holder combining strings, two ParameterDescriptor arrays and the ProcessType imported
 * from the domain namespace.
 */
using Lanmeno.Beltaro.Domain;

namespace Lanmeno.Beltaro.Runtime.Api.SolutionMetadata
{
  public class ProcessDescriptor
  {
    public string Id { get; set; }

    public string FolderId { get; set; }

    public string Name { get; set; }

    public string WebQualifiedPath { get; set; }

    /// <summary>
    /// Both arrays stay null until assigned; nothing here creates empty arrays.
    /// </summary>
    public ParameterDescriptor[] InputParameters { get; set; }

    public ParameterDescriptor[] OutputParameters { get; set; }

    public ProcessType ProcessType { get; set; }
  }
}
