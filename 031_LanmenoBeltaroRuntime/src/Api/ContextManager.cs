using System;
using System.Collections.Generic;
using Lanmeno.Beltaro.Interfaces.Compilation.Runtime;
using Lanmeno.Beltaro.Interfaces.Plugin.Runtime;
using Lanmeno.Beltaro.Runtime.Sdk;
using IServiceContext = Lanmeno.Beltaro.Interfaces.Compilation.Runtime.IServiceContext;

namespace Lanmeno.Beltaro.Runtime.Api
{
	/// <summary>
	/// An entry point for manipulating all the relevant contexts during an Automation runtime.
	/// </summary>
	public sealed class ContextManager
	{
		/// <summary>
		/// Delegate for a process context created event.
		/// </summary>
		/// <param name="newProcessContext">The newly created process context.</param>
		public delegate void OnProcessContextCreated(IProcessContext newProcessContext);

		/// <summary>
		/// Process context factory implementation.
		/// </summary>
		private sealed class ProcessContextFactory : IProcessContextFactory
		{
			/// <summary>
			/// Event that is raised when a new process context is created.
			/// </summary>
			public event OnProcessContextCreated ProcessContextCreated;

			/// <summary>
			/// Creates a new process context.
			/// </summary>
			/// <param name="parentContext">The parent of the process context that will be created.</param>
			/// <returns>The process context that was created</returns>
			public IProcessContext Create(IProcessContext parentContext)
			{
				// Create the new process context.
				IProcessContext processContext = new ProcessContext(parentContext);
				// Raise the process context created event.
				ProcessContextCreated?.Invoke(processContext);
				// Return the context.
				return processContext;
			}
		}

		/// <summary>
		/// Event that is raised when a new service context is created.
		/// </summary>
		public event OnServiceContextCreated ServiceContextCreated;

		/// <summary>
		/// Event that is raised when a new process context is created.
		/// </summary>
		public event OnProcessContextCreated ProcessContextCreated;

		/// <summary>
		/// Creates and returns the <see cref="IProcessContextFactory"/> instance for the current service context.
		/// </summary>
		/// <returns>The process context factory for the service context</returns>
		public IProcessContextFactory GetProcessContextFactory()
		{
			// Each call builds a fresh factory and subscribes this manager to it, so every process
			// context it creates, at any depth, is raised through this manager's
			// ProcessContextCreated event. The factory keeps a reference back to this manager
			// through that handler.
			ProcessContextFactory processContextFactory = new ProcessContextFactory();
			// Forward the factory's process context created events.
			processContextFactory.ProcessContextCreated += processContext => ProcessContextCreated?.Invoke(processContext);
			// Return the Process Context Factory object.
			return processContextFactory;
		}

		/// <summary>
		/// Delegate for a service context created event.
		/// </summary>
		/// <param name="newServiceContext">The newly created service context.</param>
		public delegate void OnServiceContextCreated(IServiceContext newServiceContext);

		/// <summary>
		/// Creates the service context.
		/// </summary>
		/// <param name="pluginContext">The plug-in context for the service.</param>
		/// <returns>The created service context object.</returns>
		public IServiceContext GetServiceContext(Interfaces.Plugin.Runtime.IServiceContext pluginContext)
		{
			// Create a new service context.
			IServiceContext serviceContext = new ServiceContext(pluginContext, GetProcessContextFactory());
			// Raise the service context created event.
			ServiceContextCreated?.Invoke(serviceContext);
			// Return the service context.
			return serviceContext;
		}
	}

	/// <summary>
	/// Process context implementation.
	/// </summary>
	internal sealed class ProcessContext : IProcessContext
	{
		/// <summary>
		/// Event raised when a log event takes place
		/// </summary>
		public event ProcessLogEvent LogEvent;

		/// <summary>
		/// Local cache.
		/// </summary>
		private readonly IDictionary<string, PluginFunctionContext> functionContextCache = new Dictionary<string, PluginFunctionContext>();

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessContext" /> class.
		/// </summary>
		/// <param name="parentContext">The parent.</param>
		public ProcessContext(IProcessContext parentContext)
		{
			// A null parent is stored as given; the created context then has no parent to walk up
			// to.
			Parent = parentContext;
		}

		/// <summary>
		/// Gets the parent.
		/// </summary>
		/// <value>
		/// The parent.
		/// </value>
		public IProcessContext Parent { get; }

		/// <summary>
		/// Logs the specified log type.
		/// </summary>
		/// <param name="logType">Type of the log.</param>
		/// <param name="id">The identifier.</param>
		/// <param name="fullName">The full name.</param>
		/// <param name="getData">The function to get the data, if applicable.</param>
		public void Log(ProcessLogType logType, string id, string fullName, Func<object> getData = null)
		{
			// Raise log event.
			LogEvent?.Invoke(logType, id, fullName, getData);
		}

		/// <summary>
		/// Gets the function context.
		/// </summary>
		/// <param name="functionId">The function identifier.</param>
		/// <returns>
		/// The function context
		/// </returns>
		public IFunctionContext GetFunctionContext(string functionId)
		{
			// If we have the function context in the cache, then return it.
			if (functionContextCache.ContainsKey(functionId))
			{
				// The same instance is returned for a given id on every call, so state held by a
				// function context lasts for the life of this process context. Nothing here locks
				// the dictionary, so concurrent calls could race between the check and the add.
				return functionContextCache[functionId];
			}

			// We don't have the function in the cache, create it and add it.
			PluginFunctionContext pluginFunctionContext = new PluginFunctionContext(functionId);
			// Ids match by the dictionary's default ordinal comparison, so ids that differ only in
			// case get separate contexts. A null id throws here, from the lookup above.
			functionContextCache.Add(functionId, pluginFunctionContext);

			// Return the function context.
			return pluginFunctionContext;
		}
	}

	/// <summary>
	/// Implementation of a service context.
	/// </summary>
	internal class ServiceContext : IServiceContext
	{
		/// <summary>
		/// Event raised when a log event takes place
		/// </summary>
		public event ServiceLogEvent LogEvent;

		/// <summary>
		/// Initializes a new instance of the <see cref="ServiceContext"/> class.
		/// </summary>
		/// <param name="pluginContext">Plugin Service Context.</param>
		/// <param name="processContextFactory">The process context factory.</param>
		public ServiceContext(Interfaces.Plugin.Runtime.IServiceContext pluginContext, IProcessContextFactory processContextFactory)
		{
			// The plug-in context is held as given and never checked for null.
			PluginContext = pluginContext;
			// In contexts built by ContextManager this factory reports each new process context to
			// the manager that made it.
			ProcessContextFactory = processContextFactory;
		}

		/// <summary>
		/// Gets the plugin context.
		/// </summary>
		public Interfaces.Plugin.Runtime.IServiceContext PluginContext { get; }

		/// <summary>
		/// Gets the process context factory.
		/// </summary>
		/// <value>
		/// The process context factory.
		/// </value>
		public IProcessContextFactory ProcessContextFactory { get; }

		/// <summary>
		/// Logs the specified log type.
		/// </summary>
		/// <param name="logType">Type of the log.</param>
		/// <param name="qualifiedPath">The qualified path.</param>
		/// <param name="data">The data.</param>
		public void Log(ServiceLogType logType, string qualifiedPath, params object[] data)
		{
			// Log does nothing if no handler is attached, so log output is lost until a subscriber
			// is added. Data passes through as the same array with no copy, even when it is empty.
			LogEvent?.Invoke(logType, qualifiedPath, data);
		}
	}

	/// <summary>
	/// Implementation of a process context factory.
	/// </summary>
	/// <seealso cref="IProcessContextFactory" />
	public sealed class ProcessContextFactory : IProcessContextFactory
	{
		/// <summary>
		/// Creates the specified parent context.
		/// </summary>
		/// <param name="parentContext">The parent context.</param>
		/// <returns>The created process context.</returns>
		public IProcessContext Create(IProcessContext parentContext)
		{
			// This factory raises no creation event, so contexts made here never reach
			// ContextManager.ProcessContextCreated. Use ContextManager.GetProcessContextFactory
			// when subscribers must see them.
			return new ProcessContext(parentContext);
		}
	}
}
