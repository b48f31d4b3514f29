// Stand-in for TemplateEngine.Docx (Word template library): the container around an open Word
// document, over the Open XML SDK. SaveChanges writes the edited main document part back into the
// package; disposing closes the document.
using System;
using DocumentFormat.OpenXml.Packaging;

namespace TemplateEngine.Docx
{
	public class WordDocumentContainer : IDisposable
	{
		private readonly WordprocessingDocument _document;

		public WordDocumentContainer(WordprocessingDocument document)
		{
			_document = document ?? throw new ArgumentNullException(nameof(document));
		}

		public void SaveChanges()
		{
			_document.MainDocumentPart.Document.Save();
		}

		public void Dispose()
		{
			_document.Dispose();
		}
	}
}
