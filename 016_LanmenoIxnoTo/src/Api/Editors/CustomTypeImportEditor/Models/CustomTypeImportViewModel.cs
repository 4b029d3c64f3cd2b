using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Lanmeno.IxnoTo.Api.Editors.CustomTypeImportEditor.Models;

/// <summary>
/// The name and the sample data (JSON, XML, ...) entered in the custom type import window.
/// </summary>
public class CustomTypeImportViewModel : INotifyPropertyChanged
{
	private string name;
	private string data;

	public string Name
	{
		get => name;
		set
		{
			if (name == value) return;
			name = value;
			OnPropertyChanged();
		}
	}

	public string Data
	{
		get => data;
		set
		{
			if (data == value) return;
			data = value;
			OnPropertyChanged();
		}
	}

	/// <summary>
	/// Indents pasted JSON or XML so it reads well in the data box; any other text is returned as
	/// it is.
	/// </summary>
	public static string GetFormattedData(string text)
	{
		var trimmed = text?.Trim();
		if (string.IsNullOrEmpty(trimmed))
			return text;

		try
		{
			if (trimmed.StartsWith('{') || trimmed.StartsWith('['))
				return JToken.Parse(trimmed).ToString(Formatting.Indented);

			if (trimmed.StartsWith('<'))
				return XDocument.Parse(trimmed).ToString();
		}
		catch (JsonException)
		{
		}
		catch (System.Xml.XmlException)
		{
		}

		return text;
	}

	public event PropertyChangedEventHandler PropertyChanged;

	private void OnPropertyChanged([CallerMemberName] string propertyName = null)
		=> PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
