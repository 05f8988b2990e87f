using System.Collections;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.Composer.Extensibility.Helpers;

namespace SellaNex.Composer.Common
{
	//////////////////////////////////////////////////////////////////////////
	///<summary>
	///Represents a default editor viewmodel that allow user to edit a action argument.
	///</summary>	
	//////////////////////////////////////////////////////////////////////////
	public class DefaultActionArgumentEditor : ActionArgumentEditor, IComparer
	{
        /// <summary>
        /// The ignore edition value change
        /// </summary>
        protected bool m_bIgnoreEditionValueChanges = false;

        /// <summary>
        /// Set while this editor writes into DesignNamedValue, so the ValueChanged that write
        /// raises does not read the value back into EditionValue.
        /// </summary>
        protected bool m_Updating = false;

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="DefaultActionArgumentEditor"/> class.
		/// </summary>
		/// <param name="refServicesLocator">The services locator ViewModel to use to swich active profile.</param>
		/// <param name="refDesignActionArgument">The DesignActionArgument to edit.</param>
        public DefaultActionArgumentEditor(IIFWServicesLocator refServicesLocator, DesignActionArgumentVM refDesignActionArgument)
			: base(refServicesLocator, refDesignActionArgument)
		{
		}
		#endregion

		#region Private members

        /// <summary>
        /// Handles the design named value changed.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
		protected override void HandleDesignNamedValueChanged(DesignNamedValueVM refOldValue, DesignNamedValueVM refNewValue)
		{
			base.HandleDesignNamedValueChanged(refOldValue, refNewValue);

            // During this editor's own SetValue the read-back is skipped; otherwise the value just
            // written would reset EditionValue.
            if (!m_Updating)
            {
                m_bIgnoreEditionValueChanges = true;
                UpdateEditionValue();
                m_bIgnoreEditionValueChanges = false;
            }
		}

        /// <summary>
        /// Called when [design named value value changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="IFWPropertyChangedEventArgs{DesignValueVM}" /> instance containing the event data.</param>
		protected override void OnDesignNamedValueValueChanged(object sender, IFWPropertyChangedEventArgs<DesignValueVM> args)
		{
			base.OnDesignNamedValueValueChanged(sender, args);

            if (!m_Updating)
            {
                // Suppresses HandleEditionValueChanged, so loading a value from the model is not
                // written back as a new undo step.
                m_bIgnoreEditionValueChanges = true;
                UpdateEditionValue();
                m_bIgnoreEditionValueChanges = false;
            }
		}

        /// <summary>
        /// Handles the edition value changed.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected override void HandleEditionValueChanged(object refOldValue, object refNewValue)
		{
			// Edits are written back only when they come from outside this class and a value is
			// being edited.
			if (!m_bIgnoreEditionValueChanges && DesignNamedValue != null && DesignNamedValue != null)
			{
				UndoHelper.TryStartActionRecording(ServicesLocator, "Set action argument in editor");

                // Clearing the editor to null stores a default value instead of an explicit null.
                if (EditionValue == null)
                {
                    m_Updating = true;

                    DesignNamedValue.SetValue(new DesignDefaultValueVM());

                    m_Updating = false;
                }
                else
                {
                    m_Updating = true;

                    DesignExplicityValueVM refExplicitVM = new DesignExplicityValueVM(EditionValue);
                    DesignNamedValue.SetValue(refExplicitVM);

                    m_Updating = false;
                }

				UndoHelper.TryStopActionRecording(ServicesLocator);
			}
		}

        /// <summary>
        /// Updates the edition value.
        /// </summary>
        protected virtual void UpdateEditionValue()
        {
            // Sets the flag itself as well as relying on its callers, so subclasses can call it
            // directly without the assignment below recording an undo step. The flag is cleared at
            // the end even when a caller had set it.
            m_bIgnoreEditionValueChanges = true;

            if (DesignNamedValue != null
                && DesignNamedValue.Value != null
                && DesignNamedValue.Value is DesignExplicityValueVM)
            {
                // Only explicit values are shown; bound, converted, undetermined and default
                // values all show as null.
                EditionValue = (DesignNamedValue.Value as DesignExplicityValueVM).ExplicitValue;
            }
            else
            {
                EditionValue = null;
            }

            m_bIgnoreEditionValueChanges = false;
        }

		#endregion
	}
}
