/*
 * Builds an ordered category, subcategory and property layout for a set of property definitions.
 * Several declarative PropertiesStructureDefinition trees are first merged by name into one tree.
 * That tree is then copied into CategoryStructure, SubCategoryStructure and PropertyStructure
 * objects, and any position left unset is filled from one running counter. Properties that no
 * definition mentions are then attached under their inline category and subcategory, which are
 * created when missing. The flat Properties dictionary, keyed by raw property name, is what
 * GetPropertyStructureForProperty looks up.
 */
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Composer.Services;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Common;
using SellaNex.Presentation.Model;
using SellaNex.ServicesLocator.Interfaces;
using System.Collections.Generic;

namespace SellaNex.Composer.PropertiesManagement
{
    /*** Implementation elements ***/
    public class CategoryStructure
    {
        /// <summary>
        /// Sort key of the category. It is zero unless set; PropertiesStructure sets it from the
        /// definition, from its running counter, or to 1000 for categories created only for
        /// undeclared properties.
        /// </summary>
        public int Position { get; set; }
        public string CategoryName { get; set; }
        public string CategoryIcon { get; set; }
        /// <summary>
        /// Subcategories keyed by SubCategoryName.
        /// </summary>
        public Dictionary<string, SubCategoryStructure> SubCategories { get; set; }

        //CONSTRUCTOR
        public CategoryStructure()
        {
            Position = 0;
            CategoryName = "";
            CategoryIcon = "";
            SubCategories = new Dictionary<string, SubCategoryStructure>();
        }
    }

    /// <summary>
    /// Both dictionaries reference the same PropertyStructure instances, so a property reached
    /// through Categories and one reached through Properties are the same object.
    /// </summary>
    public class PropertiesStructure
    {
        public Dictionary<string, CategoryStructure> Categories { get; set; }
        /// <summary>
        /// Flat index by raw property name across all categories. If two subcategories declare the
        /// same name, each keeps its own entry, but this index holds the one built last.
        /// </summary>
        public Dictionary<string, PropertyStructure> Properties { get; set; }

        //CONSTRUCTOR
        public PropertiesStructure(List<PropertiesStructureDefinition> lstPropertiesStructure, IEnumerable<DesignPropertyDefinitionVM> lstNamedValues)
        {
            // Construction runs in two passes, declared definitions first and then the named
            // values. A property named in any definition therefore keeps its declared placement,
            // and the second pass skips it.
            Categories = new Dictionary<string, CategoryStructure>();
            Properties = new Dictionary<string, PropertyStructure>();

            //Fusion des structures
            PropertiesStructureDefinition mergedDefinitions = MergeStructures(lstPropertiesStructure);

            //Construction de la structure selon les définition simplifiée
            int i = 0;

            // The counter i is shared by categories, subcategories and properties, so each unset
            // position takes the next counter value in visit order. For example, a category, its
            // subcategory and that subcategory's first property, all without positions, get 0, 1
            // and 2. Explicit positions do not advance i.
            foreach (CategoryStructureDefinition oCatDefinition in mergedDefinitions.Categories.Values)
            {
                CategoryStructure oCategory = new CategoryStructure
                {
                    Position = (oCatDefinition.Position == null) ? i++ : oCatDefinition.Position.Value,
                    CategoryName = oCatDefinition.CategoryName,
                    CategoryIcon = oCatDefinition.CategoryIcon
                };
                Categories[oCategory.CategoryName] = oCategory;

                foreach (SubCategoryStructureDefinition oSubCatDefinition in oCatDefinition.SubCategories.Values)
                {
                    SubCategoryStructure oSubCategory = new SubCategoryStructure
                    {
                        Position = (oSubCatDefinition.Position == null) ? i++ : oSubCatDefinition.Position.Value,
                        SubCategoryName = oSubCatDefinition.SubCategoryName
                    };
                    oCategory.SubCategories[oSubCategory.SubCategoryName] = oSubCategory;

                    foreach (PropertyStructureDefinition oPropDefinition in oSubCatDefinition.Properties.Values)
                    {
                        // Category and SubCategory link back to the owners, so code holding only
                        // the property can reach its group.
                        PropertyStructure oProp = new PropertyStructure
                        {
                            Position = (oPropDefinition.Position == null) ? i++ : oPropDefinition.Position.Value,
                            PropertyName = oPropDefinition.PropertyName,
                            Category = oCategory,
                            SubCategory = oSubCategory
                        };
                        oSubCategory.Properties[oProp.PropertyName] = oProp;
                        Properties[oProp.PropertyName] = oProp;
                    }
                }
            }

            //Création des structures pour les valeurs non indiquées
            foreach (DesignPropertyDefinitionVM oDefinition in lstNamedValues)
            {
                // Names default to empty. A definition that does not implement
                // IPropertyStructureInfos is therefore placed in the category and subcategory
                // keyed by the empty name.
                string strRawName, strCategory, strSubCategory;
                strRawName = strCategory = strSubCategory = "";

                // IPropertyStructureInfos supplies the raw name together with the inline category
                // and subcategory; any other definition contributes only its Name.
                if (oDefinition is IPropertyStructureInfos)
                {
                    (oDefinition as IPropertyStructureInfos).GetRawPropertyName(out strRawName);
                    (oDefinition as IPropertyStructureInfos).GetInlineCategory(out strCategory);
                    (oDefinition as IPropertyStructureInfos).GetInlineSubCategory(out strSubCategory);
                }
                else
                {
                    strRawName = oDefinition.Name;
                }

                // A name already placed, whether declared or seen earlier in lstNamedValues, is
                // skipped, so repeated names in lstNamedValues yield one entry.
                if (!this.Properties.ContainsKey(strRawName))
                {
                    // Gestion des catégories non définies
                    CategoryStructure oCategory = this.Categories.ContainsKey(strCategory) ? this.Categories[strCategory] : null;
                    if (oCategory == null)
                    {
                        // A category created here gets position 1000 and a null icon. A declared
                        // category with the same name, the empty name included, is reused instead.
                        oCategory = new CategoryStructure
                        {
                            Position = 1000,
                            CategoryName = strCategory,
                            CategoryIcon = null
                        };
                        this.Categories[oCategory.CategoryName] = oCategory;
                    }

                    // Gestion des sous catégories non définies
                    SubCategoryStructure oSubCategory = oCategory.SubCategories.ContainsKey(strSubCategory) ? oCategory.SubCategories[strSubCategory] : null;
                    if (oSubCategory == null)
                    {
                        // A new subcategory starts at position 0 rather than drawing from i.
                        oSubCategory = new SubCategoryStructure
                        {
                            Position = 0,
                            SubCategoryName = strSubCategory
                        };
                        oCategory.SubCategories[oSubCategory.SubCategoryName] = oSubCategory;
                    }

                    // Gestion des propriétés non définies
                    PropertyStructure oProp = new PropertyStructure
                    {
                        Position = i++,
                        PropertyName = strRawName,
                        Category = oCategory,
                        SubCategory = oSubCategory
                    };

                    //Ajouts des l'objet
                    oSubCategory.Properties[oProp.PropertyName] = oProp;
                    // The position given above continues the first pass's counter. If declared
                    // items took 0 to 4, the next two undeclared properties get 5 and 6.
                    this.Properties[oProp.PropertyName] = oProp;
                }
            }
        }

        //Fusionne les structures
        protected PropertiesStructureDefinition MergeStructures(List<PropertiesStructureDefinition> lstPropertiesStructure)
        {
            //Fusion de toutes les structures
            PropertiesStructureDefinition mergedDefinitions = new PropertiesStructureDefinition();

            // Walks the list in order and builds new definition objects, leaving the inputs
            // untouched. For each category, subcategory and property matched by name, the first
            // non-null position wins, and later definitions only fill a position that is still
            // null. A null list throws when enumerated.
            foreach (PropertiesStructureDefinition oPropertiesStructureDef in lstPropertiesStructure)
            {
                foreach (CategoryStructureDefinition oCatDefinition in oPropertiesStructureDef.Categories.Values)
                {
                    // Categories match on CategoryName alone; the first definition with that name
                    // seeds the merged copy's name and icon.
                    CategoryStructureDefinition oExistingCatDef = mergedDefinitions.Categories.ContainsKey(oCatDefinition.CategoryName) ? mergedDefinitions.Categories[oCatDefinition.CategoryName] : null;
                    if (oExistingCatDef == null)
                    {
                        //Ajout d'une nouvelle catégorie
                        oExistingCatDef = new CategoryStructureDefinition(oCatDefinition.Position, oCatDefinition.CategoryName, oCatDefinition.CategoryIcon);
                        mergedDefinitions.Categories[oExistingCatDef.CategoryName] = oExistingCatDef;
                    }
                    else
                    {
                        //MàJ de la position
                        if (oExistingCatDef.Position == null) oExistingCatDef.Position = oCatDefinition.Position;
                    }
                    // The icon follows the first-non-null rule too. Merging X without position or
                    // icon, then X with position 3 and icon a, yields X at 3 with icon a. An
                    // empty-string icon counts as set and blocks later icons.
                    if (oExistingCatDef.CategoryIcon == null) oExistingCatDef.CategoryIcon = oCatDefinition.CategoryIcon;

                    //Fusion des SubCategories
                    foreach (SubCategoryStructureDefinition oSubCatDefinition in oCatDefinition.SubCategories.Values)
                    {
                        // Subcategories match by name only inside the merged category, so
                        // same-named subcategories under different categories stay separate.
                        SubCategoryStructureDefinition oExistingSubCatDef = oExistingCatDef.SubCategories.ContainsKey(oSubCatDefinition.SubCategoryName) ? oExistingCatDef.SubCategories[oSubCatDefinition.SubCategoryName] : null;
                        if (oExistingSubCatDef == null)
                        {
                            //Ajout d'une nouvelle sous-catégorie
                            oExistingSubCatDef = new SubCategoryStructureDefinition(oSubCatDefinition.Position, oSubCatDefinition.SubCategoryName);
                            oExistingCatDef.SubCategories[oExistingSubCatDef.SubCategoryName] = oExistingSubCatDef;
                        }
                        else
                        {
                            //MàJ de la position
                            if (oExistingSubCatDef.Position == null) oExistingSubCatDef.Position = oSubCatDefinition.Position;
                        }

                        //Fusion des propriétés
                        foreach (PropertyStructureDefinition oPropDefinition in oSubCatDefinition.Properties.Values)
                        {
                            // Properties match by name inside the merged subcategory, and only
                            // their position is merged.
                            PropertyStructureDefinition oExistingPropDef = oExistingSubCatDef.Properties.ContainsKey(oPropDefinition.PropertyName) ? oExistingSubCatDef.Properties[oPropDefinition.PropertyName] : null;
                            if (oExistingPropDef == null)
                            {
                                //Ajout d'une nouvelle Propriété
                                oExistingPropDef = new PropertyStructureDefinition(oPropDefinition.Position, oPropDefinition.PropertyName);
                                //Position peut être null
                                oExistingSubCatDef.Properties[oExistingPropDef.PropertyName] = oExistingPropDef;
                            }
                            else
                            {
                                //MàJ de la position
                                if (oExistingPropDef.Position == null) oExistingPropDef.Position = oPropDefinition.Position;
                            }
                        }
                    }
                }
            }

            return mergedDefinitions;
        }

        /// <summary>
        /// Resolves the raw name the same way the constructor does. It returns the matching entry,
        /// or null when the property was neither declared nor present in the constructor's
        /// lstNamedValues.
        /// </summary>
        public PropertyStructure GetPropertyStructureForProperty(SellaNex.Composer.Common.DesignPropertyDefinitionVM refDefinition)
        {
            string strPropertyName = "";

            if (refDefinition is IPropertyStructureInfos)
                (refDefinition as IPropertyStructureInfos).GetRawPropertyName(out strPropertyName);
            else
                strPropertyName = refDefinition.Name;

            if (this.Properties.ContainsKey(strPropertyName))
                return this.Properties[strPropertyName];

            return null;
        }

    }

    /// <summary>
    /// A placed property with a resolved position; PropertiesStructure always fills every member.
    /// </summary>
    public class PropertyStructure
    {
        public int Position { get; set; }
        public string PropertyName { get; set; }
        public CategoryStructure Category { get; set; }
        public SubCategoryStructure SubCategory { get; set; }

        //CONSTRUCTOR
        public PropertyStructure()
        {
        }
    }

    /*** Definitions elements ***/
    public class PropertyStructureDefinition
    {
        /// <summary>
        /// Null means unplaced. MergeStructures may fill it from a later definition, and otherwise
        /// PropertiesStructure assigns the next counter value.
        /// </summary>
        public int? Position { get; set; }
        public string PropertyName { get; set; }

        //CONSTRUCTOR
        public PropertyStructureDefinition(int? nPosition, string strPropertyName)
        {
            this.Position = nPosition;
            this.PropertyName = strPropertyName;
        }
    }

    /// <summary>
    /// Root of a declarative layout. Categories are keyed by CategoryName, and several such roots
    /// are merged by PropertiesStructure.
    /// </summary>
    public class PropertiesStructureDefinition
    {
        public Dictionary<string, CategoryStructureDefinition> Categories { get; set; }

        //CONSTRUCTOR
        public PropertiesStructureDefinition()
        {
            this.Categories = new Dictionary<string, CategoryStructureDefinition>();
        }

        /// <summary>
        /// A later category with the same name replaces an earlier one in array order, and a null
        /// array leaves the dictionary empty.
        /// </summary>
        public PropertiesStructureDefinition(params CategoryStructureDefinition[] arrCategories)
        {
            this.Categories = new Dictionary<string, CategoryStructureDefinition>();
            if (arrCategories != null)
            {
                foreach (CategoryStructureDefinition oCategory in arrCategories)
                {
                    this.Categories[oCategory.CategoryName] = oCategory;
                }
            }
        }

        /// <summary>
        /// The ?. operator turns a null list into a null array, which the params constructor
        /// accepts.
        /// </summary>
        public PropertiesStructureDefinition(List<CategoryStructureDefinition> lstCategories)
            : this(lstCategories?.ToArray())
        {
        }
    }

    /// <summary>
    /// Declarative category. A null Position or CategoryIcon can still be filled during
    /// MergeStructures.
    /// </summary>
    public class CategoryStructureDefinition
    {
        public int? Position { get; set; }
        public string CategoryName { get; set; }
        public string CategoryIcon { get; set; }
        public Dictionary<string, SubCategoryStructureDefinition> SubCategories { get; set; }

        //CONSTRUCTOR
        public CategoryStructureDefinition(int? nPosition)
        {
            // The single-argument constructor sets the icon to an empty string, while the params
            // overload defaults it to null. Only null lets MergeStructures take a later
            // definition's icon.
            this.Position = nPosition;
            this.CategoryName = "";
            this.CategoryIcon = "";
            this.SubCategories = new Dictionary<string, SubCategoryStructureDefinition>();
        }

        public CategoryStructureDefinition(int? nPosition, string strCategoryName, string strCategoryIcon)
        {
            this.Position = nPosition;
            this.CategoryName = strCategoryName;
            this.CategoryIcon = strCategoryIcon;
            this.SubCategories = new Dictionary<string, SubCategoryStructureDefinition>();
        }

        /// <summary>
        /// A call with only one position argument binds to the single-argument constructor, because
        /// C# prefers a candidate that needs no default arguments or params expansion. A call with
        /// no arguments binds here.
        /// </summary>
        public CategoryStructureDefinition(int? lPos = null, string category = "", string iconUri = null, params SubCategoryStructureDefinition[] lstSubCategories)
        {
            this.Position = lPos;
            this.CategoryName = category;
            this.CategoryIcon = iconUri;
            this.SubCategories = new Dictionary<string, SubCategoryStructureDefinition>();

            if (lstSubCategories != null)
            {
                foreach (SubCategoryStructureDefinition oSubCategory in lstSubCategories)
                {
                    // A later subcategory with the same name replaces an earlier one.
                    this.SubCategories[oSubCategory.SubCategoryName] = oSubCategory;
                }
            }
        }

        /// <summary>
        /// A null list becomes a null array, which leaves SubCategories empty.
        /// </summary>
        public CategoryStructureDefinition(int? lPos, string category, string iconUri, List<SubCategoryStructureDefinition> lstSubCategories)
            : this(lPos, category, iconUri, lstSubCategories?.ToArray())
        {
        }
    }

    /// <summary>
    /// Declarative subcategory, with its properties keyed by PropertyName.
    /// </summary>
    public class SubCategoryStructureDefinition
    {
        public int? Position { get; set; }
        public string SubCategoryName { get; set; }
        public Dictionary<string, PropertyStructureDefinition> Properties { get; set; }

        //CONSTRUCTOR
        public SubCategoryStructureDefinition(int? nPosition)
        {
            this.Position = nPosition;
            this.SubCategoryName = "";
            this.Properties = new Dictionary<string, PropertyStructureDefinition>();
        }

        public SubCategoryStructureDefinition(int? nPosition, string strSubCategoryName)
        {
            this.Position = nPosition;
            this.SubCategoryName = strSubCategoryName;
            this.Properties = new Dictionary<string, PropertyStructureDefinition>();
        }

        /// <summary>
        /// A later property with the same name replaces an earlier one; a null array leaves
        /// Properties empty.
        /// </summary>
        public SubCategoryStructureDefinition(int? nPosition, string strSubCategoryName, params PropertyStructureDefinition[] arrProperties)
        {
            this.Position = nPosition;
            this.SubCategoryName = strSubCategoryName;
            this.Properties = new Dictionary<string, PropertyStructureDefinition>();

            if (arrProperties != null)
            {
                foreach (PropertyStructureDefinition oProperty in arrProperties)
                {
                    this.Properties[oProperty.PropertyName] = oProperty;
                }
            }
        }

        /// <summary>
        /// A null list reaches the params constructor as a null array.
        /// </summary>
        public SubCategoryStructureDefinition(int? nPosition, string strSubCategoryName, List<PropertyStructureDefinition> lstProperties)
            : this(nPosition, strSubCategoryName, lstProperties?.ToArray())
        {
        }
    }

    /// <summary>
    /// Position defaults to 0 and SubCategoryName to null until set; PropertiesStructure always
    /// sets both through its initializers.
    /// </summary>
    public class SubCategoryStructure
    {
        public int Position { get; set; }
        public string SubCategoryName { get; set; }
        public Dictionary<string, PropertyStructure> Properties { get; set; }

        //CONSTRUCTOR
        public SubCategoryStructure()
        {
            this.Properties = new Dictionary<string, PropertyStructure>();
        }
    }
}
