/*
 * Holds a name, a type name and two independent flags, which default to false when unset.
 */
namespace Lanmeno.Beltaro.Runtime.Api.SolutionMetadata
{
  public class ParameterDescriptor
  {
    public string Name { get; set; }

    public string TypeName { get; set; }

    public bool IsComplex { get; set; }

    public bool IsCollection { get; set; }
  }
}
