/*
 * Records single model edits as reversible cells that replay in either direction through
 * reflection on a property named by string. Each cell keeps the target model and property name
 * from the shared base; the collection cells also keep the item and its index, and the value cell
 * keeps the old and new values. Undo and Redo return true on success and false after logging any
 * exception, so a caller such as UndoableAction can stop a chain at the first failure. The
 * collection cells need the property's runtime type to expose public methods named Insert(int,
 * item) and Remove(item).
 */
using SellaNex.Composer.Utilities;
using SellaNex.Presentation.Model.Common;
using System;
using System.Reflection;

namespace SellaNex.Composer.Services
{
    /// <summary>
    /// Base contract for one reversible step; the subclasses shown here catch their exceptions and
    /// report success as a bool.
    /// </summary>
    public abstract class AbstractActionCell
    {
        public abstract bool Undo();
        public abstract bool Redo();
    }

    /// <summary>
    /// Holds the model instance and the name of the property the step changed; subclasses look the
    /// property up by this name at replay time, so renaming the property stops recorded steps from
    /// replaying.
    /// </summary>
    public abstract class AbstractModelPropertyModificationActionCell : AbstractActionCell
    {
        protected AbstractModel m_refModel;
        protected string m_strPropertyName;

        public AbstractModelPropertyModificationActionCell(AbstractModel refModel, string strPropertyName)
        {
            m_refModel = refModel;
            m_strPropertyName = strPropertyName;
        }
    }

    public class AddItemInModelCollectionActionCell : AbstractModelPropertyModificationActionCell
    {
        protected object m_refObjectAdded;
        protected int m_nPosition;

        public AddItemInModelCollectionActionCell(AbstractModel refModel, string strPropertyName, object refObjectAdded, int nPosition)
            : base(refModel, strPropertyName)
        {
            m_refModel = refModel;
            m_strPropertyName = strPropertyName;
            m_refObjectAdded = refObjectAdded;
            m_nPosition = nPosition;
        }

        /// <summary>
        /// Undoes an insertion by removing the same object through the collection's Remove, not by
        /// index, so m_nPosition is needed only by Redo. A property name that does not resolve or a
        /// null collection throws NullReferenceException inside the try, and the method returns
        /// false.
        /// </summary>
        public override bool Undo()
        {
            try
            {
                PropertyInfo propertyInfo = m_refModel.GetType().GetProperty(m_strPropertyName);
                object refPropertyValue = propertyInfo.GetValue(m_refModel, null);

                // GetMethod by name alone throws AmbiguousMatchException if the collection type
                // declares more than one public Remove; that is also caught below and ends in
                // false.
                MethodInfo methodInfo = refPropertyValue.GetType().GetMethod("Remove");
                methodInfo.Invoke(refPropertyValue, new object[] { m_refObjectAdded });
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("Exception when trying to undo collection change, Exception :" + ex.StackTrace);
            }
            return false;
        }

        /// <summary>
        /// Re-applies the insertion at the recorded index; if the collection now has fewer items
        /// than m_nPosition, Insert throws through Invoke and the result is false, e.g. position 3
        /// in a two-item collection.
        /// </summary>
        public override bool Redo()
        {
            try
            {
                PropertyInfo propertyInfo = m_refModel.GetType().GetProperty(m_strPropertyName);
                object refPropertyValue = propertyInfo.GetValue(m_refModel, null);

                MethodInfo methodInfo = refPropertyValue.GetType().GetMethod("Insert");
                methodInfo.Invoke(refPropertyValue, new object[] { m_nPosition, m_refObjectAdded });

                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("Exception when trying to redo collection change, Exception :" + ex.StackTrace);
            }
            return false;
        }
    }

    public class ChangeModelPropertyValueActionCell : AbstractModelPropertyModificationActionCell
    {
        protected object m_refOldValue;
        protected object m_refNewValue;

        public ChangeModelPropertyValueActionCell(AbstractModel refModel, string strPropertyName, object refOldValue, object refNewValue)
            : base(refModel, strPropertyName)
        {
            m_refModel = refModel;
            m_strPropertyName = strPropertyName;
            m_refOldValue = refOldValue;
            m_refNewValue = refNewValue;
        }

        /// <summary>
        /// Writes the old value back through the property's setter. A property name that no longer
        /// resolves is skipped and still counts as success; a setter that throws or a value of the
        /// wrong type ends in false.
        /// </summary>
        public override bool Undo()
        {
            try
            {
                PropertyInfo propertyInfo = m_refModel.GetType().GetProperty(m_strPropertyName);
                if (propertyInfo != null)
                {
                    propertyInfo.SetValue(m_refModel, m_refOldValue, null); 
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("Exception when trying to undo property change, Exception :" + ex.StackTrace);
            }

            return false;
        }

        /// <summary>
        /// Mirror of Undo that writes the new value instead of the old one.
        /// </summary>
        public override bool Redo()
        {
            try
            {
                PropertyInfo propertyInfo = m_refModel.GetType().GetProperty(m_strPropertyName);
                if (propertyInfo != null)
                {
                    propertyInfo.SetValue(m_refModel, m_refNewValue, null); 
                }  
                
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("Exception when trying to redo property change, Exception :" + ex.StackTrace);
            }

            return false;
        }
    }

    public class RemoveItemFromModelCollectionActionCell : AbstractModelPropertyModificationActionCell
    {
        protected object m_refObjectRemoved;
        protected int m_nPosition;

        public RemoveItemFromModelCollectionActionCell(AbstractModel refModel, string strPropertyName, object refObjectRemoved, int nPosition)
            : base(refModel, strPropertyName)
        {
            m_refModel = refModel;
            m_strPropertyName = strPropertyName;
            m_refObjectRemoved = refObjectRemoved;
            m_nPosition = nPosition;
        }

        /// <summary>
        /// Puts the removed object back at the index it was taken from, e.g. removing b at index 1
        /// from [a, b, c] and undoing gives [a, b, c]; this relies on the collection being back in
        /// its post-removal state when this cell is undone.
        /// </summary>
        public override bool Undo()
        {
            try
            {
                PropertyInfo propertyInfo = m_refModel.GetType().GetProperty(m_strPropertyName);
                object refPropertyValue = propertyInfo.GetValue(m_refModel, null);

                MethodInfo methodInfo = refPropertyValue.GetType().GetMethod("Insert");
                methodInfo.Invoke(refPropertyValue, new object[] { m_nPosition, m_refObjectRemoved });

                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("Exception when trying to undo collection change, Exception :" + ex.StackTrace);
            }

            return false;
        }

        /// <summary>
        /// Removes the object again through Remove, which locates the item itself, so the stored
        /// index is not used here.
        /// </summary>
        public override bool Redo()
        {
            try
            {
                PropertyInfo propertyInfo = m_refModel.GetType().GetProperty(m_strPropertyName);
                object refPropertyValue = propertyInfo.GetValue(m_refModel, null);

                MethodInfo methodInfo = refPropertyValue.GetType().GetMethod("Remove");
                methodInfo.Invoke(refPropertyValue, new object[] { m_refObjectRemoved });

                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("Exception when trying to redo collection change, Exception :" + ex.StackTrace);
            }

            return false;
        }
    }
}
