/*
 * Stores the value through the base class, then, unless the owner model has a "HasBeenRenamed"
 * composer extension that parses as true, derives the owner's name from explicit text. The text
 * has tabs and line breaks turned into spaces, percent signs removed, ends trimmed, and is cut to
 * 20 characters. Null, empty or whitespace-only text restores the definition's default name, and
 * non-explicit values leave the name unchanged.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

using SellaNex.MVVM.ViewModel;

using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Common.Interfaces;
using SellaNex.Presentation.Model.Common;




namespace SellaNex.Composer.Common
{
    public class DesignNameFromTextPropertyVM : DesignModelPropertyVM
    {
        #region Methods

        public DesignNameFromTextPropertyVM(IIFWServicesLocator refServicesLocator, CompositeModel refOwnerModel, DesignNameFromTextPropertyDefinitionVM refDefinition)
            : base(refServicesLocator, refOwnerModel, refDefinition)
        {
        }


        /// <summary>
        /// The base SetValue runs before the name logic, so the property value is stored even when
        /// the name is left alone.
        /// </summary>
        public override void SetValue(DesignValueVM refPropertyValue)
        {
            if (CheckValueValid(refPropertyValue))
            {
                base.SetValue(refPropertyValue);

                // Check if the name is still the default one.
                // We have to do that to check if the name has already be changed or not, because if it has already be changed manually we can't apply the name from text property
                bool bHasBeenRenamed = false;
                if (OwnerModel != null)
                {
                    var refComposerExtensionModel = OwnerModel.ComposerExtensions.Where(item => item.Name == "HasBeenRenamed").FirstOrDefault();
                    if (refComposerExtensionModel != null &&
                        !String.IsNullOrEmpty(refComposerExtensionModel.Value))
                    {
                        // TryParse leaves bHasBeenRenamed false for text such as "yes", so only
                        // text that parses as true blocks renaming.
                        Boolean.TryParse(refComposerExtensionModel.Value, out bHasBeenRenamed);
                    }
                }

                if (!bHasBeenRenamed && OwnerModel != null)
                {
                    if (refPropertyValue is DesignExplicityValueVM)
                    {
                        // Check value is valid

                        if ((refPropertyValue as DesignExplicityValueVM).ExplicitValue != null &&
                               !String.IsNullOrEmpty((refPropertyValue as DesignExplicityValueVM).ExplicitValue.ToString()) &&
                               !String.IsNullOrEmpty((refPropertyValue as DesignExplicityValueVM).ExplicitValue.ToString().Trim())
                        )
                        {
                            string content = (refPropertyValue as DesignExplicityValueVM).ExplicitValue.ToString();
                            //remove tab and line break and / or format invalide symbol
                            content = Regex.Replace(content, @"\t|\n|\r", " ");

                            // Percent signs go after the tab and line-break replacement; for
                            // example "  50%\tOff\r\n" becomes "  50 Off  " and then "50 Off"
                            // after trimming.
                            content = content.Replace("%", "");
                            content = content.TrimStart().TrimEnd();
                            // Trimming happens before the cut, so a 25-character caption keeps its
                            // first 20 characters, which can end with an inner space.
                            if (content.Count() > 20)
                            {
                                OwnerModel.Name = content.Substring(0, 20);
                            }
                            else
                            {
                                OwnerModel.Name = content;
                            }
                        }
                        else
                        {
                            // Reached for null, empty or whitespace-only explicit text.
                            OwnerModel.Name = (Definition as DesignNameFromTextPropertyDefinitionVM).DefaultName;
                        }
                    }
                }
            }
        }

        #endregion
    }
}
