/*
 * Holds the fixed strings used as file extensions and JSON names in solution folders; Settings and
 * SolutionSummary put a dot in front of them to build search patterns such as "*.settings".
 */
namespace Lanmeno.Beltaro.TestRunner.Api.SolutionHost.Persistence
{
	internal class Names
	{
        public Names()
        {
        }

        public static readonly string solution = "solution";
		public static readonly string folder = "folder";
		public static readonly string function = "function";
		public static readonly string service = "service";
		public static readonly string eventName = "event";
		public static readonly string customType = "type";
		public static readonly string types = "types";
		public static readonly string properties = "properties";
		public static readonly string settings = "settings";
    }
}
