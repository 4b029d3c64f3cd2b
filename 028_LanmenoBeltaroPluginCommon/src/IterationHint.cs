namespace Lanmeno.Beltaro.Plugin.Common
{
	/// <summary>
	/// A hint at how often an execution path is taken each time its function runs.
	/// </summary>
	public enum IterationHint
	{
		/// <summary>
		/// The path is taken at most once.
		/// </summary>
		ZeroOrOnce,

		/// <summary>
		/// The path is taken exactly once.
		/// </summary>
		Single,

		/// <summary>
		/// The path may be taken several times.
		/// </summary>
		Multi,

		/// <summary>
		/// The path is taken many times, for example once for each item of a list.
		/// </summary>
		HighlyIterative,

		/// <summary>
		/// The path is taken last, after the other paths.
		/// </summary>
		Last
	}
}
