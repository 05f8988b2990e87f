// Stands in for AvalonEdit's TextEditor and TextDocument (ICSharpCode.AvalonEdit): a plain text box
// editing the document's text, with the highlighting definition kept for the caller.
using System;
using System.Windows.Controls;
using System.Windows.Markup;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Highlighting;

[assembly: XmlnsDefinition("http://icsharpcode.net/sharpdevelop/avalonedit", "ICSharpCode.AvalonEdit")]

namespace ICSharpCode.AvalonEdit
{
    public class TextEditor : ContentControl
    {
        private readonly TextBox m_refTextBox = new TextBox { AcceptsReturn = true, AcceptsTab = true };

        public TextEditor()
        {
            Document = new TextDocument();
            Content = m_refTextBox;
            m_refTextBox.TextChanged += (s, e) => Document.Text = m_refTextBox.Text;
            Document.TextChanged += (s, e) =>
            {
                if (m_refTextBox.Text != Document.Text)
                    m_refTextBox.Text = Document.Text;
            };
        }

        public TextDocument Document { get; private set; }

        public IHighlightingDefinition SyntaxHighlighting { get; set; }
    }
}

namespace ICSharpCode.AvalonEdit.Document
{
    public class TextDocument
    {
        private string m_strText = string.Empty;

        public event EventHandler TextChanged;

        public string Text
        {
            get { return m_strText; }
            set
            {
                // A null text becomes an empty string in this stub, unlike AvalonEdit's
                // TextDocument, which throws ArgumentNullException for null.
                string strValue = value ?? string.Empty;
                if (m_strText != strValue)
                {
                    m_strText = strValue;
                    if (TextChanged != null)
                        TextChanged(this, EventArgs.Empty);
                }
            }
        }
    }
}
