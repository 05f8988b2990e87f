/*
 * Describes a composer on top of the name kept by IFWItemInfo: display name, category levels,
 * family, role, description, flags and an optional constraint. Every setter follows one sequence:
 * compare with the stored field, store the new value, call NotifyPropertyChanged with the property
 * name, then raise a typed event carrying the old and new values. The constructors assign through
 * these setters, so only values that differ from the field initializers produce notifications. The
 * shorter constructors delegate to the full one with fixed defaults.
 */
using System.ComponentModel.Composition;

using SellaNex.MVVM.ViewModel;

namespace SellaNex.SystemCore.Reflection
{
    public class IFWComposerInfo : IFWItemInfo
   {
      public const string c_strCOMPOSER_INFO_NAME = "Composer";

      #region DisplayedName

      /// <summary>
      /// Stays empty unless set. Empty or null makes the DisplayedName getter fall back to Name.
      /// </summary>
      protected string m_refDisplayedName = "";

      public event IFWPropertyChangedEventHandler<string> DisplayedNameChanged;

      public string DisplayedName
      {
         get
         {
            // The fallback is computed at each read. For example, with Name "Blur" and this field
            // "", DisplayedName reads "Blur", and it follows later changes to Name.
            if (string.IsNullOrEmpty(m_refDisplayedName))
            {
               return this.Name;
            }
            return m_refDisplayedName;
         }
         set
         {
            // The old value is taken from the raw field, not the getter. A first assignment
            // therefore reports "" as the old value, not the Name fallback.
            string refOldDisplayedName = m_refDisplayedName;

            // The setter compares raw strings. Assigning "" while the field is "" raises nothing,
            // even though the getter currently shows Name.
            if (m_refDisplayedName != value)
            {
               m_refDisplayedName = value;

               NotifyPropertyChanged("DisplayedName");
               // The event carries the raw stored value. An empty new display name arrives as "",
               // not as the Name that the getter will return.
               RaiseDisplayedNameChanged(refOldDisplayedName, this.m_refDisplayedName);
            }
         }
      }

      protected void RaiseDisplayedNameChanged(string refOldValue, string refNewValue)
      {
         // With no subscriber the event field is null, so the check skips the call instead of
         // throwing.
         if (DisplayedNameChanged != null)
         {
            DisplayedNameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
         }
      }

      #endregion

      #region IsBrowsable

      /// <summary>
      /// Starts false, but the constructors always assign it, and both shorter ones pass true.
      /// </summary>
      protected bool m_refIsBrowsable = false;

      public event IFWPropertyChangedEventHandler<bool> IsBrowsableChanged;

      public bool IsBrowsable
      {
         get { return m_refIsBrowsable; }
         set
         {
            bool refOldIsBrowsable = m_refIsBrowsable;

            if (m_refIsBrowsable != value)
            {
               m_refIsBrowsable = value;

               NotifyPropertyChanged("IsBrowsable");
               RaiseIsBrowsableChanged(refOldIsBrowsable, this.m_refIsBrowsable);
            }
         }
      }

      protected void RaiseIsBrowsableChanged(bool refOldValue, bool refNewValue)
      {
         if (IsBrowsableChanged != null)
         {
            IsBrowsableChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
         }
      }

      #endregion

      #region IsReadOnly

      /// <summary>
      /// Defaults to false, and both shorter constructors also pass false.
      /// </summary>
      protected bool m_refIsReadOnly = false;

      public event IFWPropertyChangedEventHandler<bool> IsReadOnlyChanged;

      public bool IsReadOnly
      {
         get { return m_refIsReadOnly; }
         set
         {
            bool refOldIsReadOnly = m_refIsReadOnly;

            if (m_refIsReadOnly != value)
            {
               m_refIsReadOnly = value;

               NotifyPropertyChanged("IsReadOnly");
               RaiseIsReadOnlyChanged(refOldIsReadOnly, this.m_refIsReadOnly);
            }
         }
      }

      protected void RaiseIsReadOnlyChanged(bool refOldValue, bool refNewValue)
      {
         if (IsReadOnlyChanged != null)
         {
            IsReadOnlyChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
         }
      }

      #endregion

      #region Category

      /// <summary>
      /// There is no fallback or null normalisation here. Assigning null over the initial "" counts
      /// as a change and fires both notifications.
      /// </summary>
      protected string m_refCategory = "";

      public event IFWPropertyChangedEventHandler<string> CategoryChanged;

      public string Category
      {
         get { return m_refCategory; }
         set
         {
            string refOldCategory = m_refCategory;

            if (m_refCategory != value)
            {
               m_refCategory = value;

               NotifyPropertyChanged("Category");
               RaiseCategoryChanged(refOldCategory, this.m_refCategory);
            }
         }
      }

      protected void RaiseCategoryChanged(string refOldValue, string refNewValue)
      {
         if (CategoryChanged != null)
         {
            CategoryChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
         }
      }

      #endregion

      #region SubCategory

      protected string m_refSubCategory = "";

      public event IFWPropertyChangedEventHandler<string> SubCategoryChanged;

      public string SubCategory
      {
         get { return m_refSubCategory; }
         set
         {
            string refOldSubCategory = m_refSubCategory;

            if (m_refSubCategory != value)
            {
               m_refSubCategory = value;

               NotifyPropertyChanged("SubCategory");
               RaiseSubCategoryChanged(refOldSubCategory, this.m_refSubCategory);
            }
         }
      }

      protected void RaiseSubCategoryChanged(string refOldValue, string refNewValue)
      {
         if (SubCategoryChanged != null)
         {
            SubCategoryChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
         }
      }

      #endregion

      #region OldCategory

      /// <summary>
      /// Stored independently: changing Category does not touch it, so it only changes when
      /// assigned directly.
      /// </summary>
      protected string m_refOldCategory = "";

      public event IFWPropertyChangedEventHandler<string> OldCategoryChanged;

      public string OldCategory
      {
         get { return m_refOldCategory; }
         set
         {
            // This is the previous value of OldCategory itself, captured before the overwrite.
            string refOldOldCategory = m_refOldCategory;

            if (m_refOldCategory != value)
            {
               m_refOldCategory = value;

               NotifyPropertyChanged("OldCategory");
               RaiseOldCategoryChanged(refOldOldCategory, this.m_refOldCategory);
            }
         }
      }

      protected void RaiseOldCategoryChanged(string refOldValue, string refNewValue)
      {
         if (OldCategoryChanged != null)
         {
            OldCategoryChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
         }
      }

      #endregion

      #region Family

      protected string m_refFamily = "";

      public event IFWPropertyChangedEventHandler<string> FamilyChanged;

      public string Family
      {
         get { return m_refFamily; }
         set
         {
            string refOldFamily = m_refFamily;

            if (m_refFamily != value)
            {
               m_refFamily = value;

               NotifyPropertyChanged("Family");
               RaiseFamilyChanged(refOldFamily, this.m_refFamily);
            }
         }
      }

      protected void RaiseFamilyChanged(string refOldValue, string refNewValue)
      {
         if (FamilyChanged != null)
         {
            FamilyChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
         }
      }

      #endregion

      #region Role

      /// <summary>
      /// There is no initializer, so the field starts at its type's default until the constructor
      /// assigns the role. The shorter constructors pass IFWComposerResourceRole.None.
      /// </summary>
      protected IFWComposerResourceRole m_refRole;

      public event IFWPropertyChangedEventHandler<IFWComposerResourceRole> RoleChanged;

      public IFWComposerResourceRole Role
      {
         get { return m_refRole; }
         set
         {
            var refOldRole = m_refRole;

            // Compares through the getter, which returns the field, so this is the same test as
            // reading m_refRole directly.
            if (this.Role != value)
            {
               m_refRole = value;

               NotifyPropertyChanged("Role");
               // Reads the property back, which returns the value just stored.
               RaiseRoleChanged(refOldRole, this.Role);
            }
         }
      }

      protected void RaiseRoleChanged(IFWComposerResourceRole refOldValue, IFWComposerResourceRole refNewValue)
      {
         if (RoleChanged != null)
         {
            RoleChanged(this, new IFWPropertyChangedEventArgs<IFWComposerResourceRole>(refOldValue, refNewValue));
         }
      }

      #endregion

      #region Description

      protected string m_refDescription = "";

      public event IFWPropertyChangedEventHandler<string> DescriptionChanged;

      public string Description
      {
         get { return m_refDescription; }
         set
         {
            string refOldDescription = m_refDescription;

            if (m_refDescription != value)
            {
               m_refDescription = value;

               NotifyPropertyChanged("Description");
               RaiseDescriptionChanged(refOldDescription, this.m_refDescription);
            }
         }
      }

      protected void RaiseDescriptionChanged(string refOldValue, string refNewValue)
      {
         if (DescriptionChanged != null)
         {
            DescriptionChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
         }
      }

      #endregion

      #region Constraint

      /// <summary>
      /// Null means no constraint. Both shorter constructors pass null, which matches the initial
      /// value and so raises nothing.
      /// </summary>
      protected IFWAbstractComposerConstraintInfo m_refConstraint = null;

      public event IFWPropertyChangedEventHandler<IFWAbstractComposerConstraintInfo> ConstraintChanged;

      public IFWAbstractComposerConstraintInfo Constraint
      {
         get { return m_refConstraint; }
         set
         {
            IFWAbstractComposerConstraintInfo refOldConstraint = m_refConstraint;

            if (m_refConstraint != value)
            {
               m_refConstraint = value;

               NotifyPropertyChanged("Constraint");
               RaiseConstraintChanged(refOldConstraint, m_refConstraint);
            }
         }
      }

      protected void RaiseConstraintChanged(IFWAbstractComposerConstraintInfo refOldValue, IFWAbstractComposerConstraintInfo refNewValue)
      {
         if (ConstraintChanged != null)
         {
            ConstraintChanged(this, new IFWPropertyChangedEventArgs<IFWAbstractComposerConstraintInfo>(refOldValue, refNewValue));
         }
      }
      #endregion

      /// <summary>
      /// Sets each value through its property, so NotifyPropertyChanged runs for each argument that
      /// differs from its field's initial value. For example, a non-empty description fires
      /// "Description", while strSubcategory "" fires nothing. No typed-event handlers can be
      /// attached yet, so the Raise methods return without calling anything.
      /// </summary>
      public IFWComposerInfo(string strName, string strDescription, string strDisplayedName, string strCategory, string strSubcategory,string strOldcategory,string strFamily,
         IFWComposerResourceRole refRole, bool bIsBrowsable, bool bIsReadOnly, IFWAbstractComposerConstraintInfo refConstraint)
         : base(strName)
      {
         Description = strDescription;
         DisplayedName = strDisplayedName;
         Category = strCategory;
         SubCategory = strSubcategory;
         OldCategory = strOldcategory;
         Family = strFamily;
         Role = refRole;
         IsBrowsable = bIsBrowsable;
         IsReadOnly = bIsReadOnly;
         Constraint = refConstraint;
      }

      /// <summary>
      /// Four-argument form: subcategory, old category and family become string.Empty, role None,
      /// browsable true, read-only false, and no constraint.
      /// </summary>
      public IFWComposerInfo(string strName, string strDescription, string strDisplayedName, string strCategory)
          : this(strName, strDescription, strDisplayedName, strCategory, string.Empty, string.Empty, string.Empty, IFWComposerResourceRole.None, true, false, null)
      {
      }

      /// <summary>
      /// Uses the same defaults as the four-argument form, except that the subcategory comes from
      /// the caller.
      /// </summary>
      public IFWComposerInfo(string strName, string strDescription, string strDisplayedName, string strCategory, string strSubCategory)
        : this(strName, strDescription, strDisplayedName, strCategory, strSubCategory, string.Empty, string.Empty, IFWComposerResourceRole.None, true, false, null)
      {
      }
   }
}
