using System.Runtime.CompilerServices;
using Lanmeno.Beltaro.Interfaces.Plugin.FunctionProvider;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Sdk.Core.BeltaroFunctionProvider
{
    /// <summary>
    /// Represents a single execution path of a function. Functions can have multiple exection paths.
    /// </summary>
    public sealed class DesignerExecutionPath : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Only Name, Result and IterationHint can change after construction, and each change
        /// raises PropertyChanged. Id and ConstitutesControlFlow are fixed by the constructor.
        /// </summary>
        private string name;
        private IterationHint iterationHint;
        private ITypeReference result;

        /// <summary>
        /// Initializes the execution path object with the specified properties.
        /// </summary>
        /// <param name="id">The ID of the path.</param>
        /// <param name="name">The name of the path.</param>
        public DesignerExecutionPath(string id, string name, ITypeReference result, IterationHint iterationHint, bool constitutesControlFlow = true)
        {
            Id = id;
            this.name = name;
            this.iterationHint = iterationHint;
            this.result = result;
            ConstitutesControlFlow = constitutesControlFlow;
        }

        /// <summary>
        /// The ID of the path.
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// The name of the execution path.
        /// </summary>
        public string Name
        {
            get => name;
            set {
                name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        /// The result of the execution path.
        /// </summary>
        public ITypeReference Result
        {
            get => result;
            set
            {
                // Result notifies only when the value actually changes, and static Equals copes
                // with null on either side. Name and IterationHint notify on every assignment,
                // even when the value is the same.
                if (!Equals(result, value))
                {
                    result = value;
                    OnPropertyChanged(nameof(Result));
                }
            }
        }

        /// <summary>
        /// The iteration hint for the execution path.
        /// </summary>
        public IterationHint IterationHint
        {
            get => iterationHint;
            set {
                iterationHint = value;
                OnPropertyChanged(nameof(IterationHint));
            }
        }

        /// <summary>
        /// Specifies whether the execution path constitutes a branch in the program control flow.
        /// </summary>
        public bool ConstitutesControlFlow { get; }

        /// <summary>
        /// CallerMemberName is never relied on here, because every caller passes nameof explicitly.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
