/*
 * Holds a project's Id and Name as settable strings, nothing more.
 */
namespace Lanmeno.Beltaro.Runtime.SDK.Descriptors
{
    public class ProjectDescriptor
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
