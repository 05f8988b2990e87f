/*
 * Holds an ordered, observable list of effect definitions and converts it to and from an XML
 * element. Serialize writes one child per effect, named Blur, Grayscale, Sepia, HueRotate or
 * Brightness, each carrying its single numeric value as an attribute. Deserialize reads those same
 * names back in document order into new effect instances. Effects of any other type are skipped
 * when writing, and unknown child names are skipped when reading. A round trip therefore keeps
 * only these five kinds of effect, in their original order.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Globalization;

using SellaNex.SystemCore;
using SellaNex.Common;

// Windows
using System.Windows;

namespace SellaNex.Effects
{
    /// <summary>
    /// Define a collection of IFWEffectDefinitionVM in order to describe the way to apply effects on a media
    /// </summary>
    public class IFWEffectsCollection : IFWObservableCollection<IFWAbstractEffectDefinitionVM>, IIFWXmlSerializable
    {
        #region methods
        /// <summary>
        /// Serializes the Element to a XAML or XML tag
        /// </summary>
        /// <returns>the XAML or XML tag</returns>
        public System.Xml.Linq.XElement Serialize()
        {
            // The root name must be exactly "EffectsCollection", because Deserialize ignores any
            // element with another name.
            XElement refGroup = new XElement("EffectsCollection");
            // Children are written in collection order, so Deserialize restores the same sequence
            // of effects.
            foreach (IFWAbstractEffectDefinitionVM refEffect in this)
            {
                // Each effect matches at most one branch of this chain; an effect of any other
                // type adds no child and is lost from the output.
                if (refEffect is IFWBlurEffectDefinitionVM)
                {
                    IFWBlurEffectDefinitionVM refEffectToSerialize = refEffect as IFWBlurEffectDefinitionVM;
                    XElement refBlurEffect = new XElement("Blur");
                    // The invariant culture always writes '.' as the decimal separator, e.g. 2.5
                    // becomes "2.5" rather than "2,5", which matches the invariant parse in
                    // Deserialize.
                    refBlurEffect.Add(new XAttribute("Radius", refEffectToSerialize.Radius.ToString(CultureInfo.InvariantCulture)));
                    refGroup.Add(refBlurEffect);
                }
                else if(refEffect is IFWGrayscaleEffectDefinitionVM)
                {
                    IFWGrayscaleEffectDefinitionVM refEffectToSerialize = refEffect as IFWGrayscaleEffectDefinitionVM;
                    XElement refBlurEffect = new XElement("Grayscale");
                    refBlurEffect.Add(new XAttribute("Factor", refEffectToSerialize.Factor.ToString(CultureInfo.InvariantCulture)));
                    refGroup.Add(refBlurEffect);
                }
                else if(refEffect is IFWSepiaEffectDefinitionVM)
                {
                    IFWSepiaEffectDefinitionVM refEffectToSerialize = refEffect as IFWSepiaEffectDefinitionVM;
                    XElement refBlurEffect = new XElement("Sepia");
                    refBlurEffect.Add(new XAttribute("Factor", refEffectToSerialize.Factor.ToString(CultureInfo.InvariantCulture)));
                    refGroup.Add(refBlurEffect);
                }
                else if(refEffect is IFWHueRotateEffectDefinitionVM)
                {
                    IFWHueRotateEffectDefinitionVM refEffectToSerialize = refEffect as IFWHueRotateEffectDefinitionVM;
                    XElement refBlurEffect = new XElement("HueRotate");
                    // Hue rotation is stored under an "Angle" attribute, while Grayscale, Sepia
                    // and Brightness use "Factor" and Blur uses "Radius".
                    refBlurEffect.Add(new XAttribute("Angle", refEffectToSerialize.Angle.ToString(CultureInfo.InvariantCulture)));
                    refGroup.Add(refBlurEffect);
                }
                else if(refEffect is IFWBrightnessEffectDefinitionVM)
                {
                    IFWBrightnessEffectDefinitionVM refEffectToSerialize = refEffect as IFWBrightnessEffectDefinitionVM;
                    XElement refBlurEffect = new XElement("Brightness");
                    refBlurEffect.Add(new XAttribute("Factor", refEffectToSerialize.Factor.ToString(CultureInfo.InvariantCulture)));
                    refGroup.Add(refBlurEffect);
                }
            }
            return refGroup;
        }

        /// <summary>
        /// Deserializes the Element from a XAML or XML tag
        /// </summary>
        /// <param name="refElement">the xml element of type XElement</param>
        public void Deserialize(XElement refElement)
        {
            // The name comparison is case-sensitive and namespace-free; a non-matching element
            // returns without touching the current contents.
            if (refElement.Name == "EffectsCollection")
            {
                // Clearing first makes deserialization replace the contents rather than append. If
                // a later parse throws, the collection keeps only the effects added before the
                // failing child.
                this.Clear();
                // Elements() yields direct children only, in document order, so nested elements
                // are not visited.
                foreach (System.Xml.Linq.XElement refChild in refElement.Elements())
                {
                    if (refChild.Name == "Blur")
                    {
                        IFWBlurEffectDefinitionVM refBlurEffect = new IFWBlurEffectDefinitionVM();
                        if (refChild.Attribute("Radius") != null)
                            refBlurEffect.Radius = Convert.ToDouble(refChild.Attribute("Radius").Value, CultureInfo.InvariantCulture);
                        this.Add(refBlurEffect);
                    }
                    else if (refChild.Name == "Grayscale")
                    {
                        IFWGrayscaleEffectDefinitionVM refGrayscaleEffect = new IFWGrayscaleEffectDefinitionVM();
                        if (refChild.Attribute("Factor") != null)
                            refGrayscaleEffect.Factor = Convert.ToDouble(refChild.Attribute("Factor").Value, CultureInfo.InvariantCulture);
                        this.Add(refGrayscaleEffect);
                    }
                    else if (refChild.Name == "Sepia")
                    {
                        IFWSepiaEffectDefinitionVM refSepiaEffect = new IFWSepiaEffectDefinitionVM();
                        if (refChild.Attribute("Factor") != null)
                            refSepiaEffect.Factor = Convert.ToDouble(refChild.Attribute("Factor").Value, CultureInfo.InvariantCulture);
                        this.Add(refSepiaEffect);
                    }
                    else if (refChild.Name == "HueRotate")
                    {
                        IFWHueRotateEffectDefinitionVM refHueRotateEffect = new IFWHueRotateEffectDefinitionVM();
                        // HueRotate reads "Angle", mirroring the attribute name Serialize writes.
                        if (refChild.Attribute("Angle") != null)
                            refHueRotateEffect.Angle = Convert.ToDouble(refChild.Attribute("Angle").Value, CultureInfo.InvariantCulture);
                        this.Add(refHueRotateEffect);
                    }
                    else if (refChild.Name == "Brightness")
                    {
                        // Brightness uses the same "Factor" attribute name as Grayscale and Sepia;
                        // only the element name tells them apart.
                        IFWBrightnessEffectDefinitionVM refBrightnessEffect = new IFWBrightnessEffectDefinitionVM();
                        if (refChild.Attribute("Factor") != null)
                            refBrightnessEffect.Factor = Convert.ToDouble(refChild.Attribute("Factor").Value, CultureInfo.InvariantCulture);
                        this.Add(refBrightnessEffect);
                    }
                }
            }     
        }
        #endregion methods
    }
}
