namespace Lanmeno.Beltaro.Plugin.Common.CodeGeneration
{
	/// <summary>
	/// One result of a function that has execution paths: the path to take next and the value it carries.
	/// </summary>
	public class NextResult
	{
		/// <summary>
		/// Constructs a new <see cref="NextResult"/>.
		/// </summary>
		/// <param name="key">The key of the execution path to take.</param>
		/// <param name="value">The output value of the execution path.</param>
		public NextResult(string key, object value)
		{
			Key = key;
			Value = value;
		}

		/// <summary>
		/// Gets the key of the execution path to take.
		/// </summary>
		public string Key { get; private set; }

		/// <summary>
		/// Gets the output value of the execution path.
		/// </summary>
		public object Value { get; private set; }
	}
}
