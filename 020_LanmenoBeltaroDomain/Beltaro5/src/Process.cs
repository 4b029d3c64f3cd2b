namespace Lanmeno.Beltaro.Domain
{
    public class Process : ProcessBase
    {
        public Process(string name, string id = null)
            : base(name, id)
        {
        }

        /// <summary>
        /// Whether only one run of the process may be active at a time.
        /// </summary>
        public bool SingleInstance { get; set; }
    }
}
