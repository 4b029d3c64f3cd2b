using System.Collections.Generic;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// Represents a process of the solution, called a function in the designer: a sequence of
    /// functions that runs on request, or as a test.
    /// </summary>
    public class Process : ProcessBase
    {
        private bool singleInstance;
        private ProcessType processType;

        /// <summary>
        /// Initializes a new instance of the <see cref="Process" /> class.
        /// </summary>
        public Process()
            : this("Process1")
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Process" /> class.
        /// </summary>
        /// <param name="name">The name of the process.</param>
        /// <param name="id">The ID of the process. Will be auto generated if not provided.</param>
        public Process(string name, string id = null)
            : base(name, id)
        {
        }

        private Process(Process copyFrom, ref Dictionary<string, string> idMap)
            : base(copyFrom, ref idMap)
        {
            singleInstance = copyFrom.singleInstance;
            processType = copyFrom.processType;
        }

        /// <summary>
        /// Whether only one run of the process may be in progress at a time.
        /// </summary>
        public bool SingleInstance
        {
            get { return singleInstance; }
            set { ChangeProperty(ref singleInstance, value); }
        }

        /// <summary>
        /// The kind of process, such as a plain function or a test.
        /// </summary>
        public ProcessType ProcessType
        {
            get { return processType; }
            set { ChangeProperty(ref processType, value); }
        }

        /// <summary>
        /// Determines whether the process is within the test project.
        /// </summary>
        public bool IsInTestProject()
        {
            return GetFirstParent<TestProject>() != null;
        }

        internal override DomainItem Copy(ref Dictionary<string, string> idMap, string newId = null)
        {
            return new Process(this, ref idMap);
        }
    }
}
