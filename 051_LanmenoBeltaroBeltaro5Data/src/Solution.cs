namespace Lanmeno.Beltaro.Beltaro5.Data
{
    /// <summary>
    /// A Beltaro 5 solution as the loader hands it over for conversion.
    /// </summary>
    public class Solution
    {
        public string Name { get; set; }

        /// <summary>
        /// The plugin packages the solution uses, under their Beltaro 5 ids.
        /// </summary>
        public Package[] Packages { get; set; } = [];

        public Setting[] Settings { get; set; } = [];

        public CustomType[] CustomTypes { get; set; } = [];

        public SolutionProcess[] Processes { get; set; } = [];

        public Service[] Services { get; set; } = [];
    }

    public class Package
    {
        public string Id { get; set; }
    }

    public class Setting
    {
        public string Name { get; set; }

        public TypeReference TypeReference { get; set; }

        public string Value { get; set; }

        public bool Secret { get; set; }
    }

    public class CustomType
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public TypeProperty[] Properties { get; set; } = [];
    }

    public class SolutionProcess
    {
        public string Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// The functions at the top level of the process, in order.
        /// </summary>
        public Function[] Functions { get; set; } = [];
    }
}
