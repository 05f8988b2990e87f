using System;
using System.Linq;
using System.Windows.Media.Media3D;
using SellaNex.Assets.Medias.AssetViews;
using SellaNex.Assets.Controller3D;
using SellaNex.Assets.Controls;
using SellaNex.Assets.Common;
using SellaNex.Assets.Infos;
using SellaNex.Assets.Visuals;
using SellaNex.Assets.Services;

using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;

namespace SellaNex.Assets.Containers.ContainerControls
{
    /// <summary>
    /// Vue permettant de contenir d'autres vues.
    /// Si la vue fille contient un IIFWContainableVisualHost, la vue chargée est le RootVisual du IIFWContainableVisualHost.
    /// </summary>
    public class IFWAbstractContainer3DControl<T>    :
        IFWViewControl3D<T>,
        IIFWContainerControl
        where T : IFWContainerVM
    {
        /// <summary>
        /// Champ contenant le contenu de l'instance.
        /// </summary>
        protected IFWContainerVM m_refContainerInterface;

        /// <summary>
        /// Accède au contenu de l'instance.
        /// </summary>
        public IFWContainerVM ContainerInterface
        {
            get { return m_refContainerInterface; }
            set
            {
                IFWContainerVM refOldValue = m_refContainerInterface;
                if (!object.ReferenceEquals(m_refContainerInterface, value))
                {
                    // The field is updated before the handler and the event run, so both see the
                    // new value; reassigning the same reference does nothing.
                    m_refContainerInterface = value;
                    this.HandleContainerInterfaceChanged(refOldValue, m_refContainerInterface);
                    this.RaiseContainerInterfaceChanged(refOldValue, m_refContainerInterface);
                }
            }
        }

        /// <summary>
        /// Evènement indiquant que le contenu de l'instance a changé.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWContainerVM> ContainerInterfaceChanged;

        /// <summary>
        /// Lance l'évènement ContainerInterfaceChanged.
        /// </summary>
        protected void RaiseContainerInterfaceChanged(IFWContainerVM refOldValue, IFWContainerVM refNewValue)
        {
            if (this.ContainerInterfaceChanged != null)
            {
                this.ContainerInterfaceChanged(this, new IFWPropertyChangedEventArgs<IFWContainerVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Champ contenant la vue fille de l'instance.
        /// </summary>
        protected IIFWViewControl m_refNestedViewControl;

        /// <summary>
        /// Accède à la vue fille de l'instance.
        /// </summary>
        public IIFWViewControl NestedViewControl
        {
            get { return m_refNestedViewControl; }
            set
            {
                IIFWViewControl refOldValue = m_refNestedViewControl;
                if (!object.ReferenceEquals(m_refNestedViewControl, value))
                {
                    // The event is raised before HandleNestedViewControlChanged, so listeners see
                    // the new control before it is attached to the model.
                    m_refNestedViewControl = value;
                    this.RaiseNestedViewControlChanged(refOldValue, m_refNestedViewControl);
                    this.HandleNestedViewControlChanged(refOldValue, m_refNestedViewControl);
                }
            }
        }

        /// <summary>
        /// Evènement indiquant que la vue fille de l'instance a changé.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IIFWViewControl> NestedViewControlChanged;

        /// <summary>
        /// Lance l'évènement NestedViewControlChanged.
        /// </summary>
        protected void RaiseNestedViewControlChanged(IIFWViewControl refOldValue, IIFWViewControl refNewValue)
        {
            if (this.NestedViewControlChanged != null)
            {
                this.NestedViewControlChanged(this, new IFWPropertyChangedEventArgs<IIFWViewControl>(refOldValue, refNewValue));
            }
        }

        #region IIFWVisualHost Members

        /// <summary>
        /// Champ contenant le rootvisual de la vue fille de l'instance si celle-ci est une instance de IFWContainableVisualHost.
        /// </summary>
        protected IFWVisualVM m_refVisualHostRootVisual;

        /// <summary>
        /// Accède au rootvisual de la vue fille de l'instance si celle-ci est une instance de IFWContainableVisualHost.
        /// </summary>
        public IFWVisualVM VisualHostRootVisual
        {
            get { return this.m_refVisualHostRootVisual; }
            set
            {
                IFWVisualVM refOldValue = m_refVisualHostRootVisual;
                if (!object.ReferenceEquals(m_refVisualHostRootVisual, value))
                {
                    m_refVisualHostRootVisual = value;
                    this.RaiseVisualHostRootVisualChanged(refOldValue, m_refVisualHostRootVisual);
                    this.HandleVisualHostRootVisualChanged(refOldValue, m_refVisualHostRootVisual);
                }
            }
        }

        /// <summary>
        /// Evènement indiquant que le rootvisual de la vue fille de l'instance a changé.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWVisualVM> VisualHostRootVisualChanged;

        /// <summary>
        /// Lance l'évènement VisualHostRootVisualChanged.
        /// </summary>
        protected void RaiseVisualHostRootVisualChanged(IFWVisualVM refOldValue, IFWVisualVM refNewValue)
        {
            if (this.VisualHostRootVisualChanged != null)
            {
                this.VisualHostRootVisualChanged(this, new IFWPropertyChangedEventArgs<IFWVisualVM>(refOldValue, refNewValue));
            }
        }
        #endregion

        /// <summary>
        /// Champ contenant le modèle portant la visibilité de la vue fille.
        /// </summary>
        protected ModelVisual3D m_refVisibilityModel;

        #region IIFWContainerControl Members
        /// <summary>
        /// Champ contenant la visibilité de l'instance.
        /// </summary>
        protected bool m_refIsVisible = true;

        /// <summary>
        /// Accède à la visibilité de l'instance.
        /// </summary>
        public bool IsVisible
        {
            get { return m_refIsVisible; }
            set
            {
                bool refOldValue = m_refIsVisible;
                if (m_refIsVisible != value)
                {
                    m_refIsVisible = value;
                    this.HandleIsVisibleChanged(refOldValue, m_refIsVisible);
                    this.RaiseIsVisibleChanged(refOldValue, m_refIsVisible);
                }
            }
        }

        /// <summary>
        /// Evènement indiquant que la visibilité a changé.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsVisibleChanged;

        /// <summary>
        /// Lance l'évènement IsVisibleChanged.
        /// </summary>
        protected void RaiseIsVisibleChanged(bool refOldValue, bool refNewValue)
        {
            if (this.IsVisibleChanged != null)
            {
                this.IsVisibleChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        #endregion       

        /// <summary>
        /// Exécute :
        /// + Appel du constructeur de la version la plus proche disponible.
        /// </summary>
        public IFWAbstractContainer3DControl()
            : base()
        {
        }

        /// <summary>
        /// Exécute :
        /// + Mise à jour de NestedViewControl.
        /// </summary>
        protected void OnNestedViewChanged(object sender, IFWPropertyChangedEventArgs<IFWAbstractContainableViewVM> args)
        {
            // Clearing first releases the old control before subscriptions move to the new view.
            // The final check then rebuilds only if setting VisualHostRootVisual did not already
            // do it.
            this.NestedViewControl = null;
            if (args.OldValue != null)
            {
                if (args.OldValue != null && args.OldValue is IIFWRendererSelectorView)
                    (args.OldValue as IIFWRendererSelectorView).SelectedRendererChanged -= OnSelectedRendererChanged;

                if (args.OldValue is IIFWContainableVisualHost)
                {
                    this.VisualHostRootVisual = null;
                    (args.OldValue as IIFWContainableVisualHost).RootVisualChanged -= OnVisualHostRootVisualChanged;
                }
            }
            if (args.NewValue != null)
            {
                if (args.NewValue != null && args.NewValue is IIFWRendererSelectorView)
                    (args.NewValue as IIFWRendererSelectorView).SelectedRendererChanged += OnSelectedRendererChanged;

                if (args.NewValue is IIFWContainableVisualHost)
                {
                    (args.NewValue as IIFWContainableVisualHost).RootVisualChanged += this.OnVisualHostRootVisualChanged;
                    // Setting the root visual calls HandleVisualHostRootVisualChanged, which
                    // already rebuilds the nested control; the null check below avoids building it
                    // twice.
                    this.VisualHostRootVisual = (args.NewValue as IIFWContainableVisualHost).RootVisual;
                }
            }
            // Also covers a new view that is not a visual host, and a null new view, where
            // UpdateNestedViewControl leaves the control null.
            if (this.NestedViewControl == null)
                this.UpdateNestedViewControl();
        }

        /// <summary>
        /// Exécute :
        /// + Mise à jour de VisualHostRootVisual.
        /// </summary>
        protected void OnVisualHostRootVisualChanged(object sender, IFWPropertyChangedEventArgs<IFWVisualVM> args)
        {
            this.VisualHostRootVisual = args.NewValue;
        }

        /// <summary>
        /// Exécute :
        /// + Mise à jour de NestedViewControl.
        /// </summary>
        protected void OnVisualHostRootVisualViewChanged(object sender, IFWPropertyChangedEventArgs<IFWAbstractViewVM> args)
        {
            if (args.OldValue != null && args.OldValue is IIFWRendererSelectorView)
                (args.OldValue as IIFWRendererSelectorView).SelectedRendererChanged -= OnSelectedRendererChanged;
            if (args.NewValue != null && args.NewValue is IIFWRendererSelectorView)
                (args.NewValue as IIFWRendererSelectorView).SelectedRendererChanged += OnSelectedRendererChanged;

            // A new view on the root visual may select a different renderer or type, so the nested
            // control is rebuilt from scratch.
            this.NestedViewControl = null;
            this.UpdateNestedViewControl();
        }

        protected void OnSelectedRendererChanged(object sender, IFWPropertyChangedEventArgs<string> args)
        {
            // A renderer change needs a different control type, so the current control is released
            // and a new one created.
            this.NestedViewControl = null;
            this.UpdateNestedViewControl();
        }

        /// <summary>
        /// Exécute :
        /// + Mise à jour de IsVisible.
        /// </summary>
        protected void OnTypedInterfaceIsVisibleChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            this.UpdateIsVisible();
        }

        /// <summary>
        /// Detect services locator changes.
        /// </summary>
        protected virtual void OnServicesLocatorChanged(IIFWServicesLocator oldServicesLocator, IIFWServicesLocator newServicesLocator)
        {

        }

        /// <summary>
        /// Exécute :
        /// + Mise à jour de ContainerInterface.
        /// </summary>
        protected virtual void OnInterfaceChanged(IFWAbstractViewVM refOldValue, IFWAbstractViewVM refNewValue)
        {
            // Anything that is not a container model sets ContainerInterface to null, which
            // releases the reference held on the previous one.
            this.ContainerInterface = refNewValue as IFWContainerVM;
        }

        /// <summary>
        /// Exécute :
        /// + Mise à jour du cycle de vie des interfaces.
        /// </summary>
        protected virtual void HandleContainerInterfaceChanged(IFWContainerVM refOldValue, IFWContainerVM refNewValue)
        {
            // Keeps the reference count balanced: every interface held through ContainerInterface
            // gets one AddReference and one matching RemoveReference.
            if (refOldValue != null)
            {
                refOldValue.RemoveReference();
            }
            if (refNewValue != null)
            {
                refNewValue.AddReference();
            }
        }


        /// <summary>
        /// Exécute :
        /// + Appel implementation de base.
        /// + Mise à jour de NestedViewControl.
        /// + Mise à jour du cycle de vie des interfaces.
        /// </summary>
        protected override void HandleTypedInterfaceChanged(T refOldValue, T refNewValue)
        {
            // Teardown runs in reverse of setup: the nested control is dropped and the children
            // cleared before unsubscribing, and the reference is released last.
            base.HandleTypedInterfaceChanged(refOldValue, refNewValue);
            if (refOldValue != null)
            {
                this.NestedViewControl = null;
                this.Children.Clear();
                refOldValue.NestedViewChanged -= this.OnNestedViewChanged;
                refOldValue.IsVisibleChanged -= this.OnTypedInterfaceIsVisibleChanged;
                if (refOldValue.NestedView != null && refOldValue.NestedView is IIFWRendererSelectorView)
                    (refOldValue.NestedView as IIFWRendererSelectorView).SelectedRendererChanged -= this.OnSelectedRendererChanged;
                if (refOldValue.NestedView != null && refOldValue.NestedView is IIFWContainableVisualHost)
                {
                    (refOldValue.NestedView as IIFWContainableVisualHost).RootVisualChanged -= this.OnVisualHostRootVisualChanged;
                    this.VisualHostRootVisual = null;
                }

                refOldValue.RemoveReference();
            }
            if (refNewValue != null)
            {
                // Resetting the control here makes the later null check reflect only what setting
                // VisualHostRootVisual built.
                this.NestedViewControl = null;
                
                // The reference is taken before subscribing, so the model is held for as long as
                // this control listens to it; each AddReference is matched by RemoveReference when
                // the interface is replaced.
                refNewValue.AddReference();
                refNewValue.NestedViewChanged += this.OnNestedViewChanged;
                refNewValue.IsVisibleChanged += this.OnTypedInterfaceIsVisibleChanged;
                if (refNewValue.NestedView != null && refNewValue.NestedView is IIFWRendererSelectorView)
                    (refNewValue.NestedView as IIFWRendererSelectorView).SelectedRendererChanged += this.OnSelectedRendererChanged;
                if (refNewValue.NestedView != null && refNewValue.NestedView is IIFWContainableVisualHost)
                {
                    (refNewValue.NestedView as IIFWContainableVisualHost).RootVisualChanged += this.OnVisualHostRootVisualChanged;
                    this.VisualHostRootVisual = (refNewValue.NestedView as IIFWContainableVisualHost).RootVisual;
                }

                // If the nested view is a visual host, setting VisualHostRootVisual above has
                // already built the control.
                if (this.NestedViewControl == null)
                    this.UpdateNestedViewControl();
            }

            // Runs even when the new value is null, so a container without an interface is hidden.
            this.UpdateIsVisible();
        }

        /// <summary>
        /// Exécute :
        /// + Retrait de la précédente vue fille des enfants de la vue conteneuse.
        /// + Libération de la précédente vue fille dans le controller.
        /// + Ajout de la vue fille aux enfants de la vue conteneuse.
        /// + Mise à jour des contenu des templates de présentation de la nouvelle vue fille.
        /// </summary>
        protected virtual void HandleNestedViewControlChanged(IIFWViewControl refOldValue, IIFWViewControl refNewValue)
        {
            if (refOldValue != null)
            {
                // The model holds only the nested view's subtree, so clearing every child removes
                // the old control.
                if (this.Model != null)
                    this.Model.Children.Clear();

                if (refOldValue is IFWDynamicProjectedViewControl3D)
                {
                    (refOldValue as IFWDynamicProjectedViewControl3D).ContainerInterface = null;
                }
                else if (refOldValue is IFWStaticProjectedViewControl3D)
                {
                    (refOldValue as IFWStaticProjectedViewControl3D).ContainerInterface = null;
                }

                (refOldValue as IFWControl3D).ViewportDescription = null;                
                // The old control is handed back to the library only after its container and
                // viewport links are cut, so the library does not receive a control still tied to
                // this container.
                this.ServicesLocator.Resolve<IIFWViewControlsLibrary>().ReleaseViewControl(refOldValue);
            }
            if (refNewValue != null)
            {
                (refNewValue as IFWControl3D).PixelsPer3dUnit = this.PixelsPer3dUnit;

                if (refNewValue is IFWDynamicProjectedViewControl3D)
                {
                    (refNewValue as IFWDynamicProjectedViewControl3D).ContainerInterface = TypedInterface;
                }
                else if (refNewValue is IFWStaticProjectedViewControl3D)
                {
                    (refNewValue as IFWStaticProjectedViewControl3D).ContainerInterface = TypedInterface;
                }

                IFWControl3D viewControl = (refNewValue as IFWControl3D);
                viewControl.ViewportDescription = this.ViewportDescription;

                // With no model yet, the control is only stored; InitializeModelVisual3D adds it
                // later.
                if (this.Model != null)
                {
                    // Wrapped in its own visibility model, as in InitializeModelVisual3D, so
                    // UpdateModelVisibility applies to a control attached this way.
                    ModelVisual3D visibilityModel = new ModelVisual3D();
                    visibilityModel.Children.Add(viewControl);
                    this.Model.Children.Add(visibilityModel);
                    this.m_refVisibilityModel = visibilityModel;
                    this.UpdateModelVisibility();
                }
            }
        }

        /// <summary>
        /// Exécute :
        /// + Mise à jour du cycle de vie des interfaces.
        /// + Mise à jour de NestedViewControl.
        /// </summary>
        protected void HandleVisualHostRootVisualChanged(IFWVisualVM refOldValue, IFWVisualVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.ViewChanged -= OnVisualHostRootVisualViewChanged;
                if (refOldValue.View != null && refOldValue.View is IIFWRendererSelectorView)
                    (refOldValue.View as IIFWRendererSelectorView).SelectedRendererChanged -= OnSelectedRendererChanged;
            }
            if (refNewValue != null)
            {
                refNewValue.ViewChanged += OnVisualHostRootVisualViewChanged;
                if (refNewValue.View != null && refNewValue.View is IIFWRendererSelectorView)
                    (refNewValue.View as IIFWRendererSelectorView).SelectedRendererChanged += OnSelectedRendererChanged;
            }

            // Every change of root visual rebuilds the nested control, even when the value becomes
            // null.
            this.NestedViewControl = null;
            this.UpdateNestedViewControl();
        }

        /// <summary>
        /// Exécute :
        /// + Affichage de la vue si elle est visible.
        /// </summary>
        protected virtual void HandleIsVisibleChanged(bool refOldValue, bool refNewValue)
        {
            this.UpdateModelVisibility();
        }

        protected override void HandleViewportDescriptionChanged(ViewportDescription refOldValue, ViewportDescription refNewValue)
        {
            base.HandleViewportDescriptionChanged(refOldValue, refNewValue);

            // The old viewport is cleared before the new one is set, so the nested control sees a
            // change even if both descriptions compare equal.
            if (refOldValue != null && this.NestedViewControl != null)
            {
                (this.NestedViewControl as IFWControl3D).ViewportDescription = null;
            }

            if (refNewValue != null && this.NestedViewControl != null)
            {
                (this.NestedViewControl as IFWControl3D).ViewportDescription = refNewValue;
            }
        }

        protected override void HandlePixelsPer3dUnitChanged(double refOldValue, double refNewValue)
        {
            if (this.NestedViewControl != null)
            {
                (this.NestedViewControl as IFWControl3D).PixelsPer3dUnit = refNewValue;
            }
        }

        /// <summary>
        /// Exécute :
        /// + Creation nouvelle vue fille en fonction du type de renderer choisi dans le preference manager.
        /// + Ajout de la nouvelle vue fille à la collection ChildrenCollection.
        /// + Déclenche l'évènement NestedViewControlChanged.
        /// </summary>
        protected void UpdateNestedViewControl()
        {
            IIFWViewControl nextViewControl = null;            
            if (this.TypedInterface != null)
            {
                if (this.TypedInterface.NestedView != null)
                {
                    IFWAbstractContainableViewVM view = this.TypedInterface.NestedView;
                    // For a visual host, the view to render is the root visual's view rather than
                    // the host itself, but only when that view is containable; otherwise the host
                    // view is used as is.
                    if (this.TypedInterface.NestedView is IIFWContainableVisualHost)
                    {
                        IFWVisualVM vis = (this.TypedInterface.NestedView as IIFWContainableVisualHost).RootVisual;
                        if(vis != null && vis.View != null && vis.View is IFWAbstractContainableViewVM)
                        {
                            view = vis.View as IFWAbstractContainableViewVM;
                        }
                    }

                    // Views that do not pick a renderer fall back to "WPF 3D", provided their
                    // infos list it.
                    string nextRenderer = "WPF 3D";
                    if (view != null && view is IIFWRendererSelectorView)
                    {
                        nextRenderer = (view as IIFWRendererSelectorView).SelectedRenderer;
                    }

                    // If the selected renderer is not among those the view supports, the first
                    // supported one is used instead. First() throws when the Renderer list is
                    // empty, so every view must declare at least one renderer.
                    if (!(view.Infos as IFWViewInfos).Renderer.Contains(nextRenderer))
                    {
                        nextRenderer = (view.Infos as IFWViewInfos).Renderer.First();
                    }

                    // Only "WPF 3D" and "WPF 2D" produce a control; any other renderer name leaves
                    // nextViewControl null, so the container ends up with no nested view.
                    if(nextRenderer == "WPF 3D")
                    {
                        nextViewControl = this.ServicesLocator.Resolve<IIFWViewControlsLibrary>().CreateViewControl(view, "WPF 3D");
                    }
                    else if(nextRenderer == "WPF 2D")
                    {
                        // The image check is made on NestedView, not on the resolved view, so a
                        // visual host whose root visual holds an image still gets a projected
                        // control.
                        if(this.TypedInterface.NestedView is IFWDefaultImageViewVM)
                        {
                            nextViewControl = new IFWTextureViewControl3D<IFWDefaultImageViewVM>();
                            nextViewControl.ServicesLocator = this.ServicesLocator;
                            nextViewControl.Interface = view;
                        }
                        else
                        {
                            nextViewControl = new IFWDynamicProjectedViewControl3D();
                            nextViewControl.ServicesLocator = this.ServicesLocator;
                            nextViewControl.Interface = view;
                        }

                    }
                }
            }

            // Assigning through the property releases the previous control and inserts the new
            // one; callers set NestedViewControl to null first so that even an identical result
            // counts as a change.
            this.NestedViewControl = nextViewControl;
        }

        /// <summary>
        /// Execute:
        /// + Initialisation Model3D & ModelVisual3D
        /// </summary>
        protected override void InitializeModelVisual3D()
        {
            if (this.Interface != null && this.Model != null)
            {
                if(this.NestedViewControl != null)
                {
                    // The nested control is wrapped in its own ModelVisual3D so that visibility
                    // can be toggled by changing that wrapper's transform alone.
                    ModelVisual3D visibilityModel = new ModelVisual3D();
                    visibilityModel.Children.Add(this.NestedViewControl as IFWControl3D);
                    this.Model.Children.Add(visibilityModel);
                    this.m_refVisibilityModel = visibilityModel;

                    // Applies the current visibility right away, so a hidden container does not
                    // show its content for one frame.
                    this.UpdateModelVisibility();
                }
            }
        }

        /// <summary>
        /// Execute:
        /// + Réinitialisation Model3D
        /// </summary>
        protected override void CleanModelVisual3D()
        {
            if (this.Model != null)
            {
                this.Model.Children.Clear();
                // The wrapper is no longer in the tree, so the reference is dropped and later
                // visibility changes do nothing until the model is rebuilt.
                m_refVisibilityModel = null;
            }
        }

        /// <summary>
        /// Exécute :
        /// + Mise à jour de la visibilité de l'interface type.
        /// </summary>
        protected virtual void UpdateIsVisible()
        {
            // With no interface the container is treated as hidden.
            if (this.TypedInterface != null)
            {
                this.IsVisible = this.TypedInterface.IsVisible;
            }
            else
            {
                this.IsVisible = false;
            }
        }

        protected void UpdateModelVisibility()
        {
            if(this.m_refVisibilityModel != null)
            {
                if(this.IsVisible == true)
                {
                    this.m_refVisibilityModel.Transform = new MatrixTransform3D();
                }
                else
                {
                    // A zero scale collapses the subtree so it is not drawn, while it stays in the
                    // model tree and keeps its place; the identity MatrixTransform3D restores it
                    // without rebuilding the nested view.
                    this.m_refVisibilityModel.Transform = new ScaleTransform3D(0, 0, 0);
                }
            }
        }

        /// <summary>
        /// The base animates first, then the tick is passed down to the nested control so that it
        /// keeps animating while it is hidden.
        /// </summary>
        public override void Animate(DateTime timAnimationTime, TimeSpan timTimeSpan)
        {
            
            base.Animate(timAnimationTime, timTimeSpan);
            if (this.NestedViewControl != null)
            {
                (this.NestedViewControl as IFWControl3D).Animate(timAnimationTime, timTimeSpan);
            }
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
