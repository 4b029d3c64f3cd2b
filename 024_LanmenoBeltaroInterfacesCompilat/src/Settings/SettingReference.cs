using Lanmeno.Beltaro.Interfaces.Compilation.Expressions;

namespace Lanmeno.Beltaro.Interfaces.Compilation.Settings;

/// <summary>
/// Represents an Official Setting used within a <see cref="TemplateParser"/> expression.
/// </summary>
public sealed class SettingReference
{
	/// <summary>
	/// Initializes a new instance of the <see cref="SettingReference"/> class.
	/// </summary>
	/// <param name="placeholder">The placeholder used to reference the Official Setting in the expresion.</param>
	/// <param name="settingName">The name of the Official Setting.</param>
	public SettingReference(string placeholder, string settingName)
	{
		// Stored without checks; null or empty placeholder or name are accepted as given.
		Placeholder = placeholder;
		SettingName = settingName;
	}

	/// <summary>
	/// Gets the placeholder text used to reference the Official Setting in the expresion.
	/// </summary>
	public string Placeholder { get; }

	/// <summary>
	/// Gets the name of the Official Setting.
	/// </summary>
	public string SettingName { get; }
}
