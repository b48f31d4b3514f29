// Stand-in for ICSharpCode.AvalonEdit (text editor component): the TextDocument that holds the edited text.
using System;

namespace ICSharpCode.AvalonEdit.Document
{
	public sealed class TextDocument
	{
		private string _text;

		public TextDocument(string initialText)
		{
			_text = initialText ?? throw new ArgumentNullException(nameof(initialText));
		}

		public string Text
		{
			get { return _text; }
			set { _text = value ?? throw new ArgumentNullException(nameof(value)); }
		}
	}
}
