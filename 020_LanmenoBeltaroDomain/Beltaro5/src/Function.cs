using System;
using System.Collections.ObjectModel;
using System.Linq;
using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// A step of a process: a function provider of a plugin and the data its designer gave.
    /// </summary>
    public class Function : Component
    {
        private readonly FunctionProvider provider;

        /// <summary>
        /// Creates a function of the provider of the given type name.
        /// </summary>
        /// <param name="name">The name of the function.</param>
        /// <param name="functionType">The assembly-qualified name of the function provider type.</param>
        /// <param name="additionalParameters">Any additional parameters required to create an instance of the provider type.</param>
        /// <param name="id">The id of the function; a new one is generated if none is given.</param>
        /// <param name="functionProviderResolver">Creates the provider; by default the type name must load as it is.</param>
        public Function(string name, string functionType, object[] additionalParameters = null, string id = null, IFunctionProviderResolver functionProviderResolver = null)
            : base(name, id)
        {
            ExecutionPaths = new ObservableCollection<ExecutionPath>();
            ExecutionPaths.CollectionChanged += (x, y) => HandleCollectionChange(y);
            provider = (functionProviderResolver ?? DefaultProviderResolver.Instance).Create(functionType, additionalParameters);
        }

        /// <summary>
        /// The data the provider's designer gave, as stored.
        /// </summary>
        public ImmutableFunctionData Data { get; private set; }

        /// <summary>
        /// The type of the function's output, or null.
        /// </summary>
        public ITypeReference Output { get; private set; }

        public ObservableCollection<ExecutionPath> ExecutionPaths { get; }

        public void SetData(IFunctionData data)
        {
            SetData(ImmutableFunctionData.From(data));
        }

        /// <summary>
        /// Takes the given data, and matches the execution paths to it by key: a path of the data
        /// that the function has keeps its functions, a new one is added and one no longer in the
        /// data is removed.
        /// </summary>
        public void SetData(ImmutableFunctionData data)
        {
            Data = data;
            Output = data.Output;

            var paths = data.ExecutionPaths.ToList();
            for (int i = 0; i < paths.Count; i++)
            {
                var executionPath = ExecutionPaths.FirstOrDefault(p => p.Key == paths[i].Key);
                if (executionPath == null)
                    ExecutionPaths.Insert(i, executionPath = new ExecutionPath(paths[i].Name) { Key = paths[i].Key });
                else if (ExecutionPaths.IndexOf(executionPath) != i)
                    ExecutionPaths.Move(ExecutionPaths.IndexOf(executionPath), i);

                executionPath.Name = paths[i].Name;
                executionPath.Output = paths[i].Output;
                executionPath.IterationHint = paths[i].IterationHint;
            }

            while (ExecutionPaths.Count > paths.Count)
                ExecutionPaths.RemoveAt(ExecutionPaths.Count - 1);
        }

        public override void UpdateExistingData()
        {
            if (Data != null && provider.TryUpdateToLatestVersion(Data, new UpdateContext(this), out var newData))
                SetData(newData);
        }

        /// <summary>
        /// Creates a designer of the provider: on the function's data, or a new one if it has none.
        /// </summary>
        public FunctionDesigner CreateDesigner(IDesignerContext context)
        {
            return Data == null ? provider.CreateDesigner(context) : provider.CreateDesigner(Data, context);
        }

        public override Type GetComponentType()
        {
            return provider.GetType();
        }

        public override ScopedData GetDataInScope()
        {
            return GetDataInScope(false);
        }

        /// <summary>
        /// Gets the data in scope of the function: the settings, the process's input and output,
        /// and the outputs of the functions that run before it (and of the paths it is on).
        /// </summary>
        /// <param name="includeThis">Whether the function's own output is included.</param>
        public ScopedData GetDataInScope(bool includeThis)
        {
            return new ScopedData(DataScope.Of(this, includeThis));
        }
    }
}
