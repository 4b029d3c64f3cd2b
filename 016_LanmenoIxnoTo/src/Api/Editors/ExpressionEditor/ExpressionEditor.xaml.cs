/*
 * Runs a modal dialog for editing one expression. Execute turns the incoming value into editor
 * text, shows the scoped references, adds variable highlighting and a completion context, and
 * after OK builds a CSharpExpression from the text. Typed characters can open completion, and
 * drag-drop inserts plain strings or system function templates at the caret. The Test tab creates
 * an ExpressionTester off the UI thread, rebuilds it a second after the last ExpressionContent
 * change, and fills ExpressionValues with one input per reference. Grid row heights are saved and
 * restored through the CustomWindow layout overrides.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using GongSolutions.Wpf.DragDrop;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Highlighting;
using System.Collections.ObjectModel;
using System.Windows.Data;
using System.Collections.Concurrent;
using ICSharpCode.AvalonEdit.Editing;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Domain.Expressions;
using Lanmeno.Beltaro.Domain.Extensions;
using Lanmeno.Beltaro.Interfaces.Compilation.Expressions;
using Lanmeno.Beltaro.Interfaces.Compilation.BeltaroSystem;
using Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties;
using Lanmeno.IxnoTo.Api.Editors.ExpressionEditor.Helpers;
using Lanmeno.IxnoTo.Api.Editors.ExpressionEditor.Models;
using Lanmeno.IxnoTo.Api.Extensions;
using Lanmeno.IxnoTo.Api.Helpers;
using Lanmeno.IxnoTo.Icons;
using Lanmeno.Beltaro.Sdk.UI.Commands;
using Lanmeno.Beltaro.Sdk.UI.Windows;

namespace Lanmeno.IxnoTo.Api.Editors.ExpressionEditor
{
	/// <summary>
	/// Interaction logic for ExpressionEditor.xaml
	/// </summary>
	public partial class ExpressionEditor : CustomWindow, IDisposable, INotifyPropertyChanged, IDropTarget
	{
		/// <summary>
		/// Defines how often the expression tester should refresh if
		/// the expression content has changed.
		/// </summary>
		private const int ExpressionTesterRefreshMilliseconds = 1000;

		/// <summary>
		/// Shared by fetch and apply so the keys match, e.g. row 0 becomes
		/// "ExpressionEditor_MainGridRow_0".
		/// </summary>
		const string MainGridRowKeyFormat = "ExpressionEditor_MainGridRow_{0}";

		/// <summary>
		/// Non-null while a completion popup exists; the Closed handler set in
		/// TextEditor_TextArea_TextEntered sets it back to null.
		/// </summary>
		CompletionWindow completionWindow;
		private string expressionContent;
		private int textSelectionStart;
		private int textSelectionLength;
		private readonly UIController controller;

		/// <summary>
		/// Assigned in Execute before the dialog opens and read later by RefreshExpressionTester.
		/// </summary>
		private ScopedData scopedData;
		private CompletionContext completionContext;

		private ExpressionTester expressionTester;
		private IDisposable expressionObserver;
		/// <summary>
		/// Ensures the tester and its change subscription are set up once per window, however often
		/// the tab selection changes.
		/// </summary>
		private bool expressionTesterCreated;
		private string expressionResult;
		private bool canEvaluateExpression;

		/// <summary>
		/// Shared with WPF through EnableCollectionSynchronization, so ExpressionValues can be
		/// changed from background threads while bound.
		/// </summary>
		private readonly object expressionValuesLockObject = new object();
		/// <summary>
		/// Values the user entered, keyed by reference full name; they last only as long as this
		/// editor instance.
		/// </summary>
		private readonly Dictionary<string, string> savedExpressionValues = new Dictionary<string, string>();
		public ObservableCollection<ExpressionValueInputModel> ExpressionValues { get; } = new ObservableCollection<ExpressionValueInputModel>();

		/// <summary>
		/// Runs the private constructor first, so the window and command exist before the
		/// controller is stored.
		/// </summary>
		internal ExpressionEditor(UIController controller) : this()
		{
			this.controller = controller;
		}

		protected override bool PersistLayout { get; } = true;

		private ExpressionEditor()
		{
			// CanExecute reads CanEvaluateExpression, so the button state refreshes only when
			// CommandManager.InvalidateRequerySuggested is called.
			EvaluateExpressionCommand = new DelegateCommand(async () => await EvaluateExpression(),
				() => CanEvaluateExpression);

			// Registered before InitializeComponent so the bindings created there already see a
			// synchronized collection.
			BindingOperations.EnableCollectionSynchronization(ExpressionValues, expressionValuesLockObject);

			InitializeComponent();
			Owner = Application.Current.MainWindow;
			// Feeds every typed character into the completion logic.
			textEditor.TextArea.TextEntered += TextEditor_TextArea_TextEntered;
		}

		#region IDisposable Implementation

		/// <summary>
		/// Called by the using block in ExpressionEditorEntry once the dialog has closed; the
		/// tester and observer may still be null if the Test tab was never opened.
		/// </summary>
		public void Dispose()
		{
			textEditor.Dispose();
			expressionTester?.Dispose();
			expressionObserver?.Dispose();
		}

		#endregion

		/// <summary>
		/// modifiedValue stays null unless the dialog ends with OK. completionContext is created
		/// here, before ShowDialog, because typing reads it.
		/// </summary>
		public bool Execute(object value, ScopedData scopedData, out CSharpExpression modifiedValue, IDesignerProperty modifiedProperty = null)
		{
			modifiedValue = null;

			SetExpressionContent(value);
			
			resourceControl.ShowValues(scopedData, controller, modifiedProperty);
			ApplyExpressionHighlighting(scopedData);

			this.scopedData = scopedData;
			completionContext = new CompletionContext(scopedData);

			// ShowDialog blocks until the window closes; a null result counts as cancel.
			var result = ShowDialog().GetValueOrDefault();
			if (result)
			{
				// Only the characters of Environment.NewLine are trimmed from both ends, so
				// leading or trailing spaces stay in the expression.
				var text = ExpressionContent.Trim(Environment.NewLine.ToCharArray());
				modifiedValue = CSharpExpression.Create(
					text.ToExpression(),
					scopedData);
			}

			return result;
		}

		public override string ToString()
		{
			return "Expression Editor";
		}

		#region Bound Data

		/// <summary>
		/// Hold the content of the expression editor
		/// </summary>
		public string ExpressionContent
		{
			get { return expressionContent; }
			set
			{
				// A change event fires only when the value really changes; ExpressionContent
				// changes drive the throttled tester refresh.
				if (expressionContent != value)
				{
					expressionContent = value;
					OnPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Stores the location in the text where text selection was started
		/// </summary>
		public int TextSelectionStart
		{
			get { return textSelectionStart; }
			set 
			{ 
				if (textSelectionStart != value)
				{
					textSelectionStart = value;
					OnPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Stores the length of the current text selection
		/// </summary>
		public int TextSelectionLength
		{
			get { return textSelectionLength; }
			set
			{
				if (textSelectionLength != value)
				{
					textSelectionLength = value;
					OnPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Stores the output of the test expression
		/// </summary>
		public string ExpressionResult
		{
			get { return expressionResult; }
			set
			{
				if (expressionResult != value)
				{
					expressionResult = value;
					OnPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Determines if an expression can be evaluated.
		/// </summary>
		public bool CanEvaluateExpression
		{
			get { return canEvaluateExpression; }
			set
			{
				if (canEvaluateExpression != value)
				{
					canEvaluateExpression = value;
					OnPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Command responsible for evaluating the current expression.
		/// </summary>
		public ICommand EvaluateExpressionCommand { get; }

		#endregion

		#region IDropTarget implementation

		public void DragLeave(IDropInfo dropInfo)
		{
			dropInfo.Effects = DragDropEffects.None;
		}

		public void DragOver(IDropInfo dropInfo)
		{
			// Because && binds tighter than ||, the TextEditor check applies only to
			// SystemFunctionInfo data, while string data passes on its own.
			if (dropInfo.Data is string || dropInfo.Data is SystemFunctionInfo && dropInfo.VisualTarget is ICSharpCode.AvalonEdit.TextEditor)
			{
				var target = dropInfo.VisualTarget as ICSharpCode.AvalonEdit.TextEditor;

				// GetPositionFromPoint gives null when the pointer is not over text, e.g. below
				// the last line. The fallback then takes the column at the same X on the top row
				// (Y set to 0) and places the caret on the last line.
				var pos = target.GetPositionFromPoint(dropInfo.DropPosition);
				if (pos != null)
				{
					target.CaretOffset = target.Document.GetOffset(pos.Value.Line, pos.Value.Column);
				}
				else
				{
					var posEndOfDocument = dropInfo.DropPosition;
					posEndOfDocument.Y = 0;
					pos = target.GetPositionFromPoint(posEndOfDocument);

					target.CaretOffset = target.Document.GetOffset(target.LineCount, pos.Value.Column);
				}

				// Takes the drag source's effects so the drop is allowed; Drop then inserts at the
				// caret positioned here.
				dropInfo.Effects = dropInfo.DragInfo.Effects;
				target.Focus();
			}
		}

		/// <summary>
		/// Inserts at the caret set during DragOver by rebuilding the whole Text, then moves the
		/// caret past the inserted text, e.g. offset 3 plus "abc" gives caret 6.
		/// </summary>
		public void Drop(IDropInfo dropInfo)
		{
			var target = dropInfo.VisualTarget as ICSharpCode.AvalonEdit.TextEditor;
			string droppedText;
			if (dropInfo.Data is string)
			{
				droppedText = dropInfo.Data as string;
			}
			else if (dropInfo.Data is SystemFunctionInfo systemFunction)
			{
				droppedText = systemFunction.TemplateExpression;
			}
			else
			{
				return;
			}

			var offset = target.CaretOffset;
			target.Text = target.Text.Insert(offset, droppedText);
			target.CaretOffset = offset + droppedText.Length;
		}

		#endregion

		#region Layout Persistence

		/// <summary>
		/// Rows without a saved key keep their current height. If any conversion fails, every row
		/// is put back to the heights captured before the loop and the error is logged.
		/// </summary>
		private void ApplyGridLayoutInfo(Dictionary<string, string> layoutInfo)
		{
			var originalLayout = mainGrid.RowDefinitions.Select(rd => rd.Height).ToArray();
			try
			{
				// Apply saved heights, restore the original layout on failure
				var converter = new GridLengthConverter();
				for (var i = 0; i < mainGrid.RowDefinitions.Count; i++)
				{
					var key = string.Format(MainGridRowKeyFormat, i);
					if (layoutInfo.ContainsKey(key))
						mainGrid.RowDefinitions[i].Height = (GridLength)converter.ConvertFromString(layoutInfo[key]);
				}
			}
			catch (Exception ex)
			{
				Lanmeno.Beltaro.Common.Sdk.Logging.LogManager.Instance.GetCurrentClassLogger().Log(ex);
				for (var i = 0; i < originalLayout.Length; i++)
				{
					mainGrid.RowDefinitions[i].Height = originalLayout[i];
				}
			}
		}

		/// <summary>
		/// Uses Add, so the dictionary must not already hold these keys; FetchAdditionalLayoutInfo
		/// calls it on a fresh dictionary before resourceControl adds its own entries.
		/// </summary>
		private void FetchGridLayoutInfo(Dictionary<string, string> layoutInfo)
		{
			var converter = new GridLengthConverter();
			for (var i = 0; i < mainGrid.RowDefinitions.Count; i++)
			{
				// Add the height of each row to the layout information
				var rowDef = mainGrid.RowDefinitions[i];
				layoutInfo.Add(string.Format(MainGridRowKeyFormat, i), converter.ConvertToString(rowDef.Height));
			}
		}

		#endregion

		#region CustomWindow Implementation

		protected override void ApplyAdditionalLayoutInfo(Dictionary<string, string> layoutInfo)
		{
			ApplyGridLayoutInfo(layoutInfo);

			resourceControl.ApplyAdditionalLayoutInfo(layoutInfo);
		}

		protected override Dictionary<string, string> FetchAdditionalLayoutInfo()
		{
			var layoutInfo = new Dictionary<string, string>();
			FetchGridLayoutInfo(layoutInfo);

			resourceControl.FetchAdditionalLayoutInfo(layoutInfo);

			return layoutInfo;
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Setting DialogResult to true makes ShowDialog in Execute return true, which triggers
		/// building the expression.
		/// </summary>
		private void OKClick(object sender, RoutedEventArgs e)
		{			
			DialogResult = true;
			Close();
		}

		/// <summary>
		/// Converts the passed-in value into its corresponding expression
		/// </summary>
		private void SetExpressionContent(object value)
		{
			
			// The order of checks matters: null, then strings, then CSharpExpression, then complex
			// types, before the general ToString fallback.
			if(value == null)
			{
				ExpressionContent = string.Empty;
			}
			else if(value is string)
			{
				var textValue = value as string;

				//Determines if the value is an expression
				if (textValue.IsExpression())
				{
					ExpressionContent = textValue.ToLiteral();
				}
				else if (string.IsNullOrWhiteSpace(textValue))
				{
					ExpressionContent = string.Empty;
				}
				else
				{
					// CodeDom writes a quoted C# literal, e.g. the text say "hi" becomes "say
					// \"hi\"" with outer quotes.
					ExpressionContent = EscapeString(textValue);
				}
			}
			else if(value is CSharpExpression)
			{
				ExpressionContent = (value.ToString()).ToLiteral();
			}
			else if (ConversionHelpers.IsComplexTypeValue(value))
			{
				ExpressionContent = EscapeString(ConversionHelpers.ConvertComplexTypeValueToString(value));
			}
			else if (value is DateTime)
			{
				// Wrapped in quotes using DateTime's default ToString, without escaping.
				ExpressionContent = $"\"{value}\"";
			}
			else if (value is bool)
			{
				// True becomes true, matching the C# keyword.
				ExpressionContent = value.ToString().ToLower();
			}
			else
			{
				ExpressionContent = (value.ToString()).ToLiteral();
			}
		}

		private void ApplyExpressionHighlighting(ScopedData scopedData)
		{
			var definition = HighligtingHelpers.GetModifiedHighlightingDefinition("Lanmeno.IxnoTo.Api.Resources.ExpressionHighlightingDefinition.xshd");
			AddVariableHighlightingRule(definition, scopedData);
			textEditor.SyntaxHighlighting = definition;
		}

		private void AddVariableHighlightingRule(IHighlightingDefinition definition, ScopedData scopedData)
		{
			// Both input references (by FullName) and system variables (by QualifiedName) get
			// highlighted.
			var variableNames = scopedData.References.Select(r => r.FullName).Concat(scopedData.SysVariables.Select(v => v.QualifiedName));
			if (!variableNames.Any()) { return; } // No variables to highlight

			// The lookbehind and lookahead make a name match only when no word character or $
			// touches it, so a variable a is not highlighted inside ab.
			var startString = @"(?<=^|[^\w\$])";
			var endString = @"(?=$|[^\w\$])";

			// Regex.Escape guards names holding $ or '.', e.g. $.x becomes \$\.x inside the
			// alternation.
			var regexPattern = $@"{startString}({string.Join("|", variableNames.Select(Regex.Escape))}){endString}";

			// First throws if the .xshd definition has no color named "Variable".
			var rule = new HighlightingRule
			{
				Color = definition.NamedHighlightingColors.First(color => color.Name == "Variable"),
				Regex = new Regex(regexPattern),
			};

			definition.MainRuleSet.Rules.Add(rule);
		}

		private void TextEditor_TextArea_TextEntered(object sender, TextCompositionEventArgs e)
		{
			string scope = null;
			string match = null;

			// Determine whether to show completion window
			if (IsInStringLiteral(textEditor.Text, textEditor.CaretOffset) ||
				!completionContext.TryGetIdentifierEndingAt(textEditor.CaretOffset, textEditor.Text, out scope, out match))
			{
				completionWindow?.Close();
				return;
			}

			// Determine how much of the existing string to replace with the new argument,
			// either the entire existing string or just the text in the current qualification level.
			var matchSize = 0;
			// Qualified scopes open a popup only for $ or $.System, or when a dot was just typed;
			// other keystrokes leave an open popup untouched.
			if (e.Text == "." || scope.Contains('.'))
			{
				if (scope == "$" || scope == "$.System")
				{
					// For $ and $.System qualifiers, we show all available input references
					if (completionWindow != null)
					{
						return;
					}

					// Widens the replaced range over the qualifier, e.g. scope "$" with "." typed
					// gives -(1+1) = -2, so choosing an item replaces "$.".
					matchSize = -(scope.Length + (e.Text == "." ? 1 : 0));
				}
				else if (e.Text != ".")
				{
					return;
				}
			}
			else if (completionWindow != null)
			{
				// Don't reset completion window on any character
				return;
			}
			else
			{
				// Replaces the unqualified word typed so far, e.g. scope "ab" gives -2.
				matchSize = -scope.Length;
			}

			// At this point we know we want to show a completion window,
			// either for a namespace or a $ or $.System.anything qualifier.
			completionWindow = GetCompletionWindow();
			// The window starts at the caret; a negative matchSize moves its start back over the
			// existing text.
			completionWindow.StartOffset += matchSize;
			// Clearing the field lets the next keystroke open a new popup.
			completionWindow.Closed += (a, c) => completionWindow = null;
			// The popup is shown only when PopulateCompletionData reports that it added entries.
			if (completionContext.PopulateCompletionData(scope, match, completionWindow.CompletionList.CompletionData))
			{
				completionWindow.Show();
			}
		}

		/// <summary>
		/// Relies on the CSharp CodeDom provider to emit a quoted, escaped C# string literal for
		/// the value.
		/// </summary>
		private static string EscapeString(string value)
		{
			using (var writer = new StringWriter())
			{
				using (var provider = CodeDomProvider.CreateProvider("CSharp"))
				{
					provider.GenerateCodeFromExpression(
						new System.CodeDom.CodePrimitiveExpression(value),
						writer, null);

					return writer.ToString();
				}
			}
		}

		#endregion

		#region INotifyPropertyChanged Implementation

		public event PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion

		#region AvalonEdit Customization

		/// <summary>
		/// Matches normal "…" literals, ending at an unescaped quote, and verbatim @"…" literals;
		/// with Multiline, an unclosed literal ends at the end of the line.
		/// </summary>
		private static readonly Regex StringRegex = new Regex(@"(""[\s\S]*?((?<!\\)""|$))|(@""[\s\S]*?((?<!"")""|$))", RegexOptions.Multiline | RegexOptions.Compiled);

		/// <summary>
		/// A new window is built for each popup, bound to the editor's text area.
		/// </summary>
		private CompletionWindow GetCompletionWindow()
		{
			return new CompletionWindow(textEditor.TextArea)
			{
				Width = 280,
				AllowsTransparency = true,
				ResizeMode = ResizeMode.CanResizeWithGrip
			};
		}

		#endregion

		#region Expression Tester

		private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// The tester is created only when the Test tab is first selected. Task.Run keeps the
			// first evaluation check off the UI thread, and Throttle then refreshes once, 1000 ms
			// after the last ExpressionContent change.
			if ((TestTab?.IsSelected ?? false) && !expressionTesterCreated)
			{
				expressionTesterCreated = true;
				Task.Run(() =>
				{
					RefreshExpressionTester();

					expressionObserver =
						Observable
							.FromEventPattern<PropertyChangedEventArgs>(this, nameof(PropertyChanged))
							.Where(rx => rx.EventArgs.PropertyName == nameof(ExpressionContent))
							.Throttle(TimeSpan.FromMilliseconds(ExpressionTesterRefreshMilliseconds))
							.Subscribe(_ => RefreshExpressionTester());
				});
			}
		}

		/// <summary>
		/// Runs off the UI thread, either from Task.Run or the Rx throttle. It replaces the
		/// previous tester and sets the result text, the command state and the value inputs from
		/// CanEvaluate's flags.
		/// </summary>
		private void RefreshExpressionTester()
		{
			expressionTester?.Dispose();
			expressionTester = new ExpressionTester(ExpressionContent, scopedData);
			
			if (expressionTester.CanEvaluate(out var syntaxValid, out var referencesValid))
			{
				ExpressionResult = string.Empty;
				CanEvaluateExpression = true;
				PopulateExpressionValues();
			}
			else
			{
				if (!syntaxValid)
				{
					ExpressionResult = "Expression contains invalid syntax.";
					CanEvaluateExpression = false;
					ClearExpressionValues();
				}
				else if (!referencesValid)
				{
					ExpressionResult = InvalidReferenceErrorMessageHelper.GetErrorMessage(
						expressionTester.GetUniqueReferences(),
						false);
					CanEvaluateExpression = false;
					ClearExpressionValues();
				}
			}

			// Execute on background thread to wait the full sleeptime, even if EvaluateExpression is done.
			// This will prevent the Value input from focusing because of the WaitingSpinner disappearing.
			Task.Run(() =>
			{
				Thread.Sleep(500);
				UIHelpers.ExecuteOnUIThread(() =>
				{
					// Makes the command re-read CanEvaluateExpression, then sizes the grid and
					// columns to the refreshed list.
					CommandManager.InvalidateRequerySuggested();
					GridSizeHelpers.ResizeGridToListViewContent(expressionTestGrid);
					ListViewSizeHelpers.ResizeColumns(parameterListView);
				});
			}).ConfigureAwait(false);
		}

		/// <summary>
		/// Rebuilds the input list from the tester's unique references, locking each Add to match
		/// the synchronization registered in the constructor.
		/// </summary>
		private void PopulateExpressionValues()
		{
			ClearExpressionValues();

			foreach (var reference in expressionTester.GetUniqueReferences())
			{
				lock (expressionValuesLockObject)
				{
					ExpressionValues.Add(new ExpressionValueInputModel(reference, GetReferenceValue(reference)));
				}
			}
		}

		/// <summary>
		/// Lookup order: the user's earlier entry, then a readable DateTime default, then the type
		/// default's ToString, which is null when the default is null.
		/// </summary>
		private string GetReferenceValue(IReference reference)
		{
			// First try to find the previous value the user entered for this instance of the editor.
			// We don't want to bother with persisting that value and all it's usages
			if (savedExpressionValues.TryGetValue(reference.FullName, out var savedValue))
			{
				return savedValue;
			}

			// Default value is not null for DateTime, turn it into something readable
			if (reference.Type.GetUnderlyingType() == typeof(DateTime))
			{
				return ((DateTime)reference.Type.GetDefaultValue()).ToStringInUserCulture();
			}

			return reference.Type.GetDefaultValue()?.ToString();
		}

		/// <summary>
		/// Later entries with the same name overwrite earlier ones, so the latest value per
		/// reference is kept.
		/// </summary>
		private void SaveExpressionValues()
		{
			foreach (var expressionValue in ExpressionValues)
			{
				savedExpressionValues[expressionValue.Name] = expressionValue.Value;
			}
		}

		private void ClearExpressionValues()
		{
			lock (expressionValuesLockObject)
			{
				ExpressionValues.Clear();
			}
		}

		/// <summary>
		/// Disables the command while running and saves the entered values so they survive the next
		/// refresh. Values are passed as strings keyed by reference name; after
		/// ConfigureAwait(false) the continuation may not be on the UI thread, so the requery is
		/// marshalled back.
		/// </summary>
		private async Task EvaluateExpression()
		{
			if (!CanEvaluateExpression)
				return;

			CanEvaluateExpression = false;
			SaveExpressionValues();

			var result = await expressionTester.EvaluateAsync(ExpressionValues.ToDictionary(ev => ev.Name, ev => (object)ev.Value)).ConfigureAwait(false);

			ExpressionResult = result;
			CanEvaluateExpression = true;

			UIHelpers.ExecuteOnUIThread(CommandManager.InvalidateRequerySuggested);
		}

		private void GridSplitter_DragStarted(object sender, DragStartedEventArgs e)
		{
			var scrollViewer = UIHelpers.FindChild<ScrollViewer>(parameterListView);
			if (scrollViewer != null)
			{
				scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
			}
		}

		#endregion

		// By using the PreviewMouseDown event instead of handling text editor clicks individually, we ensure consistent behavior
		private void Window_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			// Any mouse press in the window closes an open completion popup.
			completionWindow?.Close();
		}

		private void expressionEditor_Activated(object sender, EventArgs e)
		{
			textEditor.Focus();
		}

		/// <summary>
		/// True when index lies after a literal's start and up to its end inclusive, e.g. for "ab"
		/// with the closing quote, positions 1 through 4 count as inside.
		/// </summary>
		private static bool IsInStringLiteral(string text, int index)
		{
			return StringRegex.Matches(text).Any(m => m.Index < index && index <= m.Index + m.Length);
		}

		private void resourceControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// Clears the selection and puts the caret at the end of the range recorded in
			// TextSelectionStart and TextSelectionLength.
			var index = TextSelectionStart + TextSelectionLength;
			textEditor.SelectionLength = 0;
			textEditor.CaretOffset = index;
			textEditor.Focus();
		}
	}
}
