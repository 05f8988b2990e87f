/*
 * Properties-view impactor for a containable visual that shows or hides editors based on other
 * property values, and in one case writes a property. Initialize resolves the design properties
 * and subscribes to their ValueChanged events and to the model's ContainerChanged. It then runs
 * most of the update methods once, so the view matches the current values. After that, the
 * show-button flags and the container mode drive the UseExperienceStyle and button-style editors.
 * AllowResize drives the size editors, AllowTranslate drives the TranslateDirection editor, and a
 * TranslateDirection change sets AllowRotate. Clear unsubscribes every handler and drops all
 * references.
 */
using SellaNex.Assets.Containers;
using SellaNex.Composer.Common;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Model.Services;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces.Logger;
using System;


namespace SellaNex.Composer.Extension.DotNet.Impactors
{
    /// <summary>
    /// Summary description for ManipulableScatterViewEditionImpactor.
    /// </summary>
    public class ManipulableScatterViewEditionImpactor : SellaNex.Composer.Common.Interfaces.IPropertiesViewImpactor
    {
        #region Composite
        /// <summary>
        /// Contient la représentation Design
        /// </summary>
        public DesignLocalCompositeVM Composite
        {
            get;
            set;
        }

        public SellaNex.Composer.Common.PropertiesViewVM PropertiesView         
        {
            get;
            set;
        }

        // Containable properties
        public DesignPropertyVM ShowMaximizeButtonProperty
        {
            // Kept so its handler can be detached in Clear; null when the composite has no such
            // property. UpdateUseExperienceStyleEditor does nothing unless all three show-button
            // properties are non-null.
            get;
            set;
        }

        public DesignPropertyVM ShowMinimizeButtonProperty
        {
            get;
            set;
        }

        public DesignPropertyVM ShowCloseButtonProperty
        {
            get;
            set;
        }

        /// <summary>
        /// Resolved by binding path rather than by group and name; that lookup takes a reference
        /// tagged "MSVEI_I", which Initialize releases once the handler is attached.
        /// </summary>
        public DesignPropertyVM UseExperienceStyleProperty
        {
            get;
            set;
        }

		public DesignPropertyVM AllowResizeProperty
		{
			get;
			set;
		}

		public DesignPropertyVM AllowTranslateProperty
		{
			get;
			set;
		}

		public DesignPropertyVM TranslateDirectionProperty
		{
			get;
			set;
		}
        #endregion

        #region Initialization 
        /// <summary>
        /// refComposite must be non-null, since it is used without a check. Order matters here.
        /// UpdateDisplayButtonsStyleDependencies first runs before the show-button properties are
        /// resolved, so their icon editors are not touched on that pass.
        /// UpdateUseExperienceStyleEditor, called after they are resolved, reruns it with the
        /// computed visibility.
        /// </summary>
        public void Initialize(SellaNex.Composer.Common.DesignLocalCompositeVM refComposite, SellaNex.Composer.Common.PropertiesViewVM refPropertiesView)
        {
            ////INITIALIZE
            this.Composite = refComposite;     

            this.PropertiesView = refPropertiesView;

            //Get UseExperienceStyle property
            this.UseExperienceStyleProperty = this.Composite.GetPropertyForBindingPath("UseExperienceStyle" + StylablePropertyType.Display.ToString(), "MSVEI_I");

            if(this.UseExperienceStyleProperty != null)
            {
                this.UseExperienceStyleProperty.ValueChanged += new IFWPropertyChangedEventHandler<DesignValueVM>(this.OnUseExperienceStyleValueChanged);

                // Releases the reference that the binding-path lookup took under the "MSVEI_I"
                // tag, once the handler is attached.
                this.UseExperienceStyleProperty.RemoveReference("MSVEI_I");
            }

            this.UpdateDisplayButtonsStyleDependencies();

            // Get containable property
            this.ShowMaximizeButtonProperty = this.Composite.GetProperty("Container", "Show maximize button");

            // The three show-button properties come from the "Container" group by display name.
            // They share one handler, because a change to any of them affects the same visibility.
            if(this.ShowMaximizeButtonProperty != null)
            {
                this.ShowMaximizeButtonProperty.ValueChanged += new IFWPropertyChangedEventHandler<DesignValueVM>(this.OnShowButtonValueChanged);
            }

            this.ShowMinimizeButtonProperty = this.Composite.GetProperty("Container", "Show minimize button");

            if(this.ShowMinimizeButtonProperty != null)
            {
                this.ShowMinimizeButtonProperty.ValueChanged += new IFWPropertyChangedEventHandler<DesignValueVM>(this.OnShowButtonValueChanged);
            }

            this.ShowCloseButtonProperty = this.Composite.GetProperty("Container", "Show close button");

            if(this.ShowCloseButtonProperty != null)
            {
                this.ShowCloseButtonProperty.ValueChanged += new IFWPropertyChangedEventHandler<DesignValueVM>(this.OnShowButtonValueChanged);
            }             

            // Only a ContainableVisualModel exposes Container and ContainerChanged; with any other
            // model, container changes are not tracked and the container-dependent updates do
            // nothing.
            ContainableVisualModel model = this.Composite.Model as ContainableVisualModel;

            if(model != null)
            {
               model.ContainerChanged += new IFWPropertyChangedEventHandler<string>(this.OnContainerChanged);
            }

            UpdateUseExperienceStyleEditor();

			// Resize and Translate features
			this.AllowResizeProperty = this.Composite.GetProperty("Container", "Allow resize");

			if(this.AllowResizeProperty != null)
			{
				this.AllowResizeProperty.ValueChanged += new IFWPropertyChangedEventHandler<DesignValueVM>(this.OnAllowResizeValueChanged);
                // Applied only when the property exists; otherwise the size editors keep whatever
                // visibility they already had.
                this.UpdateAllowResizeDependencies();
			}

			// Unlike the "Container" lookups, the translate properties are found by binding path,
			// and their "MSVEI_I" reference is released after subscribing.
			this.AllowTranslateProperty = this.Composite.GetPropertyForBindingPath("ContainerInterface/AllowTranslate", "MSVEI_I");

			if(this.AllowTranslateProperty != null)
			{
				this.AllowTranslateProperty.ValueChanged += new IFWPropertyChangedEventHandler<DesignValueVM>(this.OnAllowTranslateValueChanged);
                this.AllowTranslateProperty.RemoveReference("MSVEI_I");
                this.UpdateAllowTranslateDependencies();
			}

			this.TranslateDirectionProperty = this.Composite.GetPropertyForBindingPath("ContainerInterface/TranslateDirection", "MSVEI_I");

			// TranslateDirection gets no initial update, so AllowRotate is written only when the
			// direction changes after initialization.
			if(this.TranslateDirectionProperty != null)
			{
				this.TranslateDirectionProperty.ValueChanged += new IFWPropertyChangedEventHandler<DesignValueVM>(this.OnTranslateDirectionValueChanged);
                this.TranslateDirectionProperty.RemoveReference("MSVEI_I");
            }

            return;
        }
        #endregion

        /// <summary>
        /// Removing a newly created delegate works because delegate removal matches on target and
        /// method. The container handler is removed before Composite is nulled, since the model is
        /// reached through Composite.
        /// </summary>
        public void Clear()
        {
            if(this.Composite != null)
            {
                ContainableVisualModel model = this.Composite.Model as ContainableVisualModel;

                if(model != null)
                {
                    model.ContainerChanged -= new IFWPropertyChangedEventHandler<string>(this.OnContainerChanged);
                }
            }

            this.Composite = null;
            this.PropertiesView = null;

            if(this.ShowMaximizeButtonProperty != null)
            {
                this.ShowMaximizeButtonProperty.ValueChanged -= new IFWPropertyChangedEventHandler<DesignValueVM>(this.OnShowButtonValueChanged);
                this.ShowMaximizeButtonProperty = null;
            }

            if(this.ShowMinimizeButtonProperty != null)
            {
                this.ShowMinimizeButtonProperty.ValueChanged -= new IFWPropertyChangedEventHandler<DesignValueVM>(this.OnShowButtonValueChanged);
                this.ShowMinimizeButtonProperty = null;
            }

            if(this.ShowCloseButtonProperty != null)
            {
                this.ShowCloseButtonProperty.ValueChanged -= new IFWPropertyChangedEventHandler<DesignValueVM>(this.OnShowButtonValueChanged);
                this.ShowCloseButtonProperty = null;
            }

            if(this.UseExperienceStyleProperty != null)
            {
                this.UseExperienceStyleProperty.ValueChanged -= new IFWPropertyChangedEventHandler<DesignValueVM>(this.OnUseExperienceStyleValueChanged);
                this.UseExperienceStyleProperty = null;
            }

			if(this.AllowResizeProperty != null)
			{
				this.AllowResizeProperty.ValueChanged -= new IFWPropertyChangedEventHandler<DesignValueVM>(this.OnAllowResizeValueChanged);
				this.AllowResizeProperty = null;
			}

			if(this.AllowTranslateProperty != null)
			{
				this.AllowTranslateProperty.ValueChanged -= new IFWPropertyChangedEventHandler<DesignValueVM>(this.OnAllowTranslateValueChanged);
				this.AllowTranslateProperty = null;
			}

			if(this.TranslateDirectionProperty != null)
			{
				this.TranslateDirectionProperty.ValueChanged -= new IFWPropertyChangedEventHandler<DesignValueVM>(this.OnTranslateDirectionValueChanged);
				this.TranslateDirectionProperty = null;
			}
        }

        #region IFWViewItem events implementation
        #region ShowMaximizeButtonProperty
        /// <summary>
        /// A toggle of any of the three show buttons recomputes whether the UseExperienceStyle
        /// editor is shown, which in turn refreshes the button-style editors.
        /// </summary>
        private void OnShowButtonValueChanged(object sender, IFWPropertyChangedEventArgs<DesignValueVM> args)
        {
            this.UpdateUseExperienceStyleEditor();
        }
        #endregion

        #region Container
        /// <summary>
        /// A container change reruns the button-style pass with bShowProperties at its default of
        /// true; the UseExperienceStyle editor's own visibility is not recomputed here.
        /// </summary>
        private void OnContainerChanged(object sender, IFWPropertyChangedEventArgs<string> args)
        {
            this.UpdateDisplayButtonsStyleDependencies();
        }
        #endregion

        #region UseExperienceStyleProperty
        /// <summary>
        /// A null new value is ignored; otherwise the button-style editors are refreshed from the
        /// property's current value.
        /// </summary>
        private void OnUseExperienceStyleValueChanged(object sender, IFWPropertyChangedEventArgs<DesignValueVM> args)
        {
            if(args.NewValue != null)
            {
                this.UpdateDisplayButtonsStyleDependencies();
            }
        }
        #endregion

        #region AllowResizeProperty
        private void OnAllowResizeValueChanged(object sender, IFWPropertyChangedEventArgs<DesignValueVM> args)
        {
            this.UpdateAllowResizeDependencies();
        }
        #endregion

        #region AllowTranslateProperty
        private void OnAllowTranslateValueChanged(object sender, IFWPropertyChangedEventArgs<DesignValueVM> args)
        {
            this.UpdateAllowTranslateDependencies();
        }
        #endregion

        #region TranslateDirectionProperty
        private void OnTranslateDirectionValueChanged(object sender, IFWPropertyChangedEventArgs<DesignValueVM> args)
        {
            this.UpdateTranslateDirectionDependencies();
        }
        #endregion

        #endregion

        #region Private implementation
        /// <summary>
        /// The UseExperienceStyle editor is shown when the container mode is "Pin" or any of the
        /// three show buttons is on. For example, with a non-"Pin" mode and only close turned on,
        /// the result is true. The three current values must be bools, or the casts throw.
        /// </summary>
        protected void UpdateUseExperienceStyleEditor()
        {
            ContainableVisualModel model = this.Composite.Model as ContainableVisualModel;

            if(model != null && this.ShowMaximizeButtonProperty != null && this.ShowMinimizeButtonProperty != null && this.ShowCloseButtonProperty != null)
            {
                bool bVisible = false;
                if(model.Container == "Pin")
                {
                    bVisible = true;
                }

                bool bShowMaximizeButton = (bool)this.ShowMaximizeButtonProperty.CurrentValue;
                bool bShowMinimizeButton = (bool)this.ShowMinimizeButtonProperty.CurrentValue;
                bool bShowCloseButton = (bool)this.ShowCloseButtonProperty.CurrentValue;
                bool isVisible = bVisible || bShowMaximizeButton || bShowMinimizeButton || bShowCloseButton;

                NamedValueViewVM useExpStyleEditor = this.PropertiesView.GetPropertyEditor("UseExperienceStyle" + StylablePropertyType.Display.ToString(), null);

                if(useExpStyleEditor != null)
                {
                    useExpStyleEditor.IsVisible = isVisible;
                    // The same flag is passed on, so hiding this editor also hides every
                    // button-style and icon editor below it.
                    this.UpdateDisplayButtonsStyleDependencies(isVisible);
                }
            }
        }

        /// <summary>
        /// bShowProperties carries the visibility of the UseExperienceStyle editor. Style editors
        /// are shown only when it is true and UseExperienceStyle is off. For example,
        /// UseExperienceStyle false with bShowProperties true shows them; UseExperienceStyle true
        /// hides them all, whatever bShowProperties is.
        /// </summary>
        private void UpdateDisplayButtonsStyleDependencies(bool bShowProperties = true)
        {
            // The show-button properties are copied to locals before the Composite check; any of
            // them may be null, and then its icon editors keep their current visibility.
            DesignPropertyVM showMaximizeButtonProperty = this.ShowMaximizeButtonProperty;
            DesignPropertyVM showMinimizeButtonProperty = this.ShowMinimizeButtonProperty;
            DesignPropertyVM showCloseButtonProperty = this.ShowCloseButtonProperty;

            // Without a composite there is no model to read, so every editor keeps its visibility.
            if(this.Composite == null)
            {
                return;
            }

            ContainableVisualModel model = this.Composite.Model as ContainableVisualModel;
            DesignPropertyVM useExperienceStyleProperty = this.UseExperienceStyleProperty;

            if(model != null && useExperienceStyleProperty != null)
            {
                // The current value must be a bool; the cast throws otherwise.
                bool bAugExperienceStyle = (bool)useExperienceStyleProperty.CurrentValue;

                bool isVisibleAndProperties = bAugExperienceStyle ? false : bShowProperties;

                // Display buttons flat
	            NamedValueViewVM displayButtonEditor = this.PropertiesView.GetPropertyEditor("DisplayButtonsFlat", null);
	            if(displayButtonEditor != null)
	            {
	                displayButtonEditor.IsVisible = isVisibleAndProperties;
	            }

                // Shadow
                displayButtonEditor = this.PropertiesView.GetPropertyEditor("DisplayButtonsShadow", null);
	            if(displayButtonEditor != null)
	            {
	                displayButtonEditor.IsVisible = isVisibleAndProperties;
	            }

                // Radius
                displayButtonEditor = this.PropertiesView.GetPropertyEditor("DisplayButtonsRadius", null);
	            if(displayButtonEditor != null)
	            {
	                displayButtonEditor.IsVisible = isVisibleAndProperties;
	            }

                // Fill color
                displayButtonEditor = this.PropertiesView.GetPropertyEditor("DisplayButtonsFillColor", null);
	            if(displayButtonEditor != null)
	            {
	                displayButtonEditor.IsVisible = isVisibleAndProperties;
	            }

                // Outline Color
                displayButtonEditor = this.PropertiesView.GetPropertyEditor("DisplayButtonsOutlineColor", null);
	            if(displayButtonEditor != null)
	            {
	                displayButtonEditor.IsVisible = isVisibleAndProperties;
	            }

                // Pressed Color  
	            displayButtonEditor = this.PropertiesView.GetPropertyEditor("DisplayButtonsPressedColor", null);
	            if(displayButtonEditor != null)
	            {
	                displayButtonEditor.IsVisible = isVisibleAndProperties;
	            }

                // Checked Color
                displayButtonEditor = this.PropertiesView.GetPropertyEditor("DisplayButtonsCheckedColor", null);
	            if(displayButtonEditor != null)
	            {
	                displayButtonEditor.IsVisible = isVisibleAndProperties;
	            }

				// The pin and unpin icons also require the container mode "Pin". For example,
				// "Pin" with visible style editors shows them, while any other mode hides them.
				bool bIcon = false;
				if(model.Container == "Pin")
				{
					bIcon = true;
				}

				bIcon = isVisibleAndProperties ? bIcon : false;

                // Icons
                displayButtonEditor = this.PropertiesView.GetPropertyEditor("PinButtonIcon", null);
	            if(displayButtonEditor != null)
	            {
	                displayButtonEditor.IsVisible = bIcon;
	            }

                displayButtonEditor = this.PropertiesView.GetPropertyEditor("UnpinButtonIcon", null);
	            if(displayButtonEditor != null)
	            {
	                displayButtonEditor.IsVisible = bIcon;
	            }

                // Each button's icon editors follow that button's own flag ANDed with the shared
                // visibility; the maximize flag covers both the maximize and the unmaximize icons.
                if(showMaximizeButtonProperty != null)
                {
                    bool bIconMaximize = isVisibleAndProperties && (bool)showMaximizeButtonProperty.CurrentValue;

                    displayButtonEditor = this.PropertiesView.GetPropertyEditor("MaximizeButtonIcon", null);
                    if(displayButtonEditor != null)
                    {
                        displayButtonEditor.IsVisible = bIconMaximize;
                    }

                    displayButtonEditor = this.PropertiesView.GetPropertyEditor("UnmaximizeButtonIcon", null);
                    if(displayButtonEditor != null)
                    {
                        displayButtonEditor.IsVisible = bIconMaximize;
                    }
                }

                if(showMinimizeButtonProperty != null)
                {
                    bool bIconMinimize = isVisibleAndProperties && (bool)showMinimizeButtonProperty.CurrentValue;

                    displayButtonEditor = this.PropertiesView.GetPropertyEditor("MinimizeButtonIcon", null);
                    if(displayButtonEditor != null)
                    {
                        displayButtonEditor.IsVisible = bIconMinimize;
                    }
                }

                if(showCloseButtonProperty != null)
                {
                    bool bIconClose = isVisibleAndProperties && (bool)showCloseButtonProperty.CurrentValue;

                    displayButtonEditor = this.PropertiesView.GetPropertyEditor("CloseButtonIcon", null);
                    if(displayButtonEditor != null)
                    {
                        displayButtonEditor.IsVisible = bIconClose;
                    }
                }
            }
        }

        /// <summary>
        /// The min and max width and height editors are shown only while resizing is allowed. The
        /// current value must be a bool, and PropertiesView must still be set, since it is used
        /// without a check.
        /// </summary>
        private void UpdateAllowResizeDependencies()
        {
            DesignPropertyVM allowResizeProperty = this.AllowResizeProperty;

            if(allowResizeProperty != null)
			{
				bool bAllowResize = (bool)allowResizeProperty.CurrentValue;

			    // Width
				NamedValueViewVM sizeEditor = this.PropertiesView.GetPropertyEditor("MinWidth", null);
				if(sizeEditor != null)
				{
					sizeEditor.IsVisible = bAllowResize;
				}

				// MaxWidth
				sizeEditor = this.PropertiesView.GetPropertyEditor("MaxWidth", null);
				if(sizeEditor != null)
				{
					sizeEditor.IsVisible = bAllowResize;
				}

				// Height
				sizeEditor = this.PropertiesView.GetPropertyEditor("MinHeight", null);
				if(sizeEditor != null)
				{
					sizeEditor.IsVisible = bAllowResize;
				}

				// MaxHeight
				sizeEditor = this.PropertiesView.GetPropertyEditor("MaxHeight", null);
				if(sizeEditor != null)
				{
					sizeEditor.IsVisible = bAllowResize;
				}
			}
        }

        /// <summary>
        /// The TranslateDirection editor is shown only while AllowTranslate is true; the current
        /// value must be a bool.
        /// </summary>
        private void UpdateAllowTranslateDependencies()
        {
            DesignPropertyVM allowTranslateProperty = this.AllowTranslateProperty;

            if(allowTranslateProperty != null)
			{
				bool bAllowTranslate = (bool)allowTranslateProperty.CurrentValue;

			    // Translate Direction 
				NamedValueViewVM translateDirectionEditor = this.PropertiesView.GetPropertyEditor("TranslateDirection", null);
				if(translateDirectionEditor != null)
				{
					translateDirectionEditor.IsVisible = bAllowTranslate;
				}
			}
        }

        /// <summary>
        /// Both enables AllowRotate; Horizontal and Vertical disable it; any other value leaves it
        /// false. The result is written to the AllowRotate property found by binding path, and its
        /// "MSVEI_UTDD" reference is released after the write. Any exception, such as a failed cast
        /// of the current value, is logged as a high-priority error instead of propagating.
        /// </summary>
        private void UpdateTranslateDirectionDependencies()
        {
            DesignPropertyVM translateDirectionProperty = this.TranslateDirectionProperty;

            if(translateDirectionProperty != null)
			{
                try
                {
				    TranslateDirection translateDirection = (TranslateDirection)translateDirectionProperty.CurrentValue;

				    bool isAllowRotate = false;

				    // Example: Horizontal gives isAllowRotate false, so AllowRotate is set to
				    // false even if it was true.
				    switch(translateDirection)
				    {
				        case TranslateDirection.Both:
				        {
					        isAllowRotate = true;

					        break;
				        }
				        case TranslateDirection.Horizontal:
				        {
					        isAllowRotate = false;

					        break;
				        }
				        case TranslateDirection.Vertical:
				        {
					        isAllowRotate = false;

					        break;
				        }
				    }

				    // Allow Rotate
                    DesignPropertyVM allowRotateProperty = this.Composite.GetPropertyForBindingPath("ContainerInterface/AllowRotate", "MSVEI_UTDD");

                    if(allowRotateProperty != null)
				    {
					    // The new flag is written as an explicit value, replacing whatever
					    // AllowRotate held before.
					    allowRotateProperty.SetValue(new DesignExplicityValueVM(isAllowRotate));
                        allowRotateProperty.RemoveReference("MSVEI_UTDD");
				    }
                }
                catch(Exception e)
                {
                    IFWLoggerHelper.WriteErrorEntry(null, "TranslationDirection impactor failed.", e, IFWLogPriority.High);
                }
			}
        }
        #endregion
    }
}
