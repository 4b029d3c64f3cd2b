using System.Reactive.Linq;
using System.Reactive.Subjects;
using Lanmeno.Beltaro.Common.UI;

namespace Lanmeno.IxnoTo.UI
{
    /// <summary>Subject class which is used to signal that a function was dropped onto the current model canvas.</summary>
    internal static class FunctionDroppedObservable
    {
        /// <summary>Singleton property that provides access to a single instance of this class.</summary>
        public static Subject<string> Subject { get; } = new Subject<string>();
    }
}
