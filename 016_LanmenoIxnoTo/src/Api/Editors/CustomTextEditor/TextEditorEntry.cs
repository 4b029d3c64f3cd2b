namespace Lanmeno.IxnoTo.Api.Editors.CustomTextEditor
{
    /// <summary>
    /// Option entry that opens the text editor for a string value.
    /// </summary>
    public class TextEditorEntry
    {
        /// <summary>
        /// A new editor is created for each call, so nothing carries over between calls.
        /// </summary>
        public bool Execute(string value, out string modifiedValue)
        {
            var editor = new CustomTextEditor();
            return editor.Execute(value, out modifiedValue);
        }

        public override string ToString()
        {
            return "Text Editor";
        }
    }
}
