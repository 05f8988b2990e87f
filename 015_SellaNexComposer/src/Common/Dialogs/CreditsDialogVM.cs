/*
 * Builds the credits dialog content by loading an RTF file from a Resources/Credits folder beside
 * the assembly into the FlowDocument exposed through Document. If the file is missing or fails to
 * load, the document instead holds a single red italic paragraph stating the problem, so Document
 * is set on every path through the constructor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using System.IO;
using SellaNex.Composer.Common.Dialogs;

namespace SellaNex.Composer.Common.Dialogs
{
    public class CreditsDialogVM : Presentation.Common.Interfaces.Dialogs.WindowContent
    {
        private FlowDocument document;
        public FlowDocument Document
        {
            get
            {
                return this.document;
            }
            set
            {
                this.document = value;

                this.NotifyPropertyChanged("Document");
            }
        }

        public CreditsDialogVM() : base(Presentation.Common.Interfaces.Dialogs.WindowType.Normal)
        {
            this.Title = "Credits";

            // The path is anchored on the folder of the assembly that holds this class, not on the
            // process working directory.
            string filePath = System.IO.Path.GetFullPath(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(this.GetType().Assembly.Location), "Resources", "Credits", "Credits.rtf"));

            if (File.Exists(filePath))
            {
                try
                {
                    using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                    {
                        // Assigning through the property raises the Document change notification
                        // before any content is loaded; the 600 page width then constrains the
                        // layout.
                        Document = new FlowDocument();
                        Document.PageWidth = 600;

                        // This range spans the whole empty document, so Load replaces its content
                        // with the parsed RTF.
                        TextRange range = new TextRange(Document.ContentStart, Document.ContentEnd);
                        range.Load(fileStream, DataFormats.Rtf);
                    }
                }
                catch
                {
                    // Any exception from opening or parsing the file lands here and replaces the
                    // document with a fresh one holding only this message.
                    Paragraph errorParagraph = new Paragraph(new Run("Unable to load Credits.rtf file."));
                    errorParagraph.Foreground = Brushes.Red;
                    errorParagraph.FontStyle = FontStyles.Italic;
                    Document = new FlowDocument();
                    Document.Blocks.Add(errorParagraph);
                }
            }
            else
            {
                Paragraph errorParagraph = new Paragraph(new Run("Credits.rtf file can't be found."));
                errorParagraph.Foreground = Brushes.Red;
                errorParagraph.FontStyle = FontStyles.Italic;
                Document = new FlowDocument();
                Document.Blocks.Add(errorParagraph);
            }
        }
    }
}
