/*
 * Holds an AcceptsReturn flag for text content and turns it off whenever the attached visual's
 * view is exactly a text-input view model. A set passes through a validation hook, a handling
 * hook, a generic property notification and then the typed event, in that order. On a manipulator
 * swap, the old manipulator's VisualChanged handler is removed before the base update and the new
 * one's is added after it.
 */
using System;
using SellaNex.MVVM.ViewModel;
using Scene.Plugin.Composer.Manipulation;

namespace SellaNex.Composer.Extension.DotNet
{

	public class TextContentManipulator : ContentManipulator
	{
		/// <summary>
		/// Starts true; within this class only DisableAcceptsReturnOnTextInput sets it to false.
		/// </summary>
		protected Boolean m_refAcceptsReturn = true;

		public TextContentManipulator(VisualManipulator refVisualManipulator)
			: base(refVisualManipulator)
		{
		}

		#region AcceptsReturn (Property PTP)

		public Boolean AcceptsReturn
		{
			get
			{
				return this.m_refAcceptsReturn;
			}
			set
			{
				Boolean refOldValue = this.m_refAcceptsReturn;

				if (this.ValidateAcceptsReturnChange(refOldValue, value))
				{
					this.m_refAcceptsReturn = value;

					this.HandleAcceptsReturnChanged(refOldValue, this.m_refAcceptsReturn);

					this.NotifyPropertyChanged("AcceptsReturn");
					this.RaiseAcceptsReturnChanged(refOldValue, this.m_refAcceptsReturn);
				}
			}
		}

		public event IFWPropertyChangedEventHandler<Boolean> AcceptsReturnChanged;

		protected void RaiseAcceptsReturnChanged(Boolean refOldValue, Boolean refNewValue)
		{
			if (this.AcceptsReturnChanged != null)
			{
				this.AcceptsReturnChanged(this, new IFWPropertyChangedEventArgs<Boolean>(refOldValue, refNewValue));
			}
		}

		protected virtual Boolean ValidateAcceptsReturnChange(Boolean refOldValue, Boolean refRequestedValue)
		{
			// By default a change goes through only when the value differs, so assigning the
			// current value raises no notifications.
			return refOldValue != refRequestedValue;
		}

		protected virtual void HandleAcceptsReturnChanged(Boolean refOldValue, Boolean refNewValue)
		{
		}

		#endregion AcceptsReturn (Property PTP)

		protected override void HandleVisualManipulatorChanged(VisualManipulator refOldValue, VisualManipulator refNewValue)
		{

			if (refOldValue != null)
			{
				refOldValue.VisualChanged -= OnVisualManipulatorVisualChanged;
			}
			base.HandleVisualManipulatorChanged(refOldValue, refNewValue);
			if (refNewValue != null)
			{
				refNewValue.VisualChanged += OnVisualManipulatorVisualChanged;
				// Runs at once on attach, so a manipulator that already shows a text-input visual
				// is corrected without waiting for VisualChanged.
				DisableAcceptsReturnOnTextInput();
			}
		}

		protected void OnVisualManipulatorVisualChanged(object sender, IFWPropertyChangedEventArgs<SellaNex.Assets.Visuals.IFWContainableVisualVM> args)
		{
			DisableAcceptsReturnOnTextInput();
		}

		protected void DisableAcceptsReturnOnTextInput()
		{
			// A null anywhere in the manipulator, visual or view chain leaves AcceptsReturn as it
			// is.
			if (VisualManipulator == null || VisualManipulator.Visual == null || VisualManipulator.Visual.View == null)
			{
				return;
			}

			// This is an exact type match, so a subclass of the text-input view model keeps its
			// AcceptsReturn value.
			if (VisualManipulator.Visual.View.GetType() == typeof(SellaNex.Assets.Inputs.InputViews.IFWTextInputViewVM))
				AcceptsReturn = false;
		}
	}
}
