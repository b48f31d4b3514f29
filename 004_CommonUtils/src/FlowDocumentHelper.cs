/*
 * Converts WPF FlowDocuments to and from RTF bytes and plain text, appends one document to
 * another, and edits the text of the first paragraph. ToBinary and FromBinary round-trip content
 * through RTF by means of TextRange Save and Load, while ToBinary(string) loads plain text into a
 * new document with SetContent before saving it as RTF. ConvertToString decodes bytes as UTF-8
 * without parsing, so RTF bytes come back as raw RTF markup, unlike ToString, which loads them and
 * returns trimmed plain text.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Markup;

namespace Common.Utils
{
    public static class FlowDocumentHelper
    {
        /// <summary>
        /// Only the first block is searched, and only if it is a Paragraph; matching ignores case,
        /// and only the first occurrence is replaced.
        /// </summary>
        public static void ReplaceFirstText(FlowDocument flowDoc, string existingText, string newText)
        {
            Paragraph para = null;
            if (flowDoc == null)
                return;
            if (flowDoc.Blocks.FirstBlock is Paragraph)
            {
                para = (Paragraph)flowDoc.Blocks.FirstBlock;

            }

            // When the first block is not a paragraph or the document is empty, newText is
            // inserted as a new leading paragraph whatever existingText is.
            if (para == null)
            {
                para = new Paragraph(new Run(newText));
                para.SetResourceReference(System.Windows.Controls.Control.FontFamilyProperty, "{x:Static SystemFonts.MessageFontFamily}");
                para.SetResourceReference(System.Windows.Controls.Control.FontSizeProperty, "{x:Static SystemFonts.MessageFontSize}");
                if (flowDoc.Blocks.FirstBlock != null)
                    flowDoc.Blocks.InsertBefore(flowDoc.Blocks.FirstBlock, para);
                else
                    flowDoc.Blocks.Add(para);
                return;
            }

            var textRange = new System.Windows.Documents.TextRange(para.ContentStart, para.ContentEnd);

            var index = 0;
            if (existingText != string.Empty)
            {
                // Text is the paragraph's plain text, so the index is a character count that
                // ignores formatting boundaries; if existingText is not found, nothing changes.
                index = textRange.Text.IndexOf(existingText, StringComparison.OrdinalIgnoreCase);
                if (index < 0)
                    return;
            }
            else
            {
                // An empty existingText means insert: newText becomes a new paragraph before the
                // first one, and nothing is replaced.
                var p = new Paragraph(new Run(newText));
                p.SetResourceReference(System.Windows.Controls.Control.FontFamilyProperty, "{x:Static SystemFonts.MessageFontFamily}");
                p.SetResourceReference(System.Windows.Controls.Control.FontSizeProperty, "{x:Static SystemFonts.MessageFontSize}");
                flowDoc.Blocks.InsertBefore(flowDoc.Blocks.FirstBlock, p);
                return;

            }

            if (flowDoc.Blocks.FirstBlock is Paragraph)
            {
                // Offsets are counted in text characters, skipping inline element boundaries.
                var start = GetPositionAtCharOffset(textRange.Start, index);
                // Example: for "Hello world" held in runs "Hello " and "world", replacing "world"
                // gives index 6, which equals the first run's length, so start is that run's end;
                // the end offset 11 has 6 subtracted, steps over the run tags and lands 5
                // characters into the second run.
                var end = GetPositionAtCharOffset(textRange.Start, index + existingText.Length);
                var textRange2 = new TextRange(start, end);
                textRange2.Text = newText;
            }
        }

        /// <summary>
        /// Walks forward through text runs, subtracting each run's length from offset and stepping
        /// over element tags without counting them; returns null if the offset lies beyond the
        /// content.
        /// </summary>
        private static TextPointer GetPositionAtCharOffset(TextPointer start, int offset)
        {
            var navigator = start;
            while (navigator != null)
            {
                if (navigator.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text)
                {
                    var runLength = navigator.GetTextRunLength(LogicalDirection.Forward);
                    // Using <= lets an offset at a run's very end resolve inside that run rather
                    // than past its closing tag.
                    if (offset <= runLength)
                        return navigator.GetPositionAtOffset(offset);
                    offset -= runLength;
                    navigator = navigator.GetPositionAtOffset(runLength);
                }
                else
                {
                    navigator = navigator.GetNextContextPosition(LogicalDirection.Forward);
                }
            }
            return null;
        }


        /// <summary>
        /// Null input gives null rather than an empty document, unlike ToString, which treats null
        /// as empty.
        /// </summary>
        public static FlowDocument FromBinary(byte[] docBytes)
        {
            FlowDocument flowDoc = null;
            if (docBytes != null)
            {
                flowDoc = new FlowDocument();
                var textRange = new System.Windows.Documents.TextRange(flowDoc.ContentStart, flowDoc.ContentEnd);
                var memoryStream = new MemoryStream(docBytes);
                if (textRange.CanLoad(DataFormats.Rtf))
                    textRange.Load(memoryStream, DataFormats.Rtf);
            }

            return flowDoc;
        }

        public static byte[] ToBinary(FlowDocument doc)
        {
            if (doc == null)
                return null;

            var textRange = new System.Windows.Documents.TextRange(doc.ContentStart, doc.ContentEnd);
            var docStream = new MemoryStream();
            if (textRange.CanSave(DataFormats.Rtf))
            {
                // The stream is disposed after saving; MemoryStream.ToArray still returns its
                // contents afterwards.
                using (docStream)
                    textRange.Save(docStream, DataFormats.Rtf);
            }
            // If RTF cannot be saved, an empty array is returned.
            return docStream.ToArray();
        }

        public static byte[] ToBinary(string str)
        {
            if (str == null)
                return null;


            FlowDocument doc = new FlowDocument();

            SetContent(doc, str);
            return ToBinary(doc);
        }

        /// <summary>
        /// Appends a copy of the content of from at the end of to, then copies the page and column
        /// sizes of from onto to; if either is null, nothing happens.
        /// </summary>
        public static void AppendDocument(FlowDocument from, FlowDocument to)
        {
            if (to == null)
                return;
            if (from == null)
                return;

            var doc1Range = new System.Windows.Documents.TextRange(from.ContentStart, from.ContentEnd);
            using (System.IO.MemoryStream doc1Stream = new MemoryStream())
            {
                // The XAML written first is cleared before the XamlPackage is written, and the
                // stream is rewound before Load.
                System.Windows.Markup.XamlWriter.Save(doc1Range, doc1Stream);
                doc1Stream.SetLength(0);
                doc1Range.Save(doc1Stream, System.Windows.DataFormats.XamlPackage);
                doc1Stream.Position = 0;
                // The range is empty and sits at the end of to, so Load inserts content rather
                // than replacing what is there.
                TextRange doc2TextRange = new TextRange(to.ContentEnd, to.ContentEnd);
                doc2TextRange.Load(doc1Stream, System.Windows.DataFormats.XamlPackage);
            }
            to.ColumnWidth = from.ColumnWidth;
            to.MaxPageWidth = from.MaxPageWidth;
            to.MaxPageHeight = from.MaxPageHeight;
            to.PageWidth = from.PageWidth;
            to.PageHeight = from.PageHeight;
        }

        public static void SetContent(FlowDocument flowDocument, string text)
        {
            if (text == null)
                text = string.Empty;

            flowDocument.SetResourceReference(System.Windows.Controls.Control.FontFamilyProperty, "{x:Static SystemFonts.MessageFontFamily}");
            flowDocument.SetResourceReference(System.Windows.Controls.Control.FontSizeProperty, "{x:Static SystemFonts.MessageFontSize}");

            byte[] byteArray = Encoding.UTF8.GetBytes(text);
            MemoryStream stream = new MemoryStream(byteArray);
            var textRange = new System.Windows.Documents.TextRange(flowDocument.ContentStart, flowDocument.ContentEnd);
            // DataFormats.Text loads plain text and replaces the whole content of the document;
            // null text leaves it empty.
            textRange.Load(stream, DataFormats.Text);
        }

        public static string ToString(byte[] docBytes)
        {
            var doc = new FlowDocument();
            if (docBytes != null)
            {
                var textRange = new System.Windows.Documents.TextRange(doc.ContentStart, doc.ContentEnd);
                var memoryStream = new MemoryStream(docBytes);
                if (textRange.CanLoad(DataFormats.Rtf))
                    textRange.Load(memoryStream, DataFormats.Rtf);
            }


            // Null bytes leave the document empty, so the result is an empty string.
            return new System.Windows.Documents.TextRange(doc.ContentStart, doc.ContentEnd).Text.Trim();
        }

        public static string ConvertToString(byte[] docBytes)
        {
            if (docBytes == null)
                return "";
            return System.Text.Encoding.UTF8.GetString(docBytes);
        }
    }

}
