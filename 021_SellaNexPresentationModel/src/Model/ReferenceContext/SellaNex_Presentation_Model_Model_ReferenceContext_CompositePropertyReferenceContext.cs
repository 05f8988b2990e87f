using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Triggers;

namespace SellaNex.Presentation.Model.Model.ReferenceContext
{
	#region CompositePropertyReferenceContext
    /// <summary>
	/// Représente un objet vu comme un contexte pour des références inter-objet, spécifiquement à un "CompositeProperty".
	/// </summary>
	public class CompositePropertyReferenceContext : ReferenceContext
	{
		#region Composite

		#region Accesseurs
        /// <summary>
        /// Accède ou définit la valeur de la propriété "Composite".
        /// </summary>
		public CompositeModel Composite
        {
			get
			{
				return m_refComposite;
			}
			set
			{
				CompositeModel refOldValue = m_refComposite;

				// Reference comparison: reassigning the same composite raises no events.
				if (refOldValue != value)
				{
					m_refComposite = value;
					// The virtual handler runs before NotifyPropertyChanged and CompositeChanged,
					// so overrides act before any subscriber is told.
					HandleCompositeChanged(refOldValue, m_refComposite);
					NotifyPropertyChanged("Composite");

					RaiseCompositeChanged(refOldValue, m_refComposite);
				}
			}
        }
        /// <summary>
        /// Notifié lorsque la valeur de la propriété "Composite" a été modifiée.
        /// </summary>
		public event IFWPropertyChangedEventHandler<CompositeModel> CompositeChanged;
        /// <summary>
        /// Déclenche l'évènement <see cref="CompositeChanged"/>.
        /// </summary>
        /// <param name="refOldValue">La valeur précédente.</param>
        /// <param name="refNewValue">La valeur nouvelle.</param>
		protected void RaiseCompositeChanged(CompositeModel refOldValue, CompositeModel refNewValue)
		{
			if (this.CompositeChanged != null)
			{
				this.CompositeChanged(this, new IFWPropertyChangedEventArgs<CompositeModel>(refOldValue, refNewValue));
			}
		}

		#endregion
		#endregion

		#region PropertyPath

		#region Accesseurs
        /// <summary>
        /// Accède ou définit la valeur de la propriété "PropertyPath".
        /// </summary>
		public string PropertyPath
        {
			get
			{
				return m_refPropertyPath;
			}
			set
			{
				string refOldValue = m_refPropertyPath;
				
				// Value comparison for strings: an equal path is a no-op.
				if(refOldValue != value)
				{
					m_refPropertyPath = value;
					this.HandlePropertyPathChanged(refOldValue, m_refPropertyPath);
					NotifyPropertyChanged("PropertyPath");
				
					RaisePropertyPathChanged(refOldValue, m_refPropertyPath);
				}
			}
        }
        /// <summary>
        /// Notifié lorsque la valeur de la propriété "PropertyPath" a été modifiée.
        /// </summary>
		public event IFWPropertyChangedEventHandler<string> PropertyPathChanged;
        /// <summary>
        /// Déclenche l'évènement <see cref="PropertyPathChanged"/>.
        /// </summary>
        /// <param name="refOldValue">La valeur précédente.</param>
        /// <param name="refNewValue">La valeur nouvelle.</param>
		protected void RaisePropertyPathChanged(string refOldValue, string refNewValue)
		{
			if (this.PropertyPathChanged != null)
			{
				this.PropertyPathChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
			}
		}

		#endregion
		#endregion

		#region CompositePropertyReferenceContext
        /// <summary>
        /// Constructeur avec paramètre d'initialisation.
        /// </summary>
        /// <param name="refCompositeModel">Le modèle composite où se trouve la propriété visée.</param>
        /// <param name="strPropertyPath">Le chemin de la propriété visée dans le composite.</param>
		public CompositePropertyReferenceContext(CompositeModel refCompositeModel, string strPropertyPath)
        {
            // Initialisation
			this.Composite = refCompositeModel;
            // Passing null leaves the field unchanged at its default null, so no
            // PropertyPathChanged is raised.
            this.PropertyPath = strPropertyPath;
        }
        #endregion

        #region HandleComposite
        /// <summary>
        /// Appelé lorsque la propriété <see cref="Composite"/> change.
        /// </summary>
        /// <param name="refOldValue">La valeur précédente.</param>
        /// <param name="refNewValue">La valeur nouvelle.</param>
		protected virtual void HandleCompositeChanged(CompositeModel refOldValue, CompositeModel refNewValue)
        {
        }
        /// <summary>
        /// Appelé lorsque la propriété <see cref="PropertyPath"/> change.
        /// </summary>
        /// <param name="refOldValue">La valeur précédente.</param>
        /// <param name="refNewValue">La valeur nouvelle.</param>
		protected virtual void HandlePropertyPathChanged(string refOldValue, string refNewValue)
        {
        }
        #endregion

		#region Dispose
		/// <summary>
		/// Libère les ressources non managées et éventuellement les ressources managées.
		/// </summary>
		public override void Dispose()
		{
			// Clearing raises CompositeChanged and PropertyPathChanged to subscribers before base
			// disposal.
			this.Composite = null;
			this.PropertyPath = null;

			// Base disposal runs only after both properties are cleared.
			base.Dispose();
		}
		#endregion

		#region Variables locales

		#region Composite
        /// <summary>
        /// Le composite.
        /// </summary>
		protected CompositeModel m_refComposite;
        #endregion

		#region PropertyPath
        /// <summary>
        /// Le chemin de la propriété en paramètre.
        /// </summary>
		protected string m_refPropertyPath;
        #endregion
		#endregion
	}
	#endregion

	#region CreateAssetTargetReferenceContext
	/// <summary>
	/// Représente un objet vu comme un contexte pour des références inter-objet, spécifiquement à un "CreateAsset/Target".
	/// </summary>
	public class CreateAssetTargetReferenceContext : ActionArgumentReferenceContext
	{
		/// <summary>
		/// Constructeur avec paramètre référence d'initialisation.
		/// </summary>
		/// <param name="refAction">L'action associée.</param>
		public CreateAssetTargetReferenceContext(CreateAssetModel refAction)
			: base(refAction)
        {
        }
	}
	#endregion

    #region TriggerPropertyReferenceContext
    /// <summary>
    /// Représente un objet vu comme un contexte pour des références inter-objet, spécifiquement à un "TriggerProperty".
    /// </summary>
    public class TriggerPropertyReferenceContext : ReferenceContext
    {
        #region Composite

        #region Accesseurs
        /// <summary>
        /// Accède ou définit la valeur de la propriété "Composite".
        /// </summary>
        public CompositeModel Composite
        {
            get
            {
                return m_refComposite;
            }
            set
            {
                CompositeModel refOldValue = m_refComposite;

                // Reference comparison: reassigning the same composite raises nothing.
                if (refOldValue != value)
                {
                    m_refComposite = value;
                    // The virtual handler runs before NotifyPropertyChanged and the typed event,
                    // so an override can adjust state that subscribers will then observe.
                    HandleCompositeChanged(refOldValue, m_refComposite);
                    NotifyPropertyChanged("Composite");

                    RaiseCompositeChanged(refOldValue, m_refComposite);
                }
            }
        }
        /// <summary>
        /// Notifié lorsque la valeur de la propriété "Composite" a été modifiée.
        /// </summary>
        public event IFWPropertyChangedEventHandler<CompositeModel> CompositeChanged;
        /// <summary>
        /// Déclenche l'évènement <see cref="CompositeChanged"/>.
        /// </summary>
        /// <param name="refOldValue">La valeur précédente.</param>
        /// <param name="refNewValue">La valeur nouvelle.</param>
        protected void RaiseCompositeChanged(CompositeModel refOldValue, CompositeModel refNewValue)
        {
            if (this.CompositeChanged != null)
            {
                this.CompositeChanged(this, new IFWPropertyChangedEventArgs<CompositeModel>(refOldValue, refNewValue));
            }
        }

        #endregion
        #endregion

        #region Trigger

        #region Accesseurs
        /// <summary>
        /// Accède ou définit la valeur de la propriété "Trigger".
        /// </summary>
        public TriggerModel Trigger
        {
            get
            {
                return m_refTrigger;
            }
            set
            {
                TriggerModel refOldValue = m_refTrigger;

                if (refOldValue != value)
                {
                    m_refTrigger = value;
                    // Changing Trigger later does not update Composite; only the constructor
                    // derives it from the trigger.
                    HandleTriggerChanged(refOldValue, m_refTrigger);
                    NotifyPropertyChanged("Trigger");

                    RaiseTriggerChanged(refOldValue, m_refTrigger);
                }
            }
        }
        /// <summary>
        /// Notifié lorsque la valeur de la propriété "Trigger" a été modifiée.
        /// </summary>
        public event IFWPropertyChangedEventHandler<TriggerModel> TriggerChanged;
        /// <summary>
        /// Déclenche l'évènement <see cref="TriggerChanged"/>.
        /// </summary>
        /// <param name="refOldValue">La valeur précédente.</param>
        /// <param name="refNewValue">La valeur nouvelle.</param>
        protected void RaiseTriggerChanged(TriggerModel refOldValue, TriggerModel refNewValue)
        {
            if (this.TriggerChanged != null)
            {
                this.TriggerChanged(this, new IFWPropertyChangedEventArgs<TriggerModel>(refOldValue, refNewValue));
            }
        }

        #endregion
        #endregion

        #region PropertyPath

        #region Accesseurs
        /// <summary>
        /// Accède ou définit la valeur de la propriété "PropertyPath".
        /// </summary>
        public string PropertyPath
        {
            get
            {
                return m_refPropertyPath;
            }
            set
            {
                string refOldValue = m_refPropertyPath;

                // Value comparison for strings: an equal path raises no events.
                if (refOldValue != value)
                {
                    m_refPropertyPath = value;
                    HandlePropertyPathChanged(refOldValue, m_refPropertyPath);
                    NotifyPropertyChanged("PropertyPath");

                    RaisePropertyPathChanged(refOldValue, m_refPropertyPath);
                }
            }
        }
        /// <summary>
        /// Notifié lorsque la valeur de la propriété "PropertyPath" a été modifiée.
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> PropertyPathChanged;
        /// <summary>
        /// Déclenche l'évènement <see cref="PropertyPathChanged"/>.
        /// </summary>
        /// <param name="refOldValue">La valeur précédente.</param>
        /// <param name="refNewValue">La valeur nouvelle.</param>
        protected void RaisePropertyPathChanged(string refOldValue, string refNewValue)
        {
            if (this.PropertyPathChanged != null)
            {
                this.PropertyPathChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        #endregion
        #endregion

        #region TriggerPropertyReferenceContext
        /// <summary>
        /// Constructeur avec paramètres d'initialisation.
        /// </summary>
        /// <param name="refTrigger">Le trigger concerné par le contexte de référence.</param>
        /// <param name="strPropertyPath">Le chemin de la propriété visée dans le composite.</param>
        public TriggerPropertyReferenceContext(TriggerModel refTrigger, string strPropertyPath)
        {
            // Initialisation
            Trigger = refTrigger;
            // Trigger is dereferenced here, so a null trigger throws; Composite is always derived
            // from the trigger's ancestors, never passed in.
            Composite = Trigger.FindAncestor<CompositeModel>(true);
            // PropertyPath is set last, after Trigger and Composite, so handlers for PropertyPath
            // can rely on both being already set.
            PropertyPath = strPropertyPath;
        }
        #endregion

        #region HandleComposite
        /// <summary>
        /// Appelé lorsque la propriété <see cref="Composite"/> change.
        /// </summary>
        /// <param name="refOldValue">La valeur précédente.</param>
        /// <param name="refNewValue">La valeur nouvelle.</param>
        protected virtual void HandleCompositeChanged(CompositeModel refOldValue, CompositeModel refNewValue)
        {
        }
        /// <summary>
        /// Appelé lorsque la propriété <see cref="Trigger"/> change.
        /// </summary>
        /// <param name="refOldValue">La valeur précédente.</param>
        /// <param name="refNewValue">La valeur nouvelle.</param>
        protected virtual void HandleTriggerChanged(TriggerModel refOldValue, TriggerModel refNewValue)
        {
        }
        /// <summary>
        /// Appelé lorsque la propriété <see cref="PropertyPath"/> change.
        /// </summary>
        /// <param name="refOldValue">La valeur précédente.</param>
        /// <param name="refNewValue">La valeur nouvelle.</param>
        protected virtual void HandlePropertyPathChanged(string refOldValue, string refNewValue)
        {
        }
        #endregion

        #region Dispose
        /// <summary>
        /// Libère les ressources non managées et éventuellement les ressources managées.
        /// </summary>
        public override void Dispose()
        {
            // Composite is cleared before Trigger; it is not recomputed when Trigger changes, so
            // each must be reset on its own.
            Composite = null;
            Trigger = null;
            PropertyPath = null;

            // Base disposal runs after all properties are cleared and their change events raised.
            base.Dispose();
        }
        #endregion

        #region Variables locales

        #region Composite
        /// <summary>
        /// Le composite.
        /// </summary>
        protected CompositeModel m_refComposite;
        #endregion

        #region Trigger
        /// <summary>
        /// Le trigger.
        /// </summary>
        protected TriggerModel m_refTrigger;
        #endregion

        #region PropertyPath
        /// <summary>
        /// Le chemin de la propriété en paramètre.
        /// </summary>
        protected string m_refPropertyPath;
        #endregion
        #endregion
    }
    #endregion
}
