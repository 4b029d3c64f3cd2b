/*
 * Holds a saved copy of one execution path's key, name, output type and iteration hint, filled in
 * by the explicit cast from an ExecutionPath.
 */
namespace Lanmeno.Beltaro.Plugin.Common
{
	internal class ExecutionPathData : IExecutionPathData
	{
		/// <summary>
		/// FunctionData indexes paths by this Key, so two paths with the same key make its
		/// dictionary view throw.
		/// </summary>
		public string Key { get; private set; }
		public string Name { get; private set; }
		public ITypeReference Output { get; private set; }
		public IterationHint IterationHint { get; private set; }

		public static explicit operator ExecutionPathData(ExecutionPath executionPath)
		{
			return new ExecutionPathData
			{
				Key = executionPath.Key,
				Name = executionPath.Name,
				Output = executionPath.Output,
				IterationHint = executionPath.IterationHint
			};
		}
	}
}
