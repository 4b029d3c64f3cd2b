namespace Lanmeno.Beltaro.Runtime.SDK.Descriptors
{
    /// <summary>
    /// Describes a custom type of the solution and the folder that holds it.
    /// </summary>
    public class CustomTypeDescriptor
    {
        public string Id { get; set; }
        public string FolderId { get; set; }
        public string Name { get; set; }
    }
}
