using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Lanmeno.Beltaro.Sdk.Core.BeltaroProperties;
using Lanmeno.Beltaro.Interfaces.Plugin.Validation;
using Lanmeno.Beltaro.Interfaces.Plugin.FunctionProvider;
using Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using System.Collections.Immutable;
using Lanmeno.Beltaro.Interfaces.Plugin.Contexts;
using Lanmeno.Beltaro.Sdk.Core.PluginData;

namespace Lanmeno.Beltaro.Sdk.Core.BeltaroFunctionProvider
{
    /// <summary>
    /// Provides base functionality required when implementing the <see cref="IFunctionDesigner"/> interface.
    /// </summary>
    public abstract class FunctionDesigner : IFunctionDesigner, INotifyPropertyChanged
    {
        private ITypeReference result;

        /// <summary>
        /// Initialises the Properties and Execution Paths and stores the Designer Context.
        /// </summary>
        /// <param name="context">The Designer Context.</param>
        protected FunctionDesigner(IFunctionDesignerContext context)
        {
            // The handlers are attached before the data constructor fills the collections. Outside
            // code cannot have subscribed yet, so the events raised while restoring reach no
            // listener.
            Properties = [];
            Properties.CollectionChanged += Properties_CollectionChanged;
            // Only edits to an existing property reach DataChanged. Adding or removing properties
            // or execution paths, or editing a path, raises PropertyChanged only.
            Properties.ItemChanged += TriggerExecuteSave;
            Context = context;
            ExecutionPaths = [];
            ExecutionPaths.CollectionChanged += ExecutionPaths_CollectionChanged;
        }

        /// <summary>
        /// Context must already be set by this(context), because InitializeProperties calls
        /// Context.CreateProperty. These virtual calls run before the derived constructor body, so
        /// overrides must not depend on state that body sets up.
        /// </summary>
        protected FunctionDesigner(IFunctionData data, IFunctionDesignerContext context) : this(context)
        {
            InitializeProperties(data.Properties);
            InitializeExecutionPaths(data.ExecutionPaths);
            InitializeResult(data.Result);
            InitializeVersion(data.Version);
        }

        /// <summary>
        /// The function execution paths.
        /// </summary>
        public DesignerExecutionPathCollection ExecutionPaths { get; }

        /// <summary>
        /// The function result.
        /// </summary>
        public ITypeReference Result
        {
            get => result;
            set
            {
                // Assigning an equal value, including null to null, raises nothing and does not
                // save. InitializeResult also goes through here.
                if (!Equals(result, value))
                {
                    result = value;
                    OnPropertyChanged(nameof(Result));
                    TriggerExecuteSave(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// The function properties.
        /// </summary>
        public DesignerPropertyCollection Properties { get; private init; }

        /// <summary>
        /// A new dictionary is built on every access. Two properties sharing an Id make this throw.
        /// </summary>
        IReadOnlyDictionary<string, IDesignerProperty> IFunctionDesigner.Properties => Properties.ToImmutableDictionary(p => p.Id, p => (IDesignerProperty)p);

        /// <summary>
        /// The function designer context.
        /// </summary>
        public IFunctionDesignerContext Context { get; }

        /// <summary>
        /// The function version.
        /// </summary>
        protected string Version { get; set; }

        /// <summary>
        /// Gets the runtime characteristics of the function.
        /// </summary>
        protected virtual RuntimeCharacteristics RuntimeCharacteristics => RuntimeCharacteristics.Default;

        /// <summary>
        /// Validates the state of the function designer.
        /// </summary>
        public virtual void Validate(IValidationResults validations, Func<object, (bool IsValid, string ValidationMessage)> validationMethod) { }

        /// <summary>
        /// Returns the designer's current state as function data: the properties as they are now, and the execution
        /// paths with their position as Order.
        /// </summary>
        public IFunctionData GetFunctionData() =>
            new UpdatedFunctionData(
                Properties.ToDictionary(p => p.Id, p => Context.CreatePropertyData(p)),
                ExecutionPaths
                    .Select((p, index) => (IExecutionPathData)new ExecutionPathData(p.Id, p.Name, p.Result, index, p.IterationHint, p.ConstitutesControlFlow))
                    .ToDictionary(p => p.Id),
                Result,
                RuntimeCharacteristics,
                Version);

        /// <summary>
        /// Initializes function properties with initial values.
        /// </summary>
        protected virtual void InitializeProperties(IReadOnlyDictionary<string, IPropertyData> properties)
        {
            // Properties keep the dictionary's enumeration order. Execution paths are sorted by
            // Order instead.
            foreach (IPropertyData p in properties.Values)
            {
                Properties.Add(Context.CreateProperty(p));
            }
        }

        /// <summary>
        /// Initializes execution paths with initial values.
        /// </summary>
        protected virtual void InitializeExecutionPaths(IReadOnlyDictionary<string, IExecutionPathData> executionPaths)
        {
            PluginIdGenerator idGenerator = PluginIdGenerator.Instance;
            // OrderBy is stable, so paths with equal Order keep their dictionary order. Ids are
            // registered on the process-wide PluginIdGenerator instance.
            foreach (IExecutionPathData p in executionPaths.Values.OrderBy(p => p.Order))
            {
                idGenerator.Register(p.Id);
                ExecutionPaths.Add(p.Id, p.Name, p.Result, p.IterationHint);
            }
        }

        /// <summary>
        /// Initializes the result with the initial value.
        /// </summary>
        protected virtual void InitializeResult(ITypeReference initialResult) =>
            Result = initialResult;

        /// <summary>
        /// Initializes the version with the initial value.
        /// </summary>
        protected virtual void InitializeVersion(string version) =>
            Version = version;

        /// <summary>
        /// The sender is forwarded unchanged. For property edits it is whatever raised ItemChanged,
        /// not this designer.
        /// </summary>
        protected void TriggerExecuteSave(object sender, EventArgs eventArgs) =>
            DataChanged?.Invoke(sender, eventArgs);

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void ExecutionPaths_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) =>
            OnPropertyChanged(nameof(ExecutionPaths));

        private void Properties_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) =>
            OnPropertyChanged(nameof(Properties));

        /// <summary>
        /// By default no data is available: this returns false and leaves data at its default.
        /// </summary>
        public virtual bool TryGetDataForTypeReference<T>(ITypeReference typeReference, out T data)
        {
            data = default;
            return false;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler DataChanged;
    }
}
