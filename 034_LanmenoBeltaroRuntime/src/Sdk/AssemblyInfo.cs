namespace Lanmeno.Beltaro.Runtime.SDK
{
    using Newtonsoft.Json;
    using System.IO;
    using Lanmeno.Beltaro.Runtime.SDK.Descriptors;

    /// <summary>
    ///  Serializable represetation of a Beltaro Assembly.
    /// </summary>
    public class AssemblyInfo
    {
        /// <summary>
        ///  A collection of projects.
        /// </summary>
        public ProjectDescriptor[] Projects { get; set; }

        /// <summary>
        ///  A collection of folders.
        /// </summary>
        public FolderDescriptor[] Folders { get; set; }

        /// <summary>
        ///  A collection of custom types.
        /// </summary>
        public CustomTypeDescriptor[] CustomTypes { get; set; }

        /// <summary>
        ///  A collection of processes.
        /// </summary>
        public ProcessDescriptor[] Processes { get; set; }

        /// <summary>
        ///  A collection of services.
        /// </summary>
        public ServiceDescriptor[] Services { get; set; }

        /// <summary>
        ///  Serializes AssemblyInfo to JSON.
        /// </summary>
        /// <returns>The JSON.</returns>
        public string SerializeToJson()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        /// <summary>
        ///  Deserialize an AssemblyInfo from JSON.
        /// </summary>
        /// <param name="stream">Stream representing JSON.</param>
        /// <returns>An AssemblyInfo object.</returns>
        public static AssemblyInfo DeserializeFromJson(Stream stream)
        {
            using (var textReader = new StreamReader(stream))
            using (var jsonReader = new JsonTextReader(textReader))
            {
                var serializer = new JsonSerializer();
                return serializer.Deserialize<AssemblyInfo>(jsonReader);
            }
        }
    }
}
