/*
 * Keeps a screen view's preview offset in step with the "X offset" and "Y offset" editors of a
 * move-by action. Initialize runs the base setup, finds those two editors, resolves the action's
 * target composite through IDesignCompositeManager and, when its local definition's runtime
 * instance is a ScreenVM, subscribes to both editors and pushes the starting offset. Each change
 * handler updates one cached axis and sends both axes as a Point, so the other axis keeps its last
 * value. Dispose detaches the handlers and clears the references before the base disposal.
 */
using SellaNex.ServicesLocator.Interfaces;
using System.Linq;
using System.Windows;

using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Composer.Extensibility.Services;

using SellaNex.Composer.Extension.DotNet.EditionOverlays;

using SellaNex.MVVM.ViewModel;

using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Views;
using SellaNex.Presentation.Visuals.Screen;

namespace SellaNex.Composer.Extension.DotNet.Editors
{
	/// <summary>
	/// Viewmodel of additional editor
	/// </summary>
	public class SpaceAnimatedMoveByEditorVM : AnimationEditorVM
	{
		#region Members

		/// <summary>
		/// Set only when Initialize finds a ScreenVM; while it is null both change handlers return
		/// at once.
		/// </summary>
		private ScreenViewVM m_refScreenView;
		private NamedValueViewForEditionVM m_refXEditorVM;
		private NamedValueViewForEditionVM m_refYEditorVM;

		/// <summary>
		/// Last value seen on each axis, so a change on one editor can be sent together with the
		/// other axis. Example: X is 10 and Y is 5; the Y editor changes to 8, so Point(10, 8) is
		/// sent.
		/// </summary>
		private double m_dLastX;
		private double m_dLastY;

		#endregion


		#region Initializers

		/// <summary>
		/// Initialize the class
		/// </summary>
		/// <param name="refServicesLocator"><see cref="IIFWServicesLocator"/></param>
		public SpaceAnimatedMoveByEditorVM(IIFWServicesLocator refServicesLocator)
			: base(refServicesLocator)
		{
		}

		/// <summary>
		/// Create and return the edition overlay of this additional editor
		/// </summary>
		/// <returns>An edition overlay</returns>
		protected override IEditionOverlay CreateEditionOverlay()
		{
			// Reuses the move-to overlay type for this editor.
			return (new AnimatedMoveToEditionOverlay(ServicesLocator, DesignAction));
		}

		/// <summary>
		/// Overloaded <see cref="AnimationEditorVM.Initialize"/>
		/// </summary>
		/// <param name="refComposite"><see cref="AnimationEditorVM.Initialize"/></param>
		/// <param name="refAction"><see cref="AnimationEditorVM.Initialize"/></param>
		public override void Initialize(AbstractDesignCompositeVM refComposite, DesignActionVM refAction)
		{
			base.Initialize(refComposite, refAction);

			// FirstOrDefault yields null when no editor has that name, and then nothing below is
			// subscribed.
			m_refXEditorVM = Editors.Where(item => (item.NamedValue.Definition.Name == "X offset")).FirstOrDefault();
			m_refYEditorVM = Editors.Where(item => (item.NamedValue.Definition.Name == "Y offset")).FirstOrDefault();

			DesignActionArgumentVM xArg = refAction.Arguments.Where(item => (item.Definition.Name == "X")).FirstOrDefault();
			DesignActionArgumentVM yArg = refAction.Arguments.Where(item => (item.Definition.Name == "Y")).FirstOrDefault();

			if ((m_refXEditorVM != null) && (m_refYEditorVM != null))
			{
				// The target is cast with as, so a target that is not a CompositeModel is passed
				// as null. The same key string is handed to RemoveReference below, pairing this
				// lookup with its release.
				var refSelectedComposite = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refAction.Target as CompositeModel, "AMvToAcD_X");
				if (refSelectedComposite != null)
				{
					DesignLocalCompositeDefinitionVM refLocalDefinition = refSelectedComposite.Definition as DesignLocalCompositeDefinitionVM;
					ScreenVM refScreenDefinition = (refLocalDefinition != null) ? (refLocalDefinition.RuntimeInstanceId as ScreenVM) : null;
					if (refScreenDefinition != null)
					{
						m_refScreenView = refScreenDefinition.ScreenView;

						m_refXEditorVM.Editor.EditionValueChanged += OnXEditorEditionValueChanged;
						// The cast unboxes, so the edition value must be a boxed double or an
						// InvalidCastException is thrown.
						m_dLastX = (double)m_refXEditorVM.Editor.EditionValue;

						m_refYEditorVM.Editor.EditionValueChanged += OnYEditorEditionValueChanged;
						m_dLastY = (double)m_refYEditorVM.Editor.EditionValue;

						// Force initial location
						m_refScreenView.RaiseLocationByOffsetRequested(new Point(m_dLastX, m_dLastY));
					}

					// Released whenever the composite was returned, even if no screen was found.
					refSelectedComposite.RemoveReference("AMvToAcD_X");
				}
			}
		}

		/// <summary>
		/// Event raised when X editor value changes
		/// </summary>
		/// <param name="sender">Sender object</param>
		/// <param name="args">Event arguments</param>
		private void OnXEditorEditionValueChanged(object sender, IFWPropertyChangedEventArgs<object> args)
		{
			if (m_refScreenView == null) return;
			m_dLastX = (double)args.NewValue;
			m_refScreenView.RaiseLocationByOffsetRequested(new Point(m_dLastX, m_dLastY));
		}

		/// <summary>
		/// Event raised when Y editor value changes
		/// </summary>
		/// <param name="sender">Sender object</param>
		/// <param name="args">Event arguments</param>
		private void OnYEditorEditionValueChanged(object sender, IFWPropertyChangedEventArgs<object> args)
		{
			if (m_refScreenView == null) return;
			m_dLastY = (double)args.NewValue;
			m_refScreenView.RaiseLocationByOffsetRequested(new Point(m_dLastX, m_dLastY));
		}

		/// <summary>
		/// Overloaded <see cref="IFWDisposable.Dispose"/>
		/// </summary>
		public override void Dispose()
		{
			// The null checks let Dispose run when Initialize never set the editors, and clearing
			// them makes a second call skip the unsubscription.
			if (m_refXEditorVM != null)
			{
				m_refXEditorVM.Editor.EditionValueChanged -= OnXEditorEditionValueChanged;
				m_refXEditorVM = null;
			}

			if (m_refYEditorVM != null)
			{
				m_refYEditorVM.Editor.EditionValueChanged -= OnYEditorEditionValueChanged;
				m_refYEditorVM = null;
			}

			m_refScreenView = null;

			// Base disposal comes last, after the handlers are detached.
			base.Dispose();

		}

		#endregion
	}
}
