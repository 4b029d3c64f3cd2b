using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Lanmeno.Beltaro.Plugin.Common
{
	/// <summary>
	/// Provides a design interface for editing a non-standard function in Beltaro.
	/// </summary>
	public abstract class FunctionDesigner : ComponentDesigner
	{
		private ITypeReference output;

		/// <summary>
		/// Constructs a new instance of the <see cref="FunctionDesigner"/> class.
		/// </summary>
		/// <param name="context">
		/// Provides context information about the function and document while it is being designed in Beltaro.
		/// </param>
		protected FunctionDesigner(IDesignerContext context) : base(context)
		{
			// The collection is created and hooked up before any loading, so paths added by
			// InitializeExecutionPaths also raise the ExecutionPaths change notification.
			ExecutionPaths = new ExecutionPathCollection();
			ExecutionPaths.CollectionChanged += ExecutionPaths_CollectionChanged;
		}

		/// <summary>
		/// Constructs a new instance of the <see cref="FunctionDesigner"/> class,
		/// populating it with previously stored function data.
		/// </summary>
		/// <param name="data">The data to load into the design session.</param>
		/// <param name="context">
		/// Provides context information about the function and document while it is being designed in Beltaro.
		/// </param>
		protected FunctionDesigner(IFunctionData data, IDesignerContext context) : this(context)
		{
			// Version is loaded first so that later initializers, which may be overridden, can
			// read it.
			InitializeVersion(data.Version);
			InitializeProperties(data.Properties);
			InitializeOutput(data.Output);
			InitializeExecutionPaths(data.ExecutionPaths);
		}

		/// <summary>
		/// Gets the collection of execution paths for this function.
		/// </summary>
		public ExecutionPathCollection ExecutionPaths { get; private set; }

		/// <summary>
		/// Gets or sets the output type of the function.
		/// </summary>
		public ITypeReference Output
		{
			get
			{
				return output;
			}
			set
			{
				// Setting the same reference again is a no-op, so neither a change notice nor a
				// save is triggered.
				if(output != value)
				{
					output = value;
					OnPropertyChanged("Output");
					// Each real change asks for a save; this includes the assignment made while
					// loading saved data.
					TriggerExecuteSave(this, EventArgs.Empty);
				}
			}
		}

		#region Save

		/// <summary>
		/// Gets the function data to be used when saving this function.
		/// </summary>
		/// <returns>The function data.</returns>
		public virtual IFunctionData GetFunctionData()
		{
			FunctionData functionData = new FunctionData();
			// Each property is copied into a PropertyData snapshot, so the saved data does not
			// change when the designer is edited later.
			functionData.Properties.AddRange(Properties.Select(prop => (PropertyData)prop));
			functionData.ExecutionPaths.AddRange(ExecutionPaths.Select(ex => (ExecutionPathData)ex));
			functionData.Output = Output;
			// A null version is saved as empty, so saved data always carries a non-null Version.
			functionData.Version = Version ?? string.Empty;
			return functionData;
		}

		#endregion

		#region Init

		/// <summary>
		/// Initializes the function based on the output type that has been loaded.
		/// </summary>
		/// <param name="output">The saved output type to use.</param>
		protected virtual void InitializeOutput(ITypeReference output)
		{
			// Goes through the property setter, so loading a non-null output raises a change
			// notice and a save request.
			Output = output;
		}

		/// <summary>
		/// Initializes the function based on the execution paths that have been loaded.
		/// </summary>
		/// <param name="executionPaths">The saved execution path data to use.</param>
		protected virtual void InitializeExecutionPaths(IReadOnlyDictionary<string, IExecutionPathData> executionPaths)
		{
			// Order follows the dictionary's enumeration, which is not promised to match the order
			// in which the paths were saved.
			foreach (IExecutionPathData item in executionPaths.Values)
			{
				ExecutionPaths.Add(new ExecutionPath(item));
			}
		}

		#endregion

		/// <summary>
		/// Tries to get the data for a given type reference.
		/// </summary>
		/// <param name="typeReference">The type reference to get data for.</param>
		/// <param name="data">Receives the data for the type reference if successful.</param>
		/// <returns>True if the data is available for the type reference.</returns>
		public virtual bool TryGetDataForTypeReference<T>(ITypeReference typeReference, out T data)
		{
			// The default reports no data for any type; subclasses that know a type reference
			// override this.
			data = default(T);
			return false;
		}

		private void ExecutionPaths_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			OnPropertyChanged("ExecutionPaths");
		}
	}
}
