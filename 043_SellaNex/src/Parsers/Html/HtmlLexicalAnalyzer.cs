/*
 * Turns an HTML string into tokens that are pulled one at a time: each GetNextToken call sets
 * TokenType and Token and moves a single position forward through the input. A flag records
 * whether that position is inside a tag, and the two states read the same characters by different
 * rules. Inside a tag, a word right after '=' is read as a value, and a tag name right after an
 * opening tag start may arm a skip over script or style content. Once the end is reached, every
 * further call gives EOF.
 */
using System;
using System.Net;

namespace SellaNex.Parsers.Html
{
    /// <summary>
    /// Splits HTML text into HtmlTokenType tokens. Outside a tag it gives Text, Comment (doctype and
    /// processing instructions count as comments) and the tag starts; inside a tag Name (lower case),
    /// EqualSign, Atom (an unquoted value), Text (a quoted value) and the tag ends. Text and values
    /// come entity-decoded; the content of script and style elements is skipped.
    /// </summary>
    internal class HtmlLexicalAnalyzer
    {
        private readonly string m_strInput;
        private int m_iPosition;
        /// <summary>
        /// True from a tag start until its '&gt;' or '/&gt;', and selects ReadInsideTag.
        /// </summary>
        private bool m_bInsideTag;
        /// <summary>
        /// Holds "script" or "style" while that tag's own start tag is being read. If the tag then
        /// ends with '&gt;', the position jumps to the matching closing tag. It is cleared at every
        /// tag end.
        /// </summary>
        private string m_strRawTextTag;

        public HtmlLexicalAnalyzer(string strInput)
        {
            // A null input reads as empty, so the first token is EOF.
            m_strInput = strInput ?? string.Empty;
        }

        public HtmlTokenType TokenType { get; private set; }

        public string Token { get; private set; }

        public void GetNextToken()
        {
            // The type before this read. ReadInsideTag uses it to tell a value after '=' from a
            // name, and a tag name right after OpeningTagStart from an attribute name.
            HtmlTokenType ePrevious = TokenType;
            Token = string.Empty;
            if (m_bInsideTag)
                ReadInsideTag(ePrevious);
            else
                ReadOutsideTag();
        }

        private char Peek(int iOffset)
        {
            // Past the end it gives '\0', which matches none of the tests, so look-ahead needs no
            // bounds checks.
            return m_iPosition + iOffset < m_strInput.Length ? m_strInput[m_iPosition + iOffset] : '\0';
        }

        private void ReadOutsideTag()
        {
            if (m_iPosition >= m_strInput.Length)
            {
                TokenType = HtmlTokenType.EOF;
                return;
            }
            if (Peek(0) == '<' && (Peek(1) == '!' || Peek(1) == '?'))
            {
                // '<!--' ends at '-->'; anything else, such as a doctype or '<?...', ends at the
                // first '>'. For "<!-- a -->" the token is " a " and the position moves past
                // "-->"; for "<!DOCTYPE html>" it is "DOCTYPE html". An unterminated one takes the
                // rest of the input.
                bool bComment = string.CompareOrdinal(m_strInput, m_iPosition, "<!--", 0, 4) == 0;
                int iEnd = bComment ? m_strInput.IndexOf("-->", m_iPosition + 4, StringComparison.Ordinal) : m_strInput.IndexOf('>', m_iPosition);
                int iStart = m_iPosition + (bComment ? 4 : 2);
                Token = iEnd < 0 ? m_strInput.Substring(iStart) : m_strInput.Substring(iStart, Math.Max(0, iEnd - iStart));
                m_iPosition = iEnd < 0 ? m_strInput.Length : iEnd + (bComment ? 3 : 1);
                TokenType = HtmlTokenType.Comment;
                return;
            }
            // A tag needs a letter after '<' or after '</'. Only the '<' or '</' is consumed, so
            // the next call reads the name inside the tag.
            if (Peek(0) == '<' && (char.IsLetter(Peek(1)) || Peek(1) == '/' && char.IsLetter(Peek(2))))
            {
                TokenType = Peek(1) == '/' ? HtmlTokenType.ClosingTagStart : HtmlTokenType.OpeningTagStart;
                m_iPosition += Peek(1) == '/' ? 2 : 1;
                m_bInsideTag = true;
                return;
            }
            // A '<' that starts no tag is text
            int iNext = m_strInput.IndexOf('<', m_iPosition + 1);
            if (iNext < 0)
                iNext = m_strInput.Length;
            // Entities are decoded, e.g. "a &amp; b" gives "a & b".
            Token = WebUtility.HtmlDecode(m_strInput.Substring(m_iPosition, iNext - m_iPosition));
            m_iPosition = iNext;
            TokenType = HtmlTokenType.Text;
        }

        private void ReadInsideTag(HtmlTokenType ePrevious)
        {
            while (m_iPosition < m_strInput.Length && char.IsWhiteSpace(m_strInput[m_iPosition]))
                m_iPosition++;
            char cCurrent = Peek(0);
            // Ending inside a tag gives EOF without leaving the tag, and later calls keep
            // returning EOF.
            if (m_iPosition >= m_strInput.Length)
            {
                TokenType = HtmlTokenType.EOF;
            }
            else if (cCurrent == '>' || cCurrent == '/' && Peek(1) == '>')
            {
                TokenType = cCurrent == '>' ? HtmlTokenType.TagEnd : HtmlTokenType.EmptyTagEnd;
                m_iPosition += cCurrent == '>' ? 1 : 2;
                m_bInsideTag = false;
                // After the '>' of a script or style start tag, the content up to "</script" or
                // "</style" (any case) is skipped, and that closing tag is left for the next read.
                // Without one, the rest of the input is skipped. "<script/>" skips nothing.
                if (m_strRawTextTag != null && TokenType == HtmlTokenType.TagEnd)
                {
                    int iEnd = m_strInput.IndexOf("</" + m_strRawTextTag, m_iPosition, StringComparison.OrdinalIgnoreCase);
                    m_iPosition = iEnd < 0 ? m_strInput.Length : iEnd;
                }
                m_strRawTextTag = null;
            }
            else if (cCurrent == '=')
            {
                TokenType = HtmlTokenType.EqualSign;
                m_iPosition++;
            }
            else if (cCurrent == '"' || cCurrent == '\'')
            {
                // A quoted value runs to the same quote character, so a single-quoted value may
                // hold '"'. If the quote is never closed, the value runs to the end.
                int iEnd = m_strInput.IndexOf(cCurrent, m_iPosition + 1);
                if (iEnd < 0)
                    iEnd = m_strInput.Length;
                Token = WebUtility.HtmlDecode(m_strInput.Substring(m_iPosition + 1, iEnd - m_iPosition - 1));
                m_iPosition = Math.Min(iEnd + 1, m_strInput.Length);
                TokenType = HtmlTokenType.Text;
            }
            else
            {
                // After '=' an unquoted value runs to the next space or '>'; a name stops at '=', '/' and quotes too
                int iStart = m_iPosition;
                // For "<a href=x/y>" the value is the atom "x/y". For "<a href=x/>" it is "x/",
                // followed by TagEnd rather than EmptyTagEnd.
                bool bAtom = ePrevious == HtmlTokenType.EqualSign;
                while (m_iPosition < m_strInput.Length && !char.IsWhiteSpace(m_strInput[m_iPosition]) && m_strInput[m_iPosition] != '>'
                       && (bAtom || "=/\"'".IndexOf(m_strInput[m_iPosition]) < 0))
                    m_iPosition++;
                // Whitespace, '>', '=' and quotes are all handled above, so only a '/' not
                // followed by '>' can give an empty read here. It is skipped and reading restarts
                // with the same previous type.
                if (m_iPosition == iStart)
                {
                    // A stray '/' inside a tag
                    m_iPosition++;
                    ReadInsideTag(ePrevious);
                    return;
                }
                Token = m_strInput.Substring(iStart, m_iPosition - iStart);
                // Names are lower-cased so the script/style test and the converter's tag sets need
                // only one case; values keep their case.
                TokenType = bAtom ? HtmlTokenType.Atom : HtmlTokenType.Name;
                if (bAtom)
                    Token = WebUtility.HtmlDecode(Token);
                else
                    Token = Token.ToLowerInvariant();
                // Only the name right after '<' counts, so an attribute called script does not
                // trigger the skip.
                if (ePrevious == HtmlTokenType.OpeningTagStart && (Token == "script" || Token == "style"))
                    m_strRawTextTag = Token;
            }
        }
    }
}
