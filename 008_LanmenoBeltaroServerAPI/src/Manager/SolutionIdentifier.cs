/*
 * Pairs a solution name with its process ID; ResourceMonitor matches each new snapshot to the
 * previous one by this Name.
 */
namespace Lanmeno.Beltaro.Server.API.Manager {
    public class SolutionIdentifier {
        public string Name { get; private set; }
        public int ProcessID { get; private set; }


        public SolutionIdentifier(string name, int processID) {
            Name = name;
            ProcessID = processID;
        }
    }
}
