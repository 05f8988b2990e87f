/*
 * Holds one style category's name and its editors, grouped by sub-category key into lists of
 * NamedValueViewForEditionVM items.
 */
using System;
using System.Collections.Generic;
using SellaNex.Composer.Controls;
using SellaNex.Composer.Common;
using System.Windows;
using SellaNex.Composer.ViewModel;

namespace SellaNex.Composer.ViewModel
{
    public class StyleCategoryVM
    {
        public String Name { get; set; }
        public Dictionary<string, List<NamedValueViewForEditionVM>> EditorsToSubCategoryMap { get; set; }
    }
}
