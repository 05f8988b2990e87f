namespace SellaNex.Parsers.Html
{
    /// <summary>
    /// Token kinds produced while scanning HTML; EOF marks the end of input so a reader loop can
    /// stop on it.
    /// </summary>
    enum HtmlTokenType
    {
        OpeningTagStart,        // <
        ClosingTagStart,        // </
        TagEnd,                 // >
        EmptyTagEnd,            // />
        EqualSign,              // =
        Name,
        /// <summary>
        /// Unlike Text, an Atom is an unquoted value such as an attribute value.
        /// </summary>
        Atom,                   // some text without quote marks
        Text,
        Comment,                // <!-- Comment -->
        EOF                     // end of input
    } // HtmlTokenType
}
