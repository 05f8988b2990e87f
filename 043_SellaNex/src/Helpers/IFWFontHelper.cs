/*
 * Keeps a static, lazily built catalog of font families that merges embedded fonts, extracted into
 * a per-session temporary folder, with the fonts installed on the system. A session runs in order:
 * InitializeNewFontSession creates the folder and resets the embedded collection and cached
 * catalog, ExtractEmbeddedFont copies each embedded file into the folder with a standard font
 * extension, and FinalizeFontsExtraction loads the families found there. AvailableFonts then
 * builds the merged list on first access, and GetFontInfo, GetEmbedOrDefaultFontFamily and
 * GetFontFamily resolve names against it or against the session folder. EmbedFont goes the other
 * way, copying a font's files out under renamed extensions. All state is static and read or
 * written without locking.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using SellaNex.Common;
using SellaNex.IO;
using SellaNex.Maths;
using SellaNex.ServicesLocator.Interfaces.Logger;

namespace SellaNex.Helpers
{
    /// <summary>
    /// Helper to manage IFFont
    /// </summary>
    public static class IFWFontHelper
    {
        /// <summary>
        /// Default Font
        /// </summary>
        private static IFWFontInfo _defaultFont;
        /// <summary>
        /// Created on first access and kept for the process; the check-then-assign is not
        /// synchronized, so concurrent first calls may each build an instance.
        /// </summary>
        public static IFWFontInfo DefaultFont
        {
            get
            {
                if (_defaultFont == null)
                {
                    _defaultFont = new IFWFontInfo("Segoe UI", false);
                }
                return _defaultFont;
            }
        }

        /// <summary>
        /// Default Typeface
        /// </summary>
        public static IFWTypeface DefaultTypeface
        {
            get
            {
                // Always derived from DefaultFont, so it follows whatever that lazy instance
                // reports.
                return DefaultFont.GetDefaultTypeface();
            }
        }

        /// <summary>
        /// Font collection private
        /// </summary>
        private static List<FontFamily> _privateFontCollection = null;

        /// <summary>
        /// Fot extraction, path of folder on disk
        /// </summary>
        private static string _currentFontSessionFolder = null;

        /// <summary>
        /// Installed fonts
        /// </summary>
        private static List<IFWFontInfo> _installedFonts;

        /// <summary>
        /// Get current list of all fonts (installed fonts and embeded fonts)
        /// </summary>
        private static List<IFWFontInfo> _availableFonts;
        /// <summary>
        /// Built once and cached until InitializeNewFontSession clears it. Callers get the shared
        /// list itself, so adding to or removing from it changes the catalog for everyone.
        /// </summary>
        public static List<IFWFontInfo> AvailableFonts
        {
            get
            {
                if (_availableFonts == null)
                {
                    _availableFonts = new List<IFWFontInfo>();

                    //Embedded Font First
                    if (_privateFontCollection != null)
                    {
                        // Sorted by the name without its "./#" prefix, so embedded fonts appear
                        // alphabetically by their visible family name.
                        foreach (FontFamily ftFamily in _privateFontCollection.OrderBy((fontFamily) => { return GetRealFamilyName(fontFamily); }))
                        {
                            try
                            {
                                // A family that fails to load is logged and skipped, so one bad
                                // embedded font does not stop the rest of the catalog from being
                                // built.
                                IFWFontInfo currentFont = new IFWFontInfo(GetRealFamilyName(ftFamily), false);
                                _availableFonts.Add(currentFont); 
                            }
                            catch (Exception ex)
                            {
                                IFWLoggerHelper.WriteErrorEntry(null, "Unable to load font family '" + ftFamily + "'.", ex, IFWLogPriority.High);
                            }
                        }
                    }

                    //Add Installed Font Date
                    if (_installedFonts == null)
                    {
                        // The installed-font list is built once per process and is not reset by a
                        // new session, so fonts installed later are not picked up.
                        _installedFonts = new List<IFWFontInfo>();

                        foreach (FontFamily ftFamily in Fonts.SystemFontFamilies.OrderBy((ftFamily) => { return ftFamily.Source; }))
                        {
                            try
                            {
                                IFWFontInfo currentFont = new IFWFontInfo(ftFamily.Source, true);
                                _installedFonts.Add(currentFont);
                            }
                            catch (Exception ex)
                            {
                                IFWLoggerHelper.WriteErrorEntry(null, "Unable to load font family '" + ftFamily.Source + "'.", ex, IFWLogPriority.High);
                            }
                        }
                    }

                    //Merge font infos for combining available and installed fonts
                    if (_installedFonts != null)
                    {
                        // Embedded entries come first; an installed font whose Name matches one
                        // exactly, with case counting, is folded into that entry, otherwise it is
                        // appended. The installed objects are added by reference, so the same
                        // instances appear again in every rebuilt catalog.
                        foreach (IFWFontInfo font in _installedFonts)
                        {
                            IFWFontInfo currentFont = _availableFonts.FirstOrDefault(info => info.Name == font.Name);
                            if (currentFont != null)
                            {
                                currentFont.CombineFontInfo(font);
                            }
                            else
                            {
                                _availableFonts.Add(font);
                            }
                        }
                    }
                }

                return _availableFonts;
            }
        }

        /// <summary>
        /// Initialize session, a list of AvailableFonts returned by AvailableFonts property will be different in function of the session
        /// </summary>
        public static void InitializeNewFontSession()
        {
            // A GUID subfolder under the session temp directory keeps each session's extracted
            // files apart from those of earlier sessions.
            _currentFontSessionFolder = Path.Combine(IFWFileHelper.GetSessionTempDirectory("EmbeddedResources"), Guid.NewGuid().ToString());
            Directory.CreateDirectory(_currentFontSessionFolder);

            if (_privateFontCollection != null)
            {
                // Cleared before being dropped, so anyone still holding the old list sees it
                // empty.
                _privateFontCollection.Clear();
                _privateFontCollection = null;
            }
            // A fresh empty collection makes FinalizeFontsExtraction and GetFontFamily usable for
            // the new session.
            _privateFontCollection = new List<FontFamily>();

            if (_availableFonts != null)
            {
                // Clearing the shared instance empties lists already handed out by AvailableFonts;
                // setting null forces a rebuild on the next access.
                _availableFonts.Clear();
                _availableFonts = null;
            }
        }

        /// <summary>
        /// Return FontInfo with FontFamilyName
        /// </summary>
        /// <param name="familyName">Font family name</param>
        public static IFWFontInfo GetFontInfo(string familyName)
        {
            if (AvailableFonts != null)
            {
                // Matches case-insensitively, unlike the case-sensitive merge in AvailableFonts;
                // the first match wins, so an embedded entry is found before an installed one with
                // the same name.
                IFWFontInfo fontInfo = AvailableFonts.FirstOrDefault(info => info.Name.Equals(familyName, StringComparison.InvariantCultureIgnoreCase));
                if (fontInfo != null)
                {
                    return fontInfo;
                }
            }

            // Null means no catalog entry has that name; callers such as
            // GetEmbedOrDefaultFontFamily then fall back on their own.
            return null;
        }

        /// <summary>
        /// Return FontFamily with family name
        /// </summary>
        /// <param name="familyName">Font family name</param>
        public static FontFamily GetEmbedOrDefaultFontFamily(string familyName)
        {
            IFWFontInfo font = GetFontInfo(familyName);
            if (font != null)
            {
                return font.FontFamily;
            }

            // Without a catalog entry, the family is built straight from the given name.
            return new FontFamily(familyName);
        }

        /// <summary>
        /// Return list for embeding fonts in output dir
        /// </summary>
        public static List<IFWFontFileInfo> EmbedFont(IFWFontInfo font, string destinationFolder)
        {
            // Each invalid input returns null rather than an empty list, so callers must handle
            // both outcomes.
            if (font == null)
            {
                return null;
            }

            if (string.IsNullOrWhiteSpace(destinationFolder))
            {
                return null;
            }

            if (!font.IsEmbedable)
            {
                return null;
            }

            List<IFWFontFileInfo> fontFileInfos = new List<IFWFontFileInfo>();
            foreach (IFWFontFileInfo fontFile in font.FontFiles)
            {
                // Extensions are compared in lower case here, so "Arial.TTF" is embedded as
                // "Arial.iff" in the destination folder.
                string extension = Path.GetExtension(fontFile.Path);
                string embedExtension = null;
                switch (extension.ToLowerInvariant())
                {
                    case ".ttf":
                        embedExtension = ".iff";
                        break;
                    case ".ttc":
                        embedExtension = ".iffc";
                        break;
                    case ".otf":
                        embedExtension = ".iof";
                        break;
                }

                if (string.IsNullOrWhiteSpace(embedExtension))
                {
                    // One unsupported file aborts the whole font and returns null, even though
                    // earlier files of that font may already have been copied.
                    IFWLoggerHelper.WriteErrorEntry(null, "Unsupported font file extenstion '" + fontFile + "'", IFWLogPriority.High);
                    return null;
                }

                var filename = Path.GetFileNameWithoutExtension(fontFile.Path);
                // The copy carries the same style, weight and stretch lists as the source file,
                // but points at the renamed file in the destination.
                IFWFontFileInfo fontFileInfo = new IFWFontFileInfo();
                foreach (string style in fontFile.FontStyles)
                {
                    fontFileInfo.AddFontStyle(style);
                }
                foreach (string weight in fontFile.FontWeights)
                {
                    fontFileInfo.AddFontWeight(weight);
                }
                foreach (string stretch in fontFile.FontStretchs)
                {
                    fontFileInfo.AddFontStretch(stretch);
                }
                fontFileInfo.Path = Path.Combine(destinationFolder, filename + embedExtension);

                try
                {
                    if (File.Exists(fontFileInfo.Path))
                    {
                        // The target's attributes are reset before the copy so that an existing
                        // read-only file does not block the overwrite.
                        File.SetAttributes(fontFileInfo.Path, FileAttributes.Normal);
                    }

                    File.Copy(fontFile.Path, fontFileInfo.Path, true);
                    // Sets the new file's attributes to Normal whatever the copy gave it.
                    File.SetAttributes(fontFileInfo.Path, FileAttributes.Normal);

                    fontFileInfos.Add(fontFileInfo);
                }
                catch (Exception ex)
                {
                    IFWLoggerHelper.WriteErrorEntry(null, "Can't embedded font '" + fontFile + "'", ex, IFWLogPriority.High);
                    // Any copy failure logs and returns null for the whole font, not just for the
                    // failing file.
                    return null;
                }
            }

            return fontFileInfos;
        }

        /// <summary>
        /// Extract an embedded font
        /// </summary>
        public static void ExtractEmbeddedFont(string embeddedFontFile)
        {
            // Missing files and unknown extensions are ignored silently, without a log entry.
            if (!File.Exists(embeddedFontFile))
            {
                return;
            }

            string extension = Path.GetExtension(embeddedFontFile);
            string extractExtension = null;
            // This switch is case-sensitive, unlike the one in EmbedFont, so ".IFF" is not
            // extracted; ".ifc" is accepted alongside ".iffc".
            switch (extension)
            {
                case ".iff":
                    extractExtension = ".ttf";
                    break;
                case ".iffc":
                case ".ifc":
                    extractExtension = ".ttc";
                    break;
                case ".iof":
                    extractExtension = ".otf";
                    break;
            }

            if (string.IsNullOrWhiteSpace(extractExtension))
            {
                return;
            }


            // Extraction needs InitializeNewFontSession to have created the session folder first;
            // before that it does nothing.
            if (string.IsNullOrWhiteSpace(_currentFontSessionFolder))
            {
                return;
            }
            // For example "Fonts/Arial.iff" becomes "Arial.ttf" inside the session folder.
            string destinationFile = Path.Combine(_currentFontSessionFolder, Path.GetFileNameWithoutExtension(embeddedFontFile) + extractExtension);
            try
            {
                // An existing file is kept, so extracting two embedded files with the same base
                // name in one session keeps only the first.
                if (!File.Exists(destinationFile))
                {
                    File.Copy(embeddedFontFile, destinationFile);
                }
            }
            catch (Exception ex)
            {
                IFWLoggerHelper.WriteErrorEntry(null, "Can't extract embedded font '" + Path.GetFileNameWithoutExtension(embeddedFontFile) + "'", ex, IFWLogPriority.High);
            }
        }

        /// <summary>
        /// Finalize extraction of embed fonts
        /// </summary>
        public static void FinalizeFontsExtraction()
        {
            // The trailing slash makes the URI name the folder, so every font file in the session
            // folder is enumerated. This needs InitializeNewFontSession to have run, since it uses
            // both the folder and the collection.
            var fonts = Fonts.GetFontFamilies(new Uri(_currentFontSessionFolder + "/"));
            foreach (var font in fonts)
            {
                string fontName = GetRealFamilyName(font);
                // Families are kept unique by their name without the prefix. The cached catalog is
                // not reset here, so if AvailableFonts was read earlier in the session it will not
                // list these fonts.
                if (_privateFontCollection.All(family => GetRealFamilyName(family) != fontName))
                {
                    _privateFontCollection.Add(font);
                }
            }
        }

        /// <summary>
        /// Compute font weigth
        /// </summary>
        /// <param name="weight">Weight</param>
        /// <param name="isBold">Is bold ?</param>
        public static FontWeight ComputeFontWeight(FontWeight weight, bool isBold)
        {
            // The given weight is kept when it is already Bold (OpenType 700) or heavier, or when
            // bold is not requested: SemiBold (600) with isBold becomes Bold, and Black (900)
            // stays Black.
            if (weight.ToOpenTypeWeight() >= FontWeights.Bold.ToOpenTypeWeight() || !isBold)
            {
                return weight;
            }

            if (isBold)
            {
                return FontWeights.Bold;
            }

            return FontWeights.Normal;
        }

        /// <summary>
        /// Compute font style
        /// </summary>
        /// <param name="style">Style</param>
        /// <param name="isItalic">Is italic ?</param>
        public static FontStyle ComputeFontStyle(FontStyle style, bool isItalic)
        {
            // Italic overrides any given style; without it the given style, oblique included, is
            // kept.
            return isItalic ? FontStyles.Italic : style;
        }

        /// <summary>
        /// Get real family name
        /// Family name coming from embedded font starts with './#'
        /// </summary>
        private static string GetRealFamilyName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return name;
            }

            // Families loaded from a folder report a Source such as "./#Lato", which becomes
            // "Lato".
            if (name.StartsWith("./#"))
            {
                return name.Substring(3);
            }

            return name;
        }

        /// <summary>
        /// Get real family name
        /// Family name coming from embedded font starts with './#'
        /// </summary>
        private static string GetRealFamilyName(FontFamily family)
        {
            return GetRealFamilyName(family.Source);
        }

        /// <summary>
        /// Return the font familly with family name
        /// </summary>
        /// <param name="familyName">Familly name asked</param>
        internal static FontFamily GetFontFamily(string familyName)
        {
            // Embedded families are only resolvable inside an initialized session; otherwise
            // lookup falls through to installed fonts.
            if (_privateFontCollection != null && !string.IsNullOrWhiteSpace(_currentFontSessionFolder))
            {
                if (_privateFontCollection.Any(family => GetRealFamilyName(family) == familyName))
                {
                    // Rebuilds the family from the session folder as base URI plus the "./#"
                    // family reference, the same form its Source had when loaded.
                    return new FontFamily(new Uri(_currentFontSessionFolder + "/"), "./#" + familyName);
                }
            }

            // Exact, case-sensitive match on the installed family's Source.
            if (Fonts.SystemFontFamilies.Any(family => family.Source == familyName))
            {
                return new FontFamily(familyName);
            }

            // Unknown names fall back to Segoe UI, the same face as DefaultFont, rather than
            // returning null.
            return new FontFamily("Segoe UI");
        }
        
        /// <summary>
        /// Check if font is installed
        /// </summary>
        /// <param name="name">Name of font family</param>
        /// <param name="filesCount">Count of file on disk</param>
        internal static bool IsInstalled(string name, double fontVersion, int filesCount)
        {
            //if font family doesn't exist, it's not installed
            if (!Fonts.SystemFontFamilies.Any(family => family.Source == name))
            {
                return false;
            }

            FontFamily ftFamily = new FontFamily(name);

            //Compute files of current font family
            double ftVersion = Double.NaN;
            List<string> files = new List<string>();
            // Each distinct local file behind the family's typefaces is counted once, however many
            // typefaces share it.
            foreach (Typeface typeface in ftFamily.GetTypefaces())
            {
                GlyphTypeface glyphTypeface;
                if (typeface.TryGetGlyphTypeface(out glyphTypeface))
                {
                    if (!files.Contains(glyphTypeface.FontUri.LocalPath))
                    {
                        files.Add(glyphTypeface.FontUri.LocalPath);
                    }

                    // Overwritten on each pass, so the version compared is that of the last
                    // typeface that yielded a glyph typeface.
                    ftVersion = glyphTypeface.Version;
                }
            }

            // The versions are compared with a 0.001 tolerance through IFWMathHelper.Equal, and
            // the file count must match exactly.
            return IFWMathHelper.Equal(ftVersion, fontVersion, 0.001) && filesCount == files.Count;
        }
    }
}
