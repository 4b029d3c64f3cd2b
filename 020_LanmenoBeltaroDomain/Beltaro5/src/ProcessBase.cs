namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// The base class for the items that run a sequence of functions with an input and an output:
    /// processes and service events. The input and output are custom types whose ids follow from
    /// the item's id.
    /// </summary>
    public abstract class ProcessBase : FunctionContainer
    {
        protected ProcessBase(string name, string id = null)
            : base(name, id)
        {
            Input = new CustomType("Input", Id + ".Input");
            Output = new CustomType("Output", Id + ".Output");
            HandleCollectionChange(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(
                System.Collections.Specialized.NotifyCollectionChangedAction.Add, new[] { Input, Output }));
        }

        public CustomType Input { get; }

        public CustomType Output { get; }
    }
}
