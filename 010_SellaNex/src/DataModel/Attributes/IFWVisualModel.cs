/*
 * Pairs a resource Source with a visual role and gives the pair value semantics. Both properties
 * use the same setter pattern: an overridable validate step (reference inequality by default), the
 * field update, an overridable post-change hook, a property-changed notification, and a typed
 * changed event carrying the old and new values. Equality compares Source with its own Equals and
 * Role by its GUID. The hash code mixes the same two inputs, so equal instances hash alike.
 */
using System;

using SellaNex.DataModel.MetaModel;
using SellaNex.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;

namespace SellaNex.DataModel.Attributes
{
    public class IFWVisualModel : IFWAbstractModel
    {
        #region Properties

        /// <summary>
        /// Filename
        /// </summary>
        protected IIFWResourceModel m_refSource;
        [IFWViewModelInterfaceProperty]
        public IIFWResourceModel Source
        {
            get { return m_refSource;}
            set 
            {
                // The old value is captured before the store so that HandleSourceChanged and
                // SourceChanged can report it.
                IIFWResourceModel refSource = m_refSource;

                if (ValidateSourceChange(refSource, value))
                {
                    m_refSource = value;
                    HandleSourceChanged(refSource, m_refSource);
                    NotifyPropertyChanged("Source");
                    RaiseSourceChanged(refSource, m_refSource);
                }
            }
        }

        #endregion


        #region Events

        public event IFWPropertyChangedEventHandler<IIFWResourceModel> SourceChanged;

        protected void RaiseSourceChanged(IIFWResourceModel refOldValue, IIFWResourceModel refNewValue)
        {
            if (SourceChanged != null)
                SourceChanged(this, new IFWPropertyChangedEventArgs<IIFWResourceModel>(refOldValue, refNewValue));
        }

        #endregion


        #region Methods

        protected virtual bool ValidateSourceChange(IIFWResourceModel refOldValue, IIFWResourceModel refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// This hook is empty. Overrides run after the field holds the new value but before the
        /// property-changed notification and the SourceChanged event.
        /// </summary>
        protected virtual void HandleSourceChanged(IIFWResourceModel refOldValue, IIFWResourceModel refNewValue)
        {
        }

        #endregion
        
        
        #region Properties

        protected IFWVisualRoleMetaModel m_refRole;

        /// <summary>
        /// Specify the visual role
        /// </summary>
        public IFWVisualRoleMetaModel Role
        {
            get { return m_refRole;}
            set 
            {
                IFWVisualRoleMetaModel refValue = m_refRole;
                
                if (ValidateRoleChange(refValue, value))
                {
                    m_refRole = value;
                    HandleRoleChanged(refValue, m_refRole);
                    NotifyPropertyChanged("Role");
                    RaiseRoleChanged(refValue, m_refRole);
                }
            }
        }
        #endregion


        #region Events

        public event IFWPropertyChangedEventHandler<IFWVisualRoleMetaModel> RoleChanged;

        protected void RaiseRoleChanged(IFWVisualRoleMetaModel refOldValue, IFWVisualRoleMetaModel refNewValue)
        {
            if (RoleChanged != null)
                RoleChanged(this, new IFWPropertyChangedEventArgs<IFWVisualRoleMetaModel>(refOldValue, refNewValue));
        }
        #endregion


        #region Methods

        protected virtual bool ValidateRoleChange(IFWVisualRoleMetaModel refOldValue, IFWVisualRoleMetaModel refRequestedValue)
        {
            // This is a reference comparison: the role type defines no equality operators.
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleRoleChanged(IFWVisualRoleMetaModel refOldValue, IFWVisualRoleMetaModel refNewValue)
        {
        }
        #endregion



        #region Operators methods

        public bool Equals(IFWVisualModel other)
        {
            if (ReferenceEquals(null, other))
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Compare the source

            var bSourceEqual = false;
            if (Source == null)
            {
                bSourceEqual = (other.Source == null);
            }
            else
            {
                // Delegates to the resource's own Equals, so what counts as the same source is up
                // to that type; a null other.Source is passed in as it is.
                bSourceEqual = Source.Equals(other.Source);
            }

            var bVisualRoleIsEqual = false;
            if (Role == null)
            {
                bVisualRoleIsEqual = (other.Role == null);
            }
            else
            {
                // Roles match by GUID rather than by reference, so two distinct role objects with
                // the same GUID count as equal.
                bVisualRoleIsEqual = ((other.Role != null) && Role.GUID.Equals(other.Role.GUID));
            }

            // A role mismatch returns early; the source result decides the outcome only once the
            // roles agree.
            if (!bVisualRoleIsEqual)
                return false;

            return bSourceEqual;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // This is an exact type check: an instance of a derived type never equals an
            // IFWVisualModel through this overload, even with a matching Source and Role.
            if (obj.GetType() != typeof(IFWVisualModel)) return false;
            return Equals((IFWVisualModel)obj);
        }

        public static bool operator == (IFWVisualModel left, IFWVisualModel right)
        {
            // Static object.Equals returns true when both are null and false when only one is.
            // Otherwise it calls left's Equals(object), so == also follows the exact-type rule.
            return Equals(left, right);
        }

        public static bool operator != (IFWVisualModel left, IFWVisualModel right)
        {
            return !Equals(left, right);
        }

        public override int GetHashCode()
        {
            int iSourceHash = (Source != null) ? Source.GetHashCode() : 0;
            object refGuid = (Role != null) ? (object)Role.GUID : null;
            int iRoleHash = (refGuid != null) ? refGuid.GetHashCode() : 0;
            // Example: a source hash of 2 and a role GUID hash of 5 give (2*397)^5 = 794^5 = 799,
            // and both null give 0. unchecked lets the multiply wrap instead of throwing in a
            // checked build.
            return unchecked((iSourceHash * 397) ^ iRoleHash);
        }

        #endregion
    }
}
