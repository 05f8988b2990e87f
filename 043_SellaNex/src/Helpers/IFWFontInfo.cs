/*
 * Builds a description of one font family from WPF's glyph typefaces. IFWFontInfo resolves the
 * family, walks each typeface it can open, groups the backing font files into IFWFontFileInfo
 * records, and collects sorted IFWTypeface entries plus face names for weights and stretches. All
 * of this happens once in the constructor through InitializeInfos, so FontFiles, Typefaces and the
 * flags are fixed after construction; only CombineFontInfo changes them later, by merging another
 * instance's files and installed flag. IFWTypeface builds its display name from the owning font's
 * name maps, orders itself for sorting, and round-trips through a small XML element.
 * IFWTypefaceTypeConverter exposes that XML, or a bare family name, as string conversion.
 */
using SellaNex.Common;
using SellaNex.SystemCore;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml.Linq;

namespace SellaNex.Helpers
{
  public class IFWFontInfo
  {
    /// <summary>
    /// Working lists filled by InitializeInfos; FontFiles is an array snapshot of _files and has to
    /// be rebuilt whenever _files changes, as CombineFontInfo does.
    /// </summary>
    private List<IFWFontFileInfo> _files;
    private List<IFWTypeface> _typefaces;
    private bool _isSystemFont;
    /// <summary>
    /// Face names keyed by weight, taken only from faces with normal stretch and style, and by
    /// stretch, taken only from faces with normal weight and style; read by GetFontWeightName and
    /// GetFontStretchName.
    /// </summary>
    private Dictionary<FontWeight, string> _weightNames;
    private Dictionary<FontStretch, string> _stretchNames;
    private FontFamily _fontFamily;

    public string Name { get; protected set; }
    public FontFamily FontFamily
    {
      // Resolved lazily and cached: system fonts are built straight from Name, while other fonts
      // come from IFWFontHelper. InitializeInfos reads this property, so in practice resolution
      // happens during construction.
      get
      {
        if (_fontFamily == null)
        {
          if (_isSystemFont)
          {
            _fontFamily = new FontFamily(Name);
          }
          else
          {
            _fontFamily = IFWFontHelper.GetFontFamily(Name);
          }
        }
        return _fontFamily;
      }
    }
    public IFWFontFileInfo[] FontFiles { get; protected set; }
    public List<IFWTypeface> Typefaces { get; protected set; }

    public bool IsEditable { get; protected set; }
    public bool IsInstalled { get; protected set; }
    public bool IsEmbedable { get; protected set; }

    internal IFWFontInfo(string fontName, bool isSystemFont = false)
    {
      _isSystemFont = isSystemFont;
      this.Name = fontName;
      // Must run after Name and _isSystemFont are set, because it reads FontFamily, which depends
      // on both.
      this.InitializeInfos();
    }

    /// <summary>
    /// Both flags start true, and only the embedding rights of a readable face can clear them; one
    /// restrictive face is enough to clear them for the whole family.
    /// </summary>
    protected void InitializeInfos()
    {
      _files = new List<IFWFontFileInfo>();
      _typefaces = new List<IFWTypeface>();
      _weightNames = new Dictionary<FontWeight, string>();
      _stretchNames = new Dictionary<FontStretch, string>();
      this.IsEditable = true;
      this.IsEmbedable = true;
      // Stays NaN when no glyph typeface is read; otherwise it holds the version of the last face
      // read, which is then passed to IFWFontHelper.IsInstalled.
      double fontVersion = double.NaN;

      if (this.FontFamily != null)
      {
        foreach (var typeface in this.FontFamily.GetTypefaces())
        {
          GlyphTypeface glyphTF;
          // Faces whose glyph typeface can't be opened are skipped entirely: they add no file,
          // name or typeface and get no embedding-right check.
          if (typeface.TryGetGlyphTypeface(out glyphTF))
          {
            // Several faces can come from one file, so files are keyed by local path and each file
            // collects the distinct styles, weights and stretches found in it.
            IFWFontFileInfo fileInfo = _files.FirstOrDefault(info => info.Path == glyphTF.FontUri.LocalPath);
            if (fileInfo == null)
            {
              fileInfo = new IFWFontFileInfo()
              {
                Path = glyphTF.FontUri.LocalPath
              };
              _files.Add(fileInfo);
            }

            fileInfo.AddFontStyle(glyphTF.Style.ToString());
            // Weights are stored as OpenType numbers in invariant culture; for example, Bold
            // becomes "700".
            fileInfo.AddFontWeight(glyphTF.Weight.ToOpenTypeWeight().ToString(CultureInfo.InvariantCulture));
            fileInfo.AddFontStretch(glyphTF.Stretch.ToString());

            string name;
            // tries to find name speaking English
            if (!typeface.FaceNames.TryGetValue(XmlLanguage.GetLanguage("en-us"), out name))
            {
              // name not found, gets the first one available
              name = typeface.FaceNames.Values.FirstOrDefault();
              if (string.IsNullOrWhiteSpace(name))
              {
                name = string.Empty;
              }
            }
            // Later faces overwrite earlier ones for the same key. For example, a Bold face with
            // normal stretch and style stores its English face name under FontWeights.Bold, so
            // GetFontWeightName(Bold) returns that name instead of weight.ToString().
            if (glyphTF.Stretch == FontStretches.Normal && glyphTF.Style == FontStyles.Normal)
            {
              // add weight name
              _weightNames[glyphTF.Weight] = name;
            }
            if (glyphTF.Weight == FontWeights.Normal && glyphTF.Style == FontStyles.Normal)
            {
              // add stretch name
              _stretchNames[glyphTF.Stretch] = name;
            }
            // add this typeface
            _typefaces.Add(new IFWTypeface(this, glyphTF.Stretch, glyphTF.Weight, glyphTF.Style));

            // check embedding rights
            switch (glyphTF.EmbeddingRights)
            {
              // Print-and-preview rights clear IsEditable only, RestrictedLicense also clears
              // IsEmbedable, and installable or editable rights leave both flags unchanged.
              case FontEmbeddingRight.PreviewAndPrint:
              case FontEmbeddingRight.PreviewAndPrintButNoSubsetting:
              case FontEmbeddingRight.PreviewAndPrintButWithBitmapsOnly:
              case FontEmbeddingRight.PreviewAndPrintButNoSubsettingAndWithBitmapsOnly:
                IsEditable = false;
                break;
              case FontEmbeddingRight.RestrictedLicense:
                IsEditable = false;
                IsEmbedable = false;
                break;
              case FontEmbeddingRight.Installable:
              case FontEmbeddingRight.InstallableButNoSubsetting:
              case FontEmbeddingRight.InstallableButWithBitmapsOnly:
              case FontEmbeddingRight.InstallableButNoSubsettingAndWithBitmapsOnly:
              case FontEmbeddingRight.Editable:
              case FontEmbeddingRight.EditableButNoSubsetting:
              case FontEmbeddingRight.EditableButWithBitmapsOnly:
              case FontEmbeddingRight.EditableButNoSubsettingAndWithBitmapsOnly:
              default:
                break;
            }
            fontVersion = glyphTF.Version;
          }
        }
      }
      this.FontFiles = _files.ToArray();
      // Sorted with IFWTypeface.CompareTo before any default is added, so the list starts with
      // normal-stretch faces in ascending weight.
      _typefaces.Sort();
      // Guarantees at least one typeface, so GetDefaultTypeface can call First().
      if (_typefaces.Count == 0)
      {
        // set a default typeface
        _typefaces.Add(new IFWTypeface(this, FontStretches.Normal, FontWeights.Normal, FontStyles.Normal));
      }
      this.Typefaces = _typefaces;
      this.IsInstalled = IFWFontHelper.IsInstalled(this.Name, fontVersion, _files.Count);
      // An installed font counts as editable even when a face's embedding rights cleared the flag
      // above.
      this.IsEditable = this.IsEditable || this.IsInstalled;
    }

    internal void CombineFontInfo(IFWFontInfo font)
    {
      // Only the installed flag and the file list are merged; typefaces, names and the embedding
      // flags stay those of this instance.
      this.IsInstalled = this.IsInstalled || font.IsInstalled;

      foreach (var file in font.FontFiles)
      {
        string fileName = System.IO.Path.GetFileName(file.Path);
        // Files are matched by file name alone, so a file with the same name in another folder is
        // not added.
        if (!_files.Any(f => System.IO.Path.GetFileName(f.Path) == fileName))
        {
          _files.Add(file);
        }
      }
      this.FontFiles = _files.ToArray();
    }

    public IFWTypeface GetDefaultTypeface()
    {
      // Looks for the face that is normal in style, stretch and weight; otherwise it takes the
      // first entry, which after sorting is the lowest-ordered face.
      IFWTypeface defaultFace = this.Typefaces.FirstOrDefault(face => face.Style == FontStyles.Normal &&
                                                                      face.Stretch == FontStretches.Normal &&
                                                                      face.Weight == FontWeights.Normal);
      if (defaultFace == null)
      {
        defaultFace = this.Typefaces.First();
      }
      return defaultFace;
    }

    public string GetFontWeightName(FontWeight weight)
    {
      string name;
      // Falls back to the WPF name of the weight when no face name was recorded for it.
      if (!_weightNames.TryGetValue(weight, out name))
      {
        name = weight.ToString();
      }
      return name;
    }

    public string GetFontStretchName(FontStretch stretch)
    {
      string name;
      if (!_stretchNames.TryGetValue(stretch, out name))
      {
        name = stretch.ToString();
      }
      return name;
    }
  }

  /// <summary>
  /// Per-file summary of the style, weight and stretch values found in one font file; each Add
  /// method keeps its list free of duplicates by exact string match.
  /// </summary>
  public class IFWFontFileInfo
  {
    public string Path { get; set; }

    public List<string> FontStyles { get; private set; }
    public List<string> FontWeights { get; private set; }
    public List<string> FontStretchs { get; private set; }

    internal IFWFontFileInfo()
    {
      FontStyles = new List<string>();
      FontWeights = new List<string>();
      FontStretchs = new List<string>();
    }

    internal void AddFontStyle(string style)
    {
      if (!this.FontStyles.Contains(style))
      {
        this.FontStyles.Add(style);
      }
    }

    internal void AddFontWeight(string weight)
    {
      if (!this.FontWeights.Contains(weight))
      {
        this.FontWeights.Add(weight);
      }
    }

    internal void AddFontStretch(string stretch)
    {
      if (!this.FontStretchs.Contains(stretch))
      {
        this.FontStretchs.Add(stretch);
      }
    }

    public string GetFontStyles()
    {
      string result = "";
      if (FontStyles.Count > 0)
      {
        // The flag records that an item was already written, so the separator goes before every
        // item except the first. For example, Normal and Italic give "normal, italic", and an
        // empty list gives an empty string.
        bool first = false;
        foreach (string style in FontStyles)
        {
          if (first) result += ", ";
          result += style.ToLowerInvariant();
          first = true;
        }
      }
      return result;
    }

    public string GetFontWeights()
    {
      string result = "";
      if (FontWeights.Count > 0)
      {
        // Joined the same way as GetFontStyles; the entries are OpenType numbers, so this gives
        // text such as "400, 700".
        bool first = false;
        foreach (string weight in FontWeights)
        {
          if (first) result += ", ";
          result += weight.ToLowerInvariant();
          first = true;
        }
      }
      return result;
    }

    public string GetFontStretchs()
    {
      string result = "";
      if (FontStretchs.Count > 0)
      {
        bool first = false;
        foreach (string stretch in FontStretchs)
        {
          if (first) result += ", ";
          result += stretch.ToLowerInvariant();
          first = true;
        }
      }
      return result;
    }
  }

  /// <summary>
  /// Identity for Equals and GetHashCode is FullName only, so two instances with the same family
  /// name and face name are equal even when they belong to different IFWFontInfo objects.
  /// </summary>
  [TypeConverter(typeof(IFWTypefaceTypeConverter))]
  public class IFWTypeface : IComparable<IFWTypeface>, IIFWXmlSerializable
  {
    public string FullName { get; private set; }
    public string Name { get; private set; }

    public IFWFontInfo Font { get; private set; }
    public FontStyle Style { get; private set; }
    public FontWeight Weight { get; private set; }
    public FontStretch Stretch { get; private set; }

    /// <summary>
    /// Parameterless form used by the type converter before Deserialize fills in the stored values.
    /// </summary>
    public IFWTypeface()
      : this(IFWFontHelper.DefaultFont, FontStretches.Normal, FontWeights.Normal, FontStyles.Normal)
    {

    }

    public IFWTypeface(IFWFontInfo font, FontStretch stretch, FontWeight weight, FontStyle style)
    {
      this.Font = font;
      this.Stretch = stretch;
      this.Weight = weight;
      this.Style = style;
      this.UpdateName();
    }

    public int CompareTo(IFWTypeface other)
    {
      // Typefaces of different font objects are ordered by font name alone, ignoring case; if two
      // distinct font objects share a name, this returns 0 without comparing the faces.
      if (other.Font != this.Font)
      {
        return string.Compare(this.Font.Name, other.Font.Name, StringComparison.InvariantCultureIgnoreCase);
      }
      // Order within one font: normal stretch comes first, then the other stretches by OpenType
      // value, then weight by OpenType value, then style with normal first and italic next. Two
      // different styles that are neither normal nor italic compare as 0.
      if (this.Stretch != other.Stretch)
      {
        // normal stretch first
        if (this.Stretch == FontStretches.Normal)
        {
          return -1;
        }
        if (other.Stretch == FontStretches.Normal)
        {
          return 1;
        }
        return this.Stretch.ToOpenTypeStretch().CompareTo(other.Stretch.ToOpenTypeStretch());
      }
      if (this.Weight != other.Weight)
      {
        return this.Weight.ToOpenTypeWeight().CompareTo(other.Weight.ToOpenTypeWeight());
      }
      if (this.Style != other.Style)
      {
        // normal style first
        if (this.Style == FontStyles.Normal)
        {
          return -1;
        }
        if (other.Style == FontStyles.Normal)
        {
          return 1;
        }
        if (this.Style == FontStyles.Italic)
        {
          return -1;
        }
        if (other.Style == FontStyles.Italic)
        {
          return 1;
        }
      }
      return 0;
    }

    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      if (obj.GetType() != this.GetType()) return false;
      return Equals((IFWTypeface)obj);
    }

    protected bool Equals(IFWTypeface other)
    {
      return string.Equals(this.FullName, other.FullName);
    }

    public override int GetHashCode()
    {
      return (this.FullName != null ? this.FullName.GetHashCode() : 0);
    }

    #region IIFWXmlSerializable Interface

    /// <summary>
    /// Produces, for example,
    /// &lt;Typeface&gt;&lt;Family&gt;name&lt;/Family&gt;&lt;Stretch&gt;condensed&lt;/Stretch&gt;&lt;Weight&gt;700&lt;/Weight&gt;&lt;Style&gt;italic&lt;/Style&gt;&lt;/Typeface&gt;;
    /// Deserialize reads back the same element names.
    /// </summary>
    public XElement Serialize()
    {
      var typeFaceElement = new XElement("Typeface");
      typeFaceElement.Add(new XElement("Family", this.Font.Name));
      typeFaceElement.Add(new XElement("Stretch", this.Stretch.ToString().ToLowerInvariant()));
      typeFaceElement.Add(new XElement("Weight", this.Weight.ToOpenTypeWeight()));
      typeFaceElement.Add(new XElement("Style", this.Style.ToString().ToLowerInvariant()));
      return typeFaceElement;
    }

    public void Deserialize(XElement refElement)
    {
      try
      {
        // Any other element name is ignored, and the object keeps its current values.
        if (refElement.Name == "Typeface")
        {
          string family = refElement.Element("Family").Value;
          // An unknown family falls back to IFWFontHelper.DefaultFont instead of failing.
          this.Font = IFWFontHelper.GetFontInfo(family) ?? IFWFontHelper.DefaultFont;
          this.Stretch = (FontStretch)IFWReflection.ConvertToType(typeof(FontStretch), refElement.Element("Stretch").Value);
          // Weight is read as the OpenType number written by Serialize, so 700 maps back to Bold;
          // a missing element or a non-numeric value throws and lands in the catch.
          int weight = int.Parse(refElement.Element("Weight").Value);
          this.Weight = FontWeight.FromOpenTypeWeight(weight);
          this.Style = (FontStyle)IFWReflection.ConvertToType(typeof(FontStyle), refElement.Element("Style").Value);

          this.UpdateName();
        }
      }
      catch (Exception ex)
      {
        // Errors are logged, not rethrown; properties assigned before the failure keep their new
        // values, and UpdateName is not run.
        IFWLoggerHelper.WriteErrorEntry(null, "Error while deserializing Typeface '" + refElement + "'." + ex);
      }
    }

    #endregion IIFWXmlSerializable Interface

    /// <summary>
    /// Builds the face name from the non-normal parts in the order stretch, weight, style, using
    /// the font's recorded face names where they exist. For example, Condensed, Bold, Italic gives
    /// "Condensed Bold Italic", and all-normal gives "Regular". FullName prefixes the font name and
    /// is left unchanged when Font is null.
    /// </summary>
    private void UpdateName()
    {
      this.Name = "";
      if (this.Stretch != FontStretches.Normal)
      {
        this.Name += this.Font != null ? this.Font.GetFontStretchName(this.Stretch) : this.Stretch.ToString();
      }
      if (this.Weight != FontWeights.Normal)
      {
        if (!string.IsNullOrWhiteSpace(this.Name)) this.Name += " ";
        this.Name += this.Font != null ? this.Font.GetFontWeightName(this.Weight) : this.Weight.ToString();
      }
      if (this.Style != FontStyles.Normal)
      {
        if (!string.IsNullOrWhiteSpace(this.Name)) this.Name += " ";
        this.Name += this.Style;
      }
      if (string.IsNullOrWhiteSpace(this.Name))
      {
        this.Name = "Regular";
      }
      if (this.Font != null)
      {
        this.FullName = this.Font.Name + " " + this.Name;
      }
    }
  }

  public class IFWTypefaceTypeConverter : TypeConverter
  {
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
    {
      return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
    }

    public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
    {
      return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
    }

    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
      if (value == null || (value is string))
      {
        string s = value as string;

        // Only strings that begin exactly with <Typeface> are parsed as serialized XML. Anything
        // else is taken as a family name and mapped to that font's default typeface, or to null
        // when the font is unknown.
        if (s.StartsWith("<Typeface>"))
        {
          XElement node = XElement.Parse(s);
          var tf = new IFWTypeface();
          tf.Deserialize(node);
          return tf;
        }
        var fontInfo = IFWFontHelper.GetFontInfo(s);
        if (fontInfo != null)
        {
          return fontInfo.GetDefaultTypeface();
        }
        return null;
      }
      return base.ConvertFrom(context, culture, value);
    }

    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
    {
      if (destinationType == typeof(string))
      {
        // Writes the same XML that ConvertFrom accepts.
        return ((IFWTypeface)value).Serialize().ToString();
      }
      return base.ConvertTo(context, culture, value, destinationType);
    }
  }
}
