/*
 * Supplies WPF multi-value converters for XAML bindings. BindingResourceConverter turns an element
 * and a key into a resource, or into a frozen BitmapImage loaded from a file path or URI when no
 * resource matches. RgbToColorMultiConverter builds a Color from a space-separated parameter
 * pattern, mixing fixed byte values with bound channel values. VisibilitiesToVisibilityConverter
 * folds several Visibility values into one, using either "any visible" or "all visible" logic.
 * None of the converters supports converting back: ConvertBack either returns null or throws.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SellaNex.Composer.Utilities
{
    /// <summary>
    /// Expects values[0] to be the element whose resource lookup is searched and values[1] to be
    /// the key; the three properties below adjust that key and supply a fallback result.
    /// </summary>
    public class BindingResourceConverter : IMultiValueConverter
    {
        /// <summary>
        /// Returns the found resource as is, or a BitmapImage built from the key text, or
        /// ConverterParameter, or null, checked in that order after the early exits below.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length < 2)
                return null;

            // A BitmapImage in ConverterParameter short-circuits everything: the bound values are
            // ignored and that same image is returned frozen on every call.
            if (ConverterParameter is BitmapImage)
            {
                var refBitmapImage = ConverterParameter as BitmapImage;
                if (refBitmapImage.CanFreeze)
                    refBitmapImage.Freeze();
                return refBitmapImage;
            }

            FrameworkElement fe = values[0] as FrameworkElement;
            object resourceKey = values[1];

            // ResourceKeyConverter takes precedence, and StringFormat applies only to string keys;
            // with StringFormat "Icon_{0}" and key "Save" the lookup key becomes "Icon_Save".
            if (ResourceKeyConverter != null)
                resourceKey = ResourceKeyConverter.Convert(resourceKey, targetType, ConverterParameter, culture);
            else if (StringFormat != null && resourceKey is string)
                resourceKey = String.Format(StringFormat, resourceKey);

            if (fe != null && resourceKey != null && resourceKey != DependencyProperty.UnsetValue)
            {
                // TryFindResource returns null instead of throwing when no resource matches, which
                // is what routes a miss into the URI path below.
                var theResource = fe.TryFindResource(resourceKey);

                BitmapImage source = theResource as BitmapImage;
                Uri sourceUri = null;

                if (theResource == null)
                {
                    // An empty key text skips the URI attempt and falls through to the
                    // ConverterParameter fallback at the end.
                    if (resourceKey.ToString() != String.Empty)
                    {
                        try
                        {
                            // A relative path throws and is swallowed, leaving sourceUri null; a
                            // non-string key gives a null argument here, which also throws, so
                            // both cases end by returning null.
                            sourceUri = new Uri(resourceKey as string);
                        }
                        catch { }

                        if (sourceUri != null)
                        {
                            //tries to use an uri
                            try
                            {
                                source = new BitmapImage();
                                source.BeginInit();
                                // An existing local file is read fully into memory, so the image
                                // does not depend on the file after loading; otherwise the URI is
                                // handed to the decoder.
                                if (File.Exists(sourceUri.LocalPath))
                                {
                                    // Utiliser le stream si le fichier existe ==> plus rapide et fiable
                                    source.StreamSource = new MemoryStream(File.ReadAllBytes(sourceUri.LocalPath));
                                }
                                else
                                {
                                    source.UriSource = new Uri(sourceUri.AbsoluteUri);
                                }
                                // OnLoad makes decoding happen during EndInit, so load errors
                                // surface inside this try block and not later when the image is
                                // rendered.
                                source.CacheOption = BitmapCacheOption.OnLoad;
                                source.EndInit();
                            }
                            catch
                            {
                                //tries to use an uri and recreate the bitmapsource
                                try
                                {
                                    // Second attempt repeats the same load but adds
                                    // IgnoreColorProfile, for images whose first decode threw.
                                    source = new BitmapImage();
                                    source.BeginInit();
                                    if (File.Exists(sourceUri.LocalPath))
                                    {
                                        // Utiliser le stream si le fichier existe ==> plus rapide et fiable
                                        source.StreamSource = new MemoryStream(File.ReadAllBytes(sourceUri.LocalPath));
                                    }
                                    else
                                    {
                                        source.UriSource = new Uri(sourceUri.AbsoluteUri);
                                    }

                                    source.CacheOption = BitmapCacheOption.OnLoad;
                                    source.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                                    source.EndInit();

                                }
                                catch (Exception ex)
                                {
                                    // Null here makes the method return null for this key, not
                                    // ConverterParameter.
                                    source = null;
                                    Logger.Error("BindingResourceConverter : unable to create BitmapImage for " + sourceUri.LocalPath + " Error=" + ex.StackTrace);
                                }
                            }
                        }
                        
                        // Freezing makes the bitmap immutable and usable from threads other than
                        // the one that created it.
                        if (source != null && source.CanFreeze)
                            source.Freeze();

                        return source;
                    }

                }
                else
                {
                    // source is non-null only when the found resource is a BitmapImage; a resource
                    // of any other type is returned unfrozen.
                    if (source != null && source.CanFreeze)
                        source.Freeze();

                    return theResource;
                }
            }

            // Reached when the element is missing, the key is null or unset, or the key text is
            // empty.
            if (ConverterParameter != null)
                return ConverterParameter;

            return null;
        }

        /// <summary>
        /// Returns null because the converter only works one way.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }


        /// <summary>
        /// When set, this replaces the StringFormat step; it receives ConverterParameter as its own
        /// parameter.
        /// </summary>
        public IValueConverter ResourceKeyConverter { get; set; }
        public object ConverterParameter { get; set; }
        public string StringFormat { get; set; }
    }
}

namespace SellaNex.Composer.Utilities.Converters
{
    /// <summary>
    /// The parameter is a list of tokens separated by spaces, e.g. "255 R G B": numeric tokens are
    /// fixed bytes, and the letters A, R, G, B each consume the next bound value.
    /// </summary>
    public class RgbToColorMultiConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Slots are ordered alpha, red, green, blue, matching the Color.FromArgb call at the
            // end.
            Byte[] res = new Byte[4];
            String strRes = (String)parameter;
            String[] arrayRes = strRes.Split(' ');
            int valuesIndex = 0;
            int resultIndex = 0;
            foreach (String s in arrayRes)
            {
                // A numeric token is written into the slot at its position; a failed parse writes
                // 0 there first. With "255 R G B" and values 10, 20, 30 the result is ARGB 255,
                // 10, 20, 30.
                if (Byte.TryParse(s, out res[resultIndex]) == false && values[valuesIndex] != DependencyProperty.UnsetValue)
                {
                    // A letter token writes the next bound value into the slot named by the
                    // letter, not by its position. The value must be a boxed byte for the cast to
                    // succeed. An unset value leaves the slot at 0 without advancing valuesIndex.
                    if (s == "A")
                    {
                        res[0] = (Byte)values[valuesIndex];
                        valuesIndex++;
                    }
                    else if (s == "R")
                    {
                        res[1] = (Byte)values[valuesIndex];
                        valuesIndex++;
                    }
                    else if (s == "G")
                    {
                        res[2] = (Byte)values[valuesIndex];
                        valuesIndex++;
                    }
                    else if (s == "B")
                    {
                        res[3] = (Byte)values[valuesIndex];
                        valuesIndex++;
                    }
                }
                resultIndex++;
            }

            return Color.FromArgb(res[0], res[1], res[2], res[3]);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }

    /// <summary>
    /// With the parameter "All", returns Visible only if every Visibility value is Visible.
    /// Otherwise it returns Visible if any value is Visible. Values that are not Visibility are
    /// ignored in both modes.
    /// </summary>
    public class VisibilitiesToVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool expectingAllTrue = false;
            if (parameter != null && parameter is string)
            {
                expectingAllTrue = parameter as string == "All";
            }

            // Returns at the first value that decides the result, so later values are never
            // inspected.
            foreach (var visibility in values)
            {
                if (expectingAllTrue)
                {
                    if (visibility is Visibility && (Visibility)visibility != Visibility.Visible)
                    {
                        return Visibility.Collapsed;
                    }
                }
                else
                {
                    if (visibility is Visibility && (Visibility)visibility == Visibility.Visible)
                    {
                        return Visibility.Visible;
                    }
                }
            }

            // No value decided the result, which includes an empty array: "All" then yields
            // Visible and the default mode yields Collapsed.
            if (expectingAllTrue)
            {
                return Visibility.Visible;
            }

            return Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
