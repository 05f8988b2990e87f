/*
 * Turns a plain string into a WPF TextBlock of Runs in which tagged links and bare web or mail
 * addresses become clickable. Setting Text rebuilds ComputedText from scratch: ComputeText splits
 * out [url] markup into link runs and hands each stretch between them to CreateTextBlock, which
 * splits out addresses found by UrlRegex. Every link run carries its target in Tag and is recorded
 * in m_lstCurrentLinkBlocks so it can be restyled later. All link runs share one stored press
 * position, and a press followed by a release within 15 units opens the target if it is an http,
 * https or mailto address.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using SellaNex.Helpers;
using Microsoft.Surface.Presentation.Input;

namespace SellaNex.Presentation.Common.Controls
{
    public class TextBlockWithLinks : Control
    {
        /// <summary>
        /// Doubles as the name of LinkRegex's target group, so renaming that group in the pattern
        /// means changing this value too.
        /// </summary>
        public const string LinkToken = "url";

        /// <summary>
        /// Matches [url=target]label[/url] or [url]label[/url] case-insensitively; both parts are
        /// lazy, so two tags on one line stay separate matches, and the target group is empty when
        /// the =target part is absent. The '.' does not cross newlines, so a tag split over lines
        /// stays literal text.
        /// </summary>
        public static readonly Regex LinkRegex = new Regex(@"\[url(=(?<url>.*?))?\](?<value>.*?)\[/url\]", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);
        public static readonly Regex UrlRegex = new Regex(@"((([A-Za-z]{3,9}:(?:\/\/)?)(?:[-;:&=\+\$,\w]+@)?[A-Za-z0-9.-]+|(?:www.|[-;:&=\+\$,\w]+@)[A-Za-z0-9.-]+)((?:\/[\+~%\/.\w-_]*)?\??(?:[-\+=&;%@.\w_]*)#?(?:[.\!\/\\w]*))?)", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);
        public static readonly Regex MailRegex = new Regex(@"^\w+@\w+\.\w+$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        #region Dependency Properties
        #region Text Property
        /// <summary>
        /// Defaults to null; every change rebuilds ComputedText through OnTextChanged.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextBlockWithLinks), new FrameworkPropertyMetadata(null, OnTextChanged));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// The static property callbacks in this class forward to virtual instance hooks, so
        /// subclasses react by overriding the hook.
        /// </summary>
        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var refMe = (TextBlockWithLinks)d;
            string refOldText = (string)e.OldValue;
            string refNewText = refMe.Text;
            refMe.OnTextChanged(refOldText, refNewText);
        }

        /// <summary>
        /// Builds a fresh TextBlock on each change, seeded with the current wrapping, alignment and
        /// trimming, and swaps it in whole, so nothing from the previous text survives; null, empty
        /// or whitespace-only text leaves ComputedText null.
        /// </summary>
        protected virtual void OnTextChanged(string oldText, string newText)
        {
            if (!string.IsNullOrWhiteSpace(newText))
            {
                var newComputedText = new TextBlock
                {
                    TextWrapping = TextWrapping,
                    TextAlignment = TextAlignment,
                    TextTrimming = TextTrimming,
                };
                ComputeText(newText, newComputedText);

                // Valeur du parent calculée
                SetComputedText(newComputedText);
            }
            else
            {
                SetComputedText(null);
            }
        }
        #endregion Text Property

        #region ComputedText Property
        /// <summary>
        /// Read-only to outside callers: only this class and subclasses can set it, through
        /// SetComputedText with the private key.
        /// </summary>
        private static readonly DependencyPropertyKey ComputedTextPropertyKey = DependencyProperty.RegisterReadOnly("ComputedText", typeof(TextBlock), typeof(TextBlockWithLinks), new FrameworkPropertyMetadata(null, OnComputedTextChanged));
        public static readonly DependencyProperty ComputedTextProperty = ComputedTextPropertyKey.DependencyProperty;


        public TextBlock ComputedText { get { return (TextBlock)GetValue(ComputedTextProperty); } }

        protected void SetComputedText(TextBlock value) { SetValue(ComputedTextPropertyKey, value); }

        private static void OnComputedTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var refMe = (TextBlockWithLinks)d;
            TextBlock refOldTextBlock = (TextBlock)e.OldValue;
            TextBlock refNewTextBlock = refMe.ComputedText;
            refMe.OnComputedTextChanged(refOldTextBlock, refNewTextBlock);
        }
        /// <summary>
        /// Empty hook for subclasses, called after each replacement of ComputedText, including
        /// replacement by null.
        /// </summary>
        protected virtual void OnComputedTextChanged(TextBlock oldComputedText, TextBlock newComputedText)
        {
        }
        #endregion ComputedText Property

        #region LinkStyle Property

        public static readonly DependencyProperty LinkStyleProperty = DependencyProperty.Register("LinkStyle", typeof(Style), typeof(TextBlockWithLinks), new FrameworkPropertyMetadata(null, OnLinkStyleChanged));

        public Style LinkStyle
        {
            get { return (Style)GetValue(LinkStyleProperty); }
            set { SetValue(LinkStyleProperty, value); }
        }

        private static void OnLinkStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var refMe = (TextBlockWithLinks)d;
            Style refOldLinkStyle = (Style)e.OldValue;
            Style refNewLinkStyle = refMe.LinkStyle;
            refMe.OnLinkStyleChanged(refOldLinkStyle, refNewLinkStyle);
        }

        /// <summary>
        /// Restyles the existing link runs in place instead of rebuilding the text; before the
        /// first ComputeText the list is null and nothing happens.
        /// </summary>
        protected virtual void OnLinkStyleChanged(Style oldLinkStyle, Style newLinkStyle)
        {
            if (m_lstCurrentLinkBlocks != null)
            {
                foreach (Run refCurrentBlock in m_lstCurrentLinkBlocks)
                    refCurrentBlock.Style = newLinkStyle;
            }
        }
        #endregion LinkStyle Property

        #region TextWrapping Property

        /// <summary>
        /// Defaults to Wrap, so long text breaks onto new lines unless changed.
        /// </summary>
        public static readonly DependencyProperty TextWrappingProperty = DependencyProperty.Register("TextWrapping", typeof(TextWrapping), typeof(TextBlockWithLinks), new FrameworkPropertyMetadata(TextWrapping.Wrap, OnTextWrappingChanged));

        public TextWrapping TextWrapping
        {
            get { return (TextWrapping)GetValue(TextWrappingProperty); }
            set { SetValue(TextWrappingProperty, value); }
        }

        private static void OnTextWrappingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var refMe = (TextBlockWithLinks)d;
            TextWrapping refOldTextWrapping = (TextWrapping)e.OldValue;
            TextWrapping refNewTextWrapping = refMe.TextWrapping;
            refMe.OnTextWrappingChanged(refOldTextWrapping, refNewTextWrapping);
        }

        /// <summary>
        /// Pushes the change into the current TextBlock; when there is none, the value is still
        /// picked up by the next rebuild in OnTextChanged.
        /// </summary>
        protected virtual void OnTextWrappingChanged(TextWrapping oldTextWrapping, TextWrapping newTextWrapping)
        {
            if (ComputedText != null)
                ComputedText.TextWrapping = newTextWrapping;
        }
        #endregion TextWrapping Property

        #region TextAlignment Property

        /// <summary>
        /// Defaults to Justify rather than WPF's usual Left.
        /// </summary>
        public static readonly DependencyProperty TextAlignmentProperty = DependencyProperty.Register("TextAlignment", typeof(TextAlignment), typeof(TextBlockWithLinks), new FrameworkPropertyMetadata(TextAlignment.Justify, OnTextAlignmentChanged));

        public TextAlignment TextAlignment
        {
            get { return (TextAlignment)GetValue(TextAlignmentProperty); }
            set { SetValue(TextAlignmentProperty, value); }
        }

        private static void OnTextAlignmentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var refMe = (TextBlockWithLinks)d;
            TextAlignment refOldTextAlignment = (TextAlignment)e.OldValue;
            TextAlignment refNewTextAlignment = refMe.TextAlignment;
            refMe.OnTextAlignmentChanged(refOldTextAlignment, refNewTextAlignment);
        }

        /// <summary>
        /// Same pattern as wrapping: applied now if a TextBlock exists, otherwise at the next
        /// rebuild.
        /// </summary>
        protected virtual void OnTextAlignmentChanged(TextAlignment oldTextAlignment, TextAlignment newTextAlignment)
        {
            if (ComputedText != null)
                ComputedText.TextAlignment = newTextAlignment;
        }
        #endregion TextAlignment Property

        #region TextTrimming Property
        public static readonly DependencyProperty TextTrimmingProperty = DependencyProperty.Register("TextTrimming", typeof(TextTrimming), typeof(TextBlockWithLinks), new FrameworkPropertyMetadata(TextTrimming.None, OnTextTrimmingChanged));

        public TextTrimming TextTrimming
        {
            get { return (TextTrimming)GetValue(TextTrimmingProperty); }
            set { SetValue(TextTrimmingProperty, value); }
        }

        private static void OnTextTrimmingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var refMe = (TextBlockWithLinks)d;
            TextTrimming refOldTextTrimming = (TextTrimming)e.OldValue;
            TextTrimming refNewTextTrimming = refMe.TextTrimming;
            refMe.OnTextTrimmingChanged(refOldTextTrimming, refNewTextTrimming);
        }

        /// <summary>
        /// Same pattern as wrapping: applied now if a TextBlock exists, otherwise at the next
        /// rebuild.
        /// </summary>
        protected virtual void OnTextTrimmingChanged(TextTrimming oldTextTrimming, TextTrimming newTextTrimming)
        {
            if (ComputedText != null)
                ComputedText.TextTrimming = newTextTrimming;
        }

        #endregion TextTrimming Property
        #endregion Dependency Properties

        /// <summary>
        /// Every link Run of the current ComputedText, from both [url] tags and bare addresses;
        /// replaced at the start of each ComputeText and read by OnLinkStyleChanged.
        /// </summary>
        protected List<Run> m_lstCurrentLinkBlocks;

        /// <summary>
        /// Points the default style key at this type so a theme style keyed to TextBlockWithLinks
        /// is applied.
        /// </summary>
        static TextBlockWithLinks()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TextBlockWithLinks), new FrameworkPropertyMetadata(typeof(TextBlockWithLinks)));
        }

        /// <summary>
        /// Replaces the link list first; CreateTextBlock appends to that list, so it must only run
        /// after this point.
        /// </summary>
        protected virtual void ComputeText(string text, TextBlock parentBlock)
        {
            m_lstCurrentLinkBlocks = new List<Run>();
            string txt = text;

            MatchCollection refUrlMatches = LinkRegex.Matches(txt);

            // With no tags the whole text still goes through CreateTextBlock, so bare addresses
            // are linked anyway.
            if (refUrlMatches.Count == 0)
            {
                CreateTextBlock(text, parentBlock);
            }
            else
            {
                var lstUrls = new List<Tuple<string, string>>();

                foreach (Match refMatch in refUrlMatches)
                {
                    string refUrl = refMatch.Groups[LinkToken].Value;
                    string refValue = refMatch.Groups["value"].Value;
                    lstUrls.Add(new Tuple<string, string>(refUrl, refValue));
                }

                txt = LinkRegex.Replace(txt, "{link}");
                string[] splittedTxt = txt.Split(new[] { "{link}" }, StringSplitOptions.None);

                for (int i = 0; i < splittedTxt.Length; i++)
                {
                    // Plain pieces are scanned for bare addresses; link labels are not, so a label
                    // that looks like an address stays a single run.
                    CreateTextBlock(splittedTxt[i], parentBlock);

                    if (i < lstUrls.Count)
                    {
                        Tuple<string, string> refTuple = lstUrls[i];

                        // If no URL is defined use value as URL to open
                        string refUrl = !string.IsNullOrEmpty(refTuple.Item1) ? refTuple.Item1 : refTuple.Item2;
                        string refValue = refTuple.Item2;

                        var refRunUrl = new Run
                                            {
                                                Text = refValue,
                                                Tag = refUrl
                                            };
                        // Down captures the device and records the position, up opens the link if
                        // the pointer barely moved, and losing capture cancels the pending press;
                        // mouse and touch share each handler.
                        refRunUrl.MouseDown += OnLinkBlockInputDown;
                        refRunUrl.TouchDown += OnLinkBlockInputDown;
                        refRunUrl.MouseUp += OnLinkBlockClicked;
                        refRunUrl.TouchUp += OnLinkBlockClicked;
                        refRunUrl.LostMouseCapture += LinkBlockLostCapture;
                        refRunUrl.LostTouchCapture += LinkBlockLostCapture;

                        // Applied for the current LinkStyle; later LinkStyle changes reach this
                        // run through m_lstCurrentLinkBlocks.
                        refRunUrl.Style = LinkStyle;

                        parentBlock.Inlines.Add(refRunUrl);
                        m_lstCurrentLinkBlocks.Add(refRunUrl);
                    }
                }
            }
        }

        /// <summary>
        /// Appends to parentBlock instead of replacing its inlines, so ComputeText can call it once
        /// per piece, in order.
        /// </summary>
        protected virtual void CreateTextBlock(string text, TextBlock parentBlock)
        {
            string txt = text;

            MatchCollection refUrlMatches = UrlRegex.Matches(txt);


            if (refUrlMatches.Count == 0)
            {
                parentBlock.Inlines.Add(new Run
                {
                    Text = text
                });
            }
            else
            {
                var refUrls = new List<string>();

                foreach (Match refMatch in refUrlMatches)
                {
                    refUrls.Add(refMatch.Value);
                }

                txt = UrlRegex.Replace(txt, "{url}");
                string[] splitedTxt = txt.Split(new[] { "{url}" }, StringSplitOptions.None);

                for (int i = 0; i < splitedTxt.Length; i++)
                {
                    parentBlock.Inlines.Add(new Run
                    {
                        Text = (splitedTxt[i])
                    });

                    if (i < refUrls.Count)
                    {
                        string refUrl = refUrls[i];

                        var refRunUrl = new Run
                        {
                            Text = refUrl,
                            Tag = refUrl,
                        };
                        refRunUrl.MouseDown += OnLinkBlockInputDown;
                        refRunUrl.TouchDown += OnLinkBlockInputDown;
                        refRunUrl.MouseUp += OnLinkBlockClicked;
                        refRunUrl.TouchUp += OnLinkBlockClicked;
                        refRunUrl.LostMouseCapture += LinkBlockLostCapture;
                        refRunUrl.LostTouchCapture += LinkBlockLostCapture;

                        refRunUrl.Style = LinkStyle;

                        parentBlock.Inlines.Add(refRunUrl);
                        // Recorded alongside the [url] links so LinkStyle changes reach bare
                        // addresses too; this relies on ComputeText having created the list.
                        m_lstCurrentLinkBlocks.Add(refRunUrl);
                    }
                }
            }
        }


        /// <summary>
        /// Opens the target only when the release lies strictly within 15 units of the press on
        /// both axes; e.g. a press at (100,100) and a release at (114,90) opens, but a release at
        /// (115,100) does not. A release with no recorded press only releases capture.
        /// </summary>
        protected virtual void OnLinkBlockClicked(object sender, InputEventArgs args)
        {
            if (m_refInputDownPosition != null)
            {
                Point refPosition = args.Device.GetPosition(null);

                if (refPosition.X < m_refInputDownPosition.Value.X + 15 && refPosition.X > m_refInputDownPosition.Value.X - 15)
                {
                    if (refPosition.Y < m_refInputDownPosition.Value.Y + 15 && refPosition.Y > m_refInputDownPosition.Value.Y - 15)
                    {
                        // sender is the Run the handler was attached to, and its Tag holds the
                        // target string.
                        var refRun = (sender as FrameworkContentElement);
                        var strUrl = (refRun.Tag as string);

                        if (!string.IsNullOrWhiteSpace(strUrl))
                        {
                            if (MailRegex.IsMatch(strUrl))
                                strUrl = "mailto:" + strUrl;

                            Uri refUri;
                            if (TryGetLinkUri(strUrl, out refUri))
                            {
                                try
                                {
                                    // Hands the absolute URI to the system, which opens the
                                    // registered browser or mail program; a launch failure is
                                    // logged and otherwise ignored.
                                    Process.Start(refUri.AbsoluteUri);
                                }
                                catch (Exception refException)
                                {
                                    IFWLoggerHelper.WriteErrorEntry(null, "Error launching mail process !", refException);
                                }
                            }
                        }
                    }
                }
            }

            // Capture is released and the event marked handled whether or not a link was opened.
            args.Device.Capture(null);
            args.Handled = true;
        }

        /// <summary>
        /// Returns true only for absolute http, https or mailto URIs; anything else, such as a file
        /// path or an ftp address, is rejected even when it parses.
        /// </summary>
        private static bool TryGetLinkUri(string strUrl, out Uri refUri)
        {
            if (!Uri.TryCreate(strUrl, UriKind.Absolute, out refUri) && strUrl.Trim().StartsWith("www.", StringComparison.OrdinalIgnoreCase))
                Uri.TryCreate("http://" + strUrl.Trim(), UriKind.Absolute, out refUri);

            return refUri != null
                && (refUri.Scheme == Uri.UriSchemeHttp || refUri.Scheme == Uri.UriSchemeHttps || refUri.Scheme == Uri.UriSchemeMailto);
        }

        /// <summary>
        /// Captures the device on the Run so the matching release comes back to it even if the
        /// pointer has slid off, then records where the press happened.
        /// </summary>
        protected virtual void OnLinkBlockInputDown(object sender, InputEventArgs e)
        {
            e.Handled = true;
            e.Device.Capture(sender as IInputElement);
            m_refInputDownPosition = e.Device.GetPosition(null);
        }

        /// <summary>
        /// Press position shared by all link runs and devices; null when no press is pending.
        /// </summary>
        protected Point? m_refInputDownPosition;

        /// <summary>
        /// Clearing the press here means a release that arrives after capture was lost cannot open
        /// a link.
        /// </summary>
        protected virtual void LinkBlockLostCapture(object sender, InputEventArgs e)
        {
            m_refInputDownPosition = null;
            e.Handled = true;
        }
    }
}
