using SellaNex.Assets.Assets;
using SellaNex.Assets.DomainComponents;
using SellaNex.Assets.Medias.DomainComponents;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Helpers;
using SellaNex.Helpers.MediaInfos;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.SystemCore;
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// Éditeur pour un argument de type <see cref="TimeSpan"/> avec une valeur de range.
    /// </summary>
    /// 
    public class RangeTimeSpanActionArgumentEditor : DefaultActionArgumentEditor
    {
        #region Constructors

        /// <summary>
        /// Constructeur par défaut.
        /// </summary>
        /// <param name="refServicesLocator">Service locator.</param>
        /// <param name="refDesignActionArgument">Argument associé.</param>
        /// <remarks>
        /// Appelle le constructeur de la classe de base <see cref="DefaultActionArgumentEditor.DefaultActionArgumentEditor"/>
        /// puis s'enregistre sur les changements du video de l'asset parent (si il y en a un) afin de pouvoir mettre à jour
        /// la durée de la vidéo liée à ce modificateur.
        /// </remarks>
        public RangeTimeSpanActionArgumentEditor(IIFWServicesLocator refServicesLocator, DesignActionArgumentVM refDesignActionArgument) :
         base(refServicesLocator, refDesignActionArgument)
        {
            // S'enregistre sur le changement du Video dans l'asset parent (si il y en a un)

            if (refDesignActionArgument.Owner != null && refDesignActionArgument.Owner.OwnerModel != null)
            {
                CompositeModel refParentModel = refDesignActionArgument.Owner.OwnerModel;
                IDesignCompositeManager refDesignCompositeManager = base.ServicesLocator.Resolve<IDesignCompositeManager>();
                DesignLocalCompositeDefinitionVM refParentDesignComposite = refDesignCompositeManager.GetDesignCompositeDefinition(refParentModel, "RTSTAE_Ctor");

                if (refParentDesignComposite != null)
                {
                    OwnerAsset = refParentDesignComposite.RuntimeInstanceId as IFWAssetVM;

                    refParentDesignComposite.RemoveReference("RTSTAE_Ctor");
                }
            }
        }

        #endregion Constructors

        #region Attributes

        /// <summary>
        /// Durée de la vidéo liée au modificateur.
        /// </summary>
        protected TimeSpan m_refMaxValue = TimeSpan.MaxValue;

        /// <summary>
        /// Video associé à ce modificateur.
        /// </summary>
        protected IFWVideoDCVM m_refVideo;

        /// <summary>
        /// Asset parent de ce modificateur.
        /// </summary>
        protected IFWAssetVM m_refOwnerAsset;

        #endregion Attributes

        #region Properties & events
        //Scopes: Instance Members
        ///<summary>
        ///La durée maximum de la valeur du modificateur (la durée de la vidéo liée au modificateur).
        ///</summary>
        [SuppressMessage("Microsoft.Usage", "CA1811:AvoidUncalledPrivateCode", Justification = "Generated code will be tested")]        public TimeSpan MaxValue
        {
            get
            {
                return this.m_refMaxValue;
            }
            set
            {
                TimeSpan refOldValue = this.m_refMaxValue;
                if (this.ValidateMaxValueChange(refOldValue, value))
                {
                    this.m_refMaxValue = value;
                    this.HandleMaxValueChanged(refOldValue, this.m_refMaxValue);
                    this.NotifyPropertyChanged("MaxValue");
                    this.RaiseMaxValueChanged(refOldValue, this.m_refMaxValue);
                }
            }
        }
        private IFWPropertyChangedEventHandler<TimeSpan> MaxValueChanged_Event;
        ///<summary>
        ///Evenement générique déclenché lorsque la valeur de la propriété [MaxValue] change.
        ///</summary>
        public event IFWPropertyChangedEventHandler<TimeSpan> MaxValueChanged
        {
            add
            {
                IFWPropertyChangedEventHandler<TimeSpan> refEventHandler = this.MaxValueChanged_Event;
                IFWPropertyChangedEventHandler<TimeSpan> refExpectedEventHandler;
                do
                {
                    refExpectedEventHandler = refEventHandler;
                    IFWPropertyChangedEventHandler<TimeSpan> refNewEventHandler = (IFWPropertyChangedEventHandler<TimeSpan>)System.Delegate.Combine(refExpectedEventHandler, value);
                    refEventHandler = System.Threading.Interlocked.CompareExchange(ref this.MaxValueChanged_Event, refNewEventHandler, refExpectedEventHandler);
                }
                while (refEventHandler != (object)refExpectedEventHandler);
            }
            remove
            {
                IFWPropertyChangedEventHandler<TimeSpan> refEventHandler = this.MaxValueChanged_Event;
                IFWPropertyChangedEventHandler<TimeSpan> refExpectedEventHandler;
                do
                {
                    refExpectedEventHandler = refEventHandler;
                    IFWPropertyChangedEventHandler<TimeSpan> refNewEventHandler = (IFWPropertyChangedEventHandler<TimeSpan>)System.Delegate.Remove(refExpectedEventHandler, value);
                    refEventHandler = System.Threading.Interlocked.CompareExchange(ref this.MaxValueChanged_Event, refNewEventHandler, refExpectedEventHandler);
                }
                while (refEventHandler != (object)refExpectedEventHandler);
            }
        }
        /// <summary>
        /// Notifie que la valeur de la propriété [MaxValue] a changé.
        /// </summary>
        [GeneratedCode("IFW Code Generator", "4.2.42.6")]
        protected void RaiseMaxValueChanged(TimeSpan refOldValue, TimeSpan refNewValue)
        {
            if (this.MaxValueChanged_Event != null)
                this.MaxValueChanged_Event(this, new IFWPropertyChangedEventArgs<TimeSpan>(refOldValue, refNewValue));
        }
        ///<summary>
        /// Vérifie que le changement de valeur de la propriété [MaxValue] est autorisé.
        ///</summary>
        protected virtual bool ValidateMaxValueChange(TimeSpan refOldValue, TimeSpan refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        ///<summary>
        /// Traite les conséquences du changement de valeur de la propriété [MaxValue].
        ///</summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validateargumentsofpublicmethods", Justification = "Generated code will be tested")]        protected virtual void HandleMaxValueChanged(TimeSpan refOldValue, TimeSpan refNewValue)
        {
        }

        ///<summary>
        ///Le video associé à ce modificateur.
        ///</summary>
        [SuppressMessage("Microsoft.Usage", "CA1811:AvoidUncalledPrivateCode", Justification = "Generated code will be tested")]        public IFWVideoDCVM Video
        {
            get
            {
                return this.m_refVideo;
            }
            set
            {
                IFWVideoDCVM refOldValue = this.m_refVideo;
                if (this.ValidateVideoChange(refOldValue, value))
                {
                    this.m_refVideo = value;
                    this.HandleVideoChanged(refOldValue, this.m_refVideo);
                    this.NotifyPropertyChanged("Video");
                    this.RaiseVideoChanged(refOldValue, this.m_refVideo);
                }
            }
        }
        private IFWPropertyChangedEventHandler<IFWVideoDCVM> VideoChanged_Event;
        ///<summary>
        ///Evenement générique déclenché lorsque la valeur de la propriété [Video] change.
        ///</summary>
        public event IFWPropertyChangedEventHandler<IFWVideoDCVM> VideoChanged
        {
            add
            {
                IFWPropertyChangedEventHandler<IFWVideoDCVM> refEventHandler = this.VideoChanged_Event;
                IFWPropertyChangedEventHandler<IFWVideoDCVM> refExpectedEventHandler;
                do
                {
                    refExpectedEventHandler = refEventHandler;
                    IFWPropertyChangedEventHandler<IFWVideoDCVM> refNewEventHandler = (IFWPropertyChangedEventHandler<IFWVideoDCVM>)System.Delegate.Combine(refExpectedEventHandler, value);
                    refEventHandler = System.Threading.Interlocked.CompareExchange(ref this.VideoChanged_Event, refNewEventHandler, refExpectedEventHandler);
                }
                while (refEventHandler != (object)refExpectedEventHandler);
            }
            remove
            {
                IFWPropertyChangedEventHandler<IFWVideoDCVM> refEventHandler = this.VideoChanged_Event;
                IFWPropertyChangedEventHandler<IFWVideoDCVM> refExpectedEventHandler;
                do
                {
                    refExpectedEventHandler = refEventHandler;
                    IFWPropertyChangedEventHandler<IFWVideoDCVM> refNewEventHandler = (IFWPropertyChangedEventHandler<IFWVideoDCVM>)System.Delegate.Remove(refExpectedEventHandler, value);
                    refEventHandler = System.Threading.Interlocked.CompareExchange(ref this.VideoChanged_Event, refNewEventHandler, refExpectedEventHandler);
                }
                while (refEventHandler != (object)refExpectedEventHandler);
            }
        }
        /// <summary>
        /// Notifie que la valeur de la propriété [Video] a changé.
        /// </summary>
        [GeneratedCode("IFW Code Generator", "4.2.42.6")]
        protected void RaiseVideoChanged(IFWVideoDCVM refOldValue, IFWVideoDCVM refNewValue)
        {
            if (this.VideoChanged_Event != null)
                this.VideoChanged_Event(this, new IFWPropertyChangedEventArgs<IFWVideoDCVM>(refOldValue, refNewValue));
        }
        ///<summary>
        /// Vérifie que le changement de valeur de la propriété [Video] est autorisé.
        ///</summary>
        protected virtual bool ValidateVideoChange(IFWVideoDCVM refOldValue, IFWVideoDCVM refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        ///<summary>
        /// Traite les conséquences du changement de valeur de la propriété [Video].
        ///</summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validateargumentsofpublicmethods", Justification = "Generated code will be tested")]        protected virtual void HandleVideoChanged(IFWVideoDCVM refOldValue, IFWVideoDCVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.SourceChanged -= this.OnVideoSourceChanged;
                refOldValue.RemoveReference("DTSAAEd_V");
            }

            if (refNewValue != null)
            {
                refNewValue.AddReference("DTSAAEd_V");
                refNewValue.SourceChanged += this.OnVideoSourceChanged;
            }

            this.UpdateMaxValue(refNewValue);
        }

        ///<summary>
        ///L'asset parent de ce modificateur.
        ///</summary>
        [SuppressMessage("Microsoft.Usage", "CA1811:AvoidUncalledPrivateCode", Justification = "Generated code will be tested")]        public IFWAssetVM OwnerAsset
        {
            get
            {
                return this.m_refOwnerAsset;
            }
            set
            {
                IFWAssetVM refOldValue = this.m_refOwnerAsset;
                if (this.ValidateOwnerAssetChange(refOldValue, value))
                {
                    this.m_refOwnerAsset = value;
                    this.HandleOwnerAssetChanged(refOldValue, this.m_refOwnerAsset);
                    this.NotifyPropertyChanged("OwnerAsset");
                    this.RaiseOwnerAssetChanged(refOldValue, this.m_refOwnerAsset);
                }
            }
        }
        private IFWPropertyChangedEventHandler<IFWAssetVM> OwnerAssetChanged_Event;
        ///<summary>
        ///Evenement générique déclenché lorsque la valeur de la propriété [OwnerAsset] change.
        ///</summary>
        public event IFWPropertyChangedEventHandler<IFWAssetVM> OwnerAssetChanged
        {
            add
            {
                IFWPropertyChangedEventHandler<IFWAssetVM> refEventHandler = this.OwnerAssetChanged_Event;
                IFWPropertyChangedEventHandler<IFWAssetVM> refExpectedEventHandler;
                do
                {
                    refExpectedEventHandler = refEventHandler;
                    IFWPropertyChangedEventHandler<IFWAssetVM> refNewEventHandler = (IFWPropertyChangedEventHandler<IFWAssetVM>)System.Delegate.Combine(refExpectedEventHandler, value);
                    refEventHandler = System.Threading.Interlocked.CompareExchange(ref this.OwnerAssetChanged_Event, refNewEventHandler, refExpectedEventHandler);
                }
                while (refEventHandler != (object)refExpectedEventHandler);
            }
            remove
            {
                IFWPropertyChangedEventHandler<IFWAssetVM> refEventHandler = this.OwnerAssetChanged_Event;
                IFWPropertyChangedEventHandler<IFWAssetVM> refExpectedEventHandler;
                do
                {
                    refExpectedEventHandler = refEventHandler;
                    IFWPropertyChangedEventHandler<IFWAssetVM> refNewEventHandler = (IFWPropertyChangedEventHandler<IFWAssetVM>)System.Delegate.Remove(refExpectedEventHandler, value);
                    refEventHandler = System.Threading.Interlocked.CompareExchange(ref this.OwnerAssetChanged_Event, refNewEventHandler, refExpectedEventHandler);
                }
                while (refEventHandler != (object)refExpectedEventHandler);
            }
        }
        /// <summary>
        /// Notifie que la valeur de la propriété [OwnerAsset] a changé.
        /// </summary>
        [GeneratedCode("IFW Code Generator", "4.2.42.6")]
        protected void RaiseOwnerAssetChanged(IFWAssetVM refOldValue, IFWAssetVM refNewValue)
        {
            if (this.OwnerAssetChanged_Event != null)
                this.OwnerAssetChanged_Event(this, new IFWPropertyChangedEventArgs<IFWAssetVM>(refOldValue, refNewValue));
        }
        ///<summary>
        /// Vérifie que le changement de valeur de la propriété [OwnerAsset] est autorisé.
        ///</summary>
        protected virtual bool ValidateOwnerAssetChange(IFWAssetVM refOldValue, IFWAssetVM refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        ///<summary>
        /// Traite les conséquences du changement de valeur de la propriété [OwnerAsset].
        ///</summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validateargumentsofpublicmethods", Justification = "Generated code will be tested")]        protected virtual void HandleOwnerAssetChanged(IFWAssetVM refOldValue, IFWAssetVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.DomainComponentChanged -= this.OnDomainComponentChanged;
                refOldValue.RemoveReference(null);
            }
            if (refNewValue != null)
            {
                refNewValue.AddReference(null);
                IFWVideoDCVM refVideo = refNewValue.DomainComponent as IFWVideoDCVM;
                this.Video = refVideo;
                refNewValue.DomainComponentChanged += this.OnDomainComponentChanged;
            }
        }
        #endregion Properties & events

        #region Handlers

        /// <summary>
        /// Invoqué lorsque l'asset parent de ce modificateur change.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Event args.</param>
        private void OnDomainComponentChanged(object sender, IFWPropertyChangedEventArgs<IFWDomainComponentVM> args)
        {
            this.Video = args.NewValue as IFWVideoDCVM;
        }

        /// <summary>
        /// Invoqué lorsque la source du média change.
        /// </summary>
        /// <param name="refSource">Source.</param>
        /// <param name="refArgs">Args.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validateargumentsofpublicmethods", Justification = "Generated code will be tested")]        private void OnVideoSourceChanged(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            // Met à jour la durée maximale de ce modificateur

            this.UpdateMaxValue(this.Video);
        }

        /// <summary>
        /// Met à jour la valeur de le propriété <see cref="MaxValue"/> en permettant au modificateur de récupérer la durée de la vidéo liée au modificateur.
        /// </summary>
        /// <param name="video">Video.</param>
        /// <remarks>
        /// Si le paramètre <paramref name="video"/> ne possède pas de source, ou possède une source non trouvée,
        /// la durée maximale <see cref="MaxValue"/> est mise à <see cref="TimeSpan.MaxValue"/>.
        /// </remarks>
        private void UpdateMaxValue(IFWVideoDCVM video)
        {
            if (video != null && video.Source != null)
            {
                try
                {
                    // Construction du chemin vers le média
                    Uri mediaUri = video.Source;

                    // Récupération des informations du média
                    Action<IFWVideoInfos> loadedCallback = (IFWVideoInfos infos) =>
                    {
                        if (infos != null && ReferenceEquals(this.m_refVideo, video) && object.Equals(video.Source, mediaUri))
                        {
                            // Mise à jour de la durée du média
                            this.MaxValue = infos.Duration;
                        }
                    };
                    IFWMediaHelper.GetVideoInfos(mediaUri, loadedCallback, true);
                    return;
                }
                catch (Exception)
                {
                    IFWLoggerHelper.WriteDebugEntry(null, "Unable to get duration of the video '" + video.Source + "'.", IFWLogPriority.Low);
                }
            }

            // Si la durée n'a pas pu être récupérée, le modificateur devient invalide, donc la valeur est mise à MaxValue
            this.MaxValue = TimeSpan.MaxValue;
        }

        #endregion Handlers

        #region Methods

        /// <summary>
        /// Nettoyage des resources.
        /// </summary>
        public override void Dispose()
        {
            this.Video = null;
            this.OwnerAsset = null;

            base.Dispose();
        }

        #endregion Methods
    }
}
