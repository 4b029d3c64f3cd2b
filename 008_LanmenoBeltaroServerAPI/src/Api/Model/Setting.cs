/*
 * A solution setting in the server API, which Server copies field by field from the solution
 * host's setting.
 */
namespace Lanmeno.Beltaro.Server.Api.Model
{
    public class Setting
    {
        public string Name { get; set; }

        public string Type { get; set; }

        public string Value { get; set; }

        public bool Secret { get; set; }

        public string SolutionValue { get; set; }

        public bool Overridden { get; set; }
    }
}
