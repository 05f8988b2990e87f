/*
 * Plays a local .swf file inside the web control by wrapping it in a generated HTML page that
 * holds an object/embed pair. Navigate sends any URL whose unescaped path ends in ".swf" to
 * LoadFlash and hands every other URL to the base browser. LoadFlash writes that page once to a
 * session temp file named from the file name, a path hash and the options, then loads it; if no
 * temp name can be made, it loads the HTML inline instead. Play, pause and stop are script calls
 * on the embed with id "flashPlayer", and State records only the last command issued, never what
 * the player reports.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using SellaNex.Helpers;
using SellaNex.IO;

namespace SellaNex.WebBrowser
{
    public class IFWFlashControl : IFWWebControl
    {

        /// <summary>
        /// Set only by this class's load and command methods. Nothing reads the plugin's real state
        /// back, so this can drift from what the player is doing.
        /// </summary>
        public FlashPlayerState State
        {
            get { return (FlashPlayerState)GetValue(StateProperty); }
            protected set { SetValue(StateProperty, value); }
        }

        /// <summary>
        /// LoadFlash sets this to true, and Navigate sets it to false when it hands a non-swf URL
        /// to the base browser.
        /// </summary>
        public bool IsInFlashMode
        {
            get { return (bool)GetValue(IsInFlashModeProperty); }
            set { SetValue(IsInFlashModeProperty, value); }
        }

        public bool IsLoop
        {
            get { return (bool)GetValue(IsLoopProperty); }
            set { SetValue(IsLoopProperty, value); }
        }

        /// <summary>
        /// Read when LoadFlash builds the page and picks the temp name, so a change only takes
        /// effect on the next load or reload. Defaults to true.
        /// </summary>
        public bool IsPlayAtLoad
        {
            get { return (bool)GetValue(IsPlayAtLoadProperty); }
            set { SetValue(IsPlayAtLoadProperty, value); }
        }

        /// <summary>
        /// Content stays interactive so the plugin gets input, while scrolling and zoom are turned
        /// off for the full-size embed.
        /// </summary>
        public IFWFlashControl()
        {
            InteractWithContent = true;
            AllowScroll = false;
            AllowZoom = false;
        }

        /// <summary>
        /// Static, so every instance in the process shares it. Two controls loading the same file
        /// cannot both find the temp page missing and write it at once.
        /// </summary>
        private static readonly object HTMLWriterLock = new object();

        /// <summary>
        /// Takes the first 8 bytes of the SHA-256 of the UTF-8 path; BitConverter gives "AB-CD-..."
        /// (23 chars), and removing the dashes leaves 16 hex characters. Equal paths give equal
        /// keys, so the temp page can be reused.
        /// </summary>
        private static string GetPathKey(string fullName)
        {
            using (var sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(fullName));
                return BitConverter.ToString(hash, 0, 8).Replace("-", "");
            }
        }

        public void LoadFlash(string file)
        {
            IsInFlashMode = true;
            FileInfo fileInfo = new FileInfo(file);
            // A Uri built from an absolute local path is a file URI, and AbsoluteUri escapes
            // characters such as spaces, so the src attribute stays valid.
            Uri urlToLoad = new Uri(fileInfo.FullName);

            StringBuilder flashHTML = new StringBuilder();
            flashHTML.AppendLine("<html>");
            flashHTML.AppendLine("<body style=\"margin: 0\" scroll=\"no\">");
            flashHTML.AppendLine(@"<object classid=""clsid:D27CDB6E-AE6D-11cf-96B8-444553540000"" width=""100%"" height=""100%""   type=""application/x-shockwave-flash"" codebase=""http://download.macromedia.com/pub/shockwave/cabs/flash/swflash.cab#version=7,0,19,0"">");
            flashHTML.AppendLine("<param name=\"allowScriptAccess\" value=\"never\"> ");
            // The code below enables flash player full screen mode
            flashHTML.AppendLine("<param name=\"allowFullscreen\" value=\"true\" />");
            flashHTML.AppendLine("<param name=\"quality\" value=\"best\"> ");
            flashHTML.AppendLine("<param name=\"wmode\" value=\"transparent\"> ");
            flashHTML.Append("<embed wmode=\"transparent\" id=\"flashPlayer\" src=\"" + urlToLoad.AbsoluteUri + "\" quality=\"best\" ");
            // Concatenating a bool writes "True" or "False" into the play and loop attributes.
            flashHTML.Append("width=\"100%\" height=\"100%\" play=\"" + IsPlayAtLoad + "\" ");
            flashHTML.Append("loop=\"" + IsLoop + "\" allowScriptAccess=\"always\" allowFullScreen=\"true\" ");
            flashHTML.Append("quality=\"high\" type=\"application/x-shockwave-flash\" ");
            flashHTML.Append("pluginspage=\"http://www.adobe.com/go/getflashplayer\"></embed>");
            flashHTML.AppendLine("</object>");
            flashHTML.AppendLine("</body>");
            flashHTML.AppendLine("</html>");

            // Stays null when the file name is empty or the temp directory lookup throws; the null
            // then routes loading to the inline LoadHtml branch below.
            string temphtml = null;
            try
            {
                // The temp name depends on the file name, a key of its full path and the loop and
                // autoplay options, so files with the same name in different folders get
                // separate pages.
                if (!String.IsNullOrEmpty(fileInfo.Name))
                {
                    // the temporary filename is VIDEOFILENAME_PATHKEY_loop_autoplay.html
                    var optionsStr = "";

                    if (IsLoop)
                    {
                        optionsStr += "_loop";
                    }
                    if (IsPlayAtLoad)
                    {
                        optionsStr += "_autoplay";
                    }

                    // Example: C:\media\intro.swf with IsLoop and IsPlayAtLoad both true becomes
                    // "intro.swf_" + 16 hex chars + "_loop_autoplay.html" in the "Flash" session
                    // folder.
                    temphtml = Path.Combine(IFWFileHelper.GetSessionTempDirectory("Flash"), fileInfo.Name + "_" + GetPathKey(fileInfo.FullName) + optionsStr + ".html");
                }
            }
            catch (Exception ex)
            {
                IFWLoggerHelper.WriteWarningEntry(null, "Unable to write temp HTML file " + ex.Message);
            }

            if (!string.IsNullOrWhiteSpace(temphtml))
            {
                try
                {
                    // Ensure only one Widget can write at once in the file.
                    lock (HTMLWriterLock)
                    {
                        // An existing page is reused unchanged. Its name already fixes the source
                        // path and both options, and the HTML depends only on these.
                        if (!File.Exists(temphtml))
                        {
                            using (var tempFile = new FileStream(temphtml, FileMode.OpenOrCreate))
                            using (var sr = new StreamWriter(tempFile))
                            {
                                sr.WriteLine(flashHTML.ToString());
                            }
                        }
                    }

                    // Loading happens only if the write did not throw. On failure the error is
                    // logged and nothing new is loaded, with no fallback to inline HTML.
                    m_refIFWWebView.LoadUrl(new Uri(temphtml));
                }
                catch (Exception ex)
                {
                    IFWLoggerHelper.WriteErrorEntry(null, "Error while loading flash control for source '" + file + "'", ex);
                }
            }
            else
            {
                m_refIFWWebView.LoadHtml(flashHTML.ToString());
            }

            // When IsPlayAtLoad is false, State is left as it was before the load.
            if (IsPlayAtLoad)
                State = FlashPlayerState.Playing;
        } 

        public void PlayFlash()
        {
            InjectJavascript("document.getElementById(\"flashPlayer\").Play(); ");

            State = FlashPlayerState.Playing;
        }

        public void PauseFlash()
        {
            InjectJavascript("document.getElementById(\"flashPlayer\").StopPlay(); ");

            State = FlashPlayerState.Paused;
        }

        public void StopFlash()
        {
            // A stop is done as a rewind to frame 0 followed by a separate StopPlay call.
            InjectJavascript("var flashObj = document.getElementById(\"flashPlayer\");flashObj.Rewind(0);");
            InjectJavascript("var flashObj = document.getElementById(\"flashPlayer\");flashObj.StopPlay(); ");

            State = FlashPlayerState.Stopped;
        }

        /// <summary>
        /// Rebuilds from CurrentUrl through Navigate, so a null CurrentUrl shows a blank page.
        /// State is then reset as if the content had just loaded.
        /// </summary>
        public void ReloadFlash()
        {
            Navigate(CurrentUrl);

            if (IsPlayAtLoad)
                State = FlashPlayerState.Playing;
            else
                State = FlashPlayerState.Stopped;
        }


        public override void Navigate(Uri url)
        {
            if (url != null)
            {
                // The path is unescaped so that "%20" becomes a space before it is used as a file
                // path. The ".swf" test is case-sensitive, so "movie.SWF" goes to the base
                // browser.
                string unescapedURL = Uri.UnescapeDataString(url.AbsolutePath);
                if (unescapedURL.EndsWith(".swf"))
                {
                    LoadFlash(unescapedURL);
                    // Assigned after LoadFlash so that CurrentUrl holds the requested .swf address
                    // and ReloadFlash can rebuild from the source file.
                    CurrentUrl = url;
                }
                else
                {
                    IsInFlashMode = false;
                    base.Navigate(url);
                }
            }
            else
            {
                // Reset the webview by loading an empty page instead.
                base.Navigate(new Uri("about:blank"));
            }
        }

        /// <summary>
        /// Interaction is turned off while the on-screen keyboard is open and back on when it
        /// closes.
        /// </summary>
        protected override void OnIsKeyboardOpenChanged(bool newValue)
        {
            InteractWithContent = !newValue;
            base.OnIsKeyboardOpenChanged(newValue);
        }

        /// <summary>
        /// Defaults: State is Stopped, IsInFlashMode and IsLoop are false, and IsPlayAtLoad is
        /// true.
        /// </summary>
        public static readonly DependencyProperty StateProperty = DependencyProperty.Register("State", typeof(FlashPlayerState), typeof(IFWFlashControl), new UIPropertyMetadata(FlashPlayerState.Stopped));
        public static readonly DependencyProperty IsInFlashModeProperty = DependencyProperty.Register("IsInFlashMode", typeof(bool), typeof(IFWFlashControl), new UIPropertyMetadata(false));
        public static readonly DependencyProperty IsLoopProperty = DependencyProperty.Register("IsLoop", typeof(bool), typeof(IFWFlashControl), new UIPropertyMetadata(false));
        public static readonly DependencyProperty IsPlayAtLoadProperty = DependencyProperty.Register("IsPlayAtLoad", typeof(bool), typeof(IFWFlashControl), new UIPropertyMetadata(true));
    }
}
