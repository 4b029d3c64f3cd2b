using Lanmeno.Beltaro.Interfaces.Compilation.Runtime;
using Lanmeno.Beltaro.Interfaces.Compilation.Settings;
using System.Collections.Generic;

namespace Lanmeno.Beltaro.Runtime.Api
{
	/// <summary>
	/// A set of settings along with the references extractor to determine mentioned references
	/// </summary>
	/// <seealso cref="ISettings" />
	public sealed class Settings : ISettings
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Settings"/> class.
		/// </summary>
		/// <param name="values">The values.</param>
		/// <param name="referenceReferenceExtractor">The reference reference extractor.</param>
		public Settings(IReadOnlyDictionary<string, object> values, ISettingReferenceExtractor referenceReferenceExtractor)
		{
			// The dictionary is kept by reference rather than copied, so changes the caller makes
			// later through a mutable instance show up in Values.
			Values = values;
			// Neither argument is checked for null; the extractor is stored as given.
			ReferenceReferenceExtractor = referenceReferenceExtractor;
		}

		/// <summary>
		/// Gets the values.
		/// </summary>
		/// <value>
		/// The values.
		/// </value>
		public IReadOnlyDictionary<string, object> Values { get; }

		/// <summary>
		/// Gets the reference reference extractor.
		/// </summary>
		/// <value>
		/// The reference reference extractor.
		/// </value>
		public ISettingReferenceExtractor ReferenceReferenceExtractor { get; }
	}
}
