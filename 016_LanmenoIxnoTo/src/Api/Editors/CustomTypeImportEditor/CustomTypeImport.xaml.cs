/*
 * Shows a modal dialog for entering a name and data, and returns them only when the dialog is
 * accepted. Display builds the view model, opens the window as a child of the main window, and
 * copies Name and Data out of the view model only when ShowDialog returns true. Unicode text
 * pasted into dataTextBox is first reformatted by CustomTypeImportViewModel.GetFormattedData
 * before the box receives it.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using Lanmeno.IxnoTo.Api.Editors.CustomTypeImportEditor.Models;
using Lanmeno.Beltaro.Sdk.UI.Controls;
using Lanmeno.Beltaro.Sdk.UI.Windows;

namespace Lanmeno.IxnoTo.Api.Editors.CustomTypeImportEditor;

/// <summary>
/// Interaction logic for CustomTypeImport
/// </summary>
public partial class CustomTypeImport : CustomWindow
{
	protected override bool PersistLayout => true;

	private CustomTypeImport(CustomTypeImportViewModel context)
	{
		InitializeComponent();
		DataObject.AddPastingHandler(dataTextBox, OnPaste);
		DataContext = context;
	}

	public static bool Display(out string name, out string data)
	{
		var context = new CustomTypeImportViewModel();
		var editor = new CustomTypeImport(context)
		{
			Owner = Application.Current.MainWindow
		};
		// Both outputs start as null so that a cancelled or closed dialog hands back nulls.
		name = null;
		data = null;
		var result = editor.ShowDialog() == true;
		if (result)
		{
			name = context.Name;
			data = context.Data;
		}
		return result;
	}

	private void OnPaste(object sender, DataObjectPastingEventArgs e)
	{
		// Pastes without Unicode text go through unchanged.
		if (!e.SourceDataObject.GetDataPresent(DataFormats.UnicodeText, true))
		{
			return;
		}

		var text = e.SourceDataObject.GetData(DataFormats.UnicodeText) as string;
		var dataObject = new DataObject();
		dataObject.SetData(DataFormats.UnicodeText, CustomTypeImportViewModel.GetFormattedData(text));
		// Replacing the pasted data object makes the text box insert the formatted text in place
		// of the clipboard text.
		e.DataObject = dataObject;
	}

	private void OKClick(object sender, RoutedEventArgs e)
	{
		// Setting the result closes the dialog.
		DialogResult = true;
	}
}
