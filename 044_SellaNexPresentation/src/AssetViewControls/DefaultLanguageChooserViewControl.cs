/*
 * Builds a WPF language chooser: a header toggle button opens or closes a "tongue" panel that
 * lists every language except the current one, which is shown in a separate presenter. Two sources
 * drive it. The asset view VM (TypedInterface) supplies the opening direction, images and arrow
 * colour. The domain component (ILanguageChooserContract) supplies the languages and the default
 * and current language, and it receives ChangeLanguage calls. When either source is replaced, its
 * event subscriptions move from the old object to the new one and the template parts are
 * refreshed. Checking the header runs an opening storyboard sized from the list's item count;
 * unchecking runs the closing one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

using SellaNex.MVVM.ViewModel;

using SellaNex.Assets.Contracts;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.ViewControls;

using SellaNex.Events;

using SellaNex.SystemCore;

using SellaNex.Common;

using SellaNex.Controls;

using SellaNex.Presentation.Contracts;
using SellaNex.Presentation.AssetViews;

using SellaNex.Styles.Strato.Controls;

namespace SellaNex.Presentation.AssetViewControls
{

    /// <summary>
    /// The TemplatePart list below names the parts that GetTemplateParts looks up. A part that is
    /// missing from the template stays null, and the update and animation code then skips whatever
    /// needs it. The four DirectionStates states are entered by UpdateDirection.
    /// </summary>
    [IFWViewControlDefinition(InterfaceType = typeof(DefaultLanguageChooserViewVM))]

    [TemplatePart(Name = "PART_HeaderButton", Type = typeof(IFWStratoToggleImageButton))]
    [TemplatePart(Name = "PART_TongueBackground", Type = typeof(System.Windows.Controls.Image))]
    [TemplatePart(Name = "PART_Arrow", Type = typeof(System.Windows.Shapes.Polygon))]
    [TemplatePart(Name = "PART_AvailableLanguages", Type = typeof(System.Windows.Controls.ListBox))]
    [TemplatePart(Name = "PART_SelectedLanguage", Type = typeof(System.Windows.Controls.ContentPresenter))]
    [TemplatePart(Name = "PART_Tongue", Type = typeof(System.Windows.Controls.Panel))]
    [TemplateVisualState(Name = "UpToDown", GroupName = "DirectionStates")]
    [TemplateVisualState(Name = "DownToUp", GroupName = "DirectionStates")]
    [TemplateVisualState(Name = "LeftToRight", GroupName = "DirectionStates")]
    [TemplateVisualState(Name = "RightToLeft", GroupName = "DirectionStates")]
    public class DefaultLanguageChooserViewControl : IFWAbstractAssetViewControl<DefaultLanguageChooserViewVM, ILanguageChooserContract>
    {
        #region Const

        /// <summary>
        /// Size in device-independent units given to each language along the opening axis. The
        /// opening animation multiplies it by the list's item count, so 3 listed languages give a
        /// tongue of 3 × 83 = 249.
        /// </summary>
        private double m_dFlagContainerWidth = 83;

        #endregion


        #region Attributes

            #region Template Parts

        /// <summary>
        /// Filled by GetTemplateParts and reset to null by ClearTemplateParts. Each one is null
        /// whenever the current template lacks that part or holds it under another type.
        /// </summary>
        protected IFWStratoToggleImageButton m_refPARTHeaderButton;
        protected System.Windows.Controls.Image m_refPARTTongueBackground;
        protected System.Windows.Shapes.Polygon m_refPARTArrow;
        protected System.Windows.Controls.ListBox m_refPARTAvailableLanguages;
        protected System.Windows.Controls.ContentPresenter m_refPARTSelectedLanguage;
        protected System.Windows.Controls.Panel m_refPARTTongue;

            #endregion

        #region Angles

        /// <summary>
        /// Arrow rotation for the closed and opened states, read from the arrow the first time an
        /// animation runs. Null means not yet known. UpdateDirection resets both, so the next
        /// animation reads the arrow's rotation again. Example: an arrow at 0° gives closed = 0 and
        /// opened = 180.
        /// </summary>
        private double? m_dClosedAngle = null;
        private double? m_dOpenedAngle = null;

        #endregion


        #endregion


        #region Constructors

        public DefaultLanguageChooserViewControl()
        {

        }

        /// <summary>
        /// Overriding the default style key makes WPF look up a style keyed by this type, and that
        /// style supplies the template with the PART_ elements.
        /// </summary>
        static DefaultLanguageChooserViewControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DefaultLanguageChooserViewControl), new FrameworkPropertyMetadata(typeof(DefaultLanguageChooserViewControl)));

        }

        #endregion


        #region Attributes initialization


        /// <summary>
        /// All seven handlers are detached from the old VM before attaching to the new one.
        /// Otherwise the old VM would keep a reference to this control and keep driving its parts.
        /// After subscribing, every VM value is pushed onto the parts. When the new value is null,
        /// the parts keep whatever they last showed.
        /// </summary>
        protected override void OnTypedInterfaceChanged(DefaultLanguageChooserViewVM refOldValue, DefaultLanguageChooserViewVM refNewValue)
        {
            base.OnTypedInterfaceChanged(refOldValue, refNewValue);

            // unbind from old asset view VM
            if (refOldValue != null)
            {
                refOldValue.DirectionChanged -= OnInterfaceDirectionChanged;
                refOldValue.TongueBackgroundChanged -= OnInterfaceTongueBackgroundChanged;
                refOldValue.PressedOpenedHeaderBackgroundChanged -= OnInterfacePressedOpenedHeaderBackgroundChanged;
                refOldValue.ReleasedOpenedHeaderBackgroundChanged -= OnInterfaceReleasedOpenedHeaderBackgroundChanged;
                refOldValue.PressedHeaderBackgroundChanged -= OnInterfacePressedHeaderBackgroundChanged;
                refOldValue.ReleasedHeaderBackgroundChanged -= OnInterfaceReleasedHeaderBackgroundChanged;
                refOldValue.ArrowColorChanged -= OnInterfaceArrowColorChanged;
            }

            // bind to new asset view VM
            if (refNewValue != null)
            {
                refNewValue.DirectionChanged += OnInterfaceDirectionChanged;
                refNewValue.TongueBackgroundChanged += OnInterfaceTongueBackgroundChanged;
                refNewValue.PressedOpenedHeaderBackgroundChanged += OnInterfacePressedOpenedHeaderBackgroundChanged;
                refNewValue.ReleasedOpenedHeaderBackgroundChanged += OnInterfaceReleasedOpenedHeaderBackgroundChanged;
                refNewValue.PressedHeaderBackgroundChanged += OnInterfacePressedHeaderBackgroundChanged;
                refNewValue.ReleasedHeaderBackgroundChanged += OnInterfaceReleasedHeaderBackgroundChanged;
                refNewValue.ArrowColorChanged += OnInterfaceArrowColorChanged;

                // copy members values from asset view VM
                this.InitializeTemplatePartsFromAssetViewVM(refNewValue);
            }
        }

        /// <summary>
        /// Follows the same unsubscribe-then-subscribe pattern. ItemAdded is hooked on the
        /// Languages collection object itself, which the domain can replace;
        /// OnDomainComponentLanguagesChanged moves that hook to the new collection. A null
        /// Languages collection simply gets no ItemAdded hook.
        /// </summary>
        protected override void OnDomainComponentChanged(ILanguageChooserContract refOldValue, ILanguageChooserContract refNewValue)
        {
            base.OnDomainComponentChanged(refOldValue, refNewValue);

            if (refOldValue != null)
            {
                refOldValue.LanguagesChanged -= OnDomainComponentLanguagesChanged;
                refOldValue.CurrentLanguageChanged -= refNewValue_CurrentLanguageChanged;
                if (refOldValue.Languages != null)
                {
                    refOldValue.Languages.ItemAdded -= OnDomainComponentLanguagesItemAdded;
                }
            }

            if (refNewValue != null)
            {
                refNewValue.LanguagesChanged += OnDomainComponentLanguagesChanged;
                refNewValue.CurrentLanguageChanged += refNewValue_CurrentLanguageChanged;
                if (refNewValue.Languages != null)
                {
                    refNewValue.Languages.ItemAdded += OnDomainComponentLanguagesItemAdded;
                }

                // Starts the new domain component, then rebuilds the language list and the
                // selected language from it.
                this.InitializeTemplatePartsFromDomainComponent(refNewValue);
            }
        }

        /// <summary>
        /// Handles a change of the current language. The language shown in the presenter goes back
        /// into the list, and the list item whose DefaultValue.Data equals the new language string
        /// is taken out and shown instead. Example: presenter "fr" and list [en, de]; new value
        /// "de" gives list [en, de, fr], then [en, fr], with "de" in the presenter.
        /// </summary>
        private void refNewValue_CurrentLanguageChanged(object sender, IFWPropertyChangedEventArgs<String> args)
        {
            if (m_refPARTSelectedLanguage != null &&
                m_refPARTAvailableLanguages != null)
            {
                if (m_refPARTSelectedLanguage.Content is LanguageVM)
                {
                    // The returned language is appended at the end, so the list order shifts with
                    // each change.
                    m_refPARTAvailableLanguages.Items.Add(m_refPARTSelectedLanguage.Content);
                }
                
                for (int i=0; i < m_refPARTAvailableLanguages.Items.Count; ++i)
                {
                    LanguageVM curLanguage = m_refPARTAvailableLanguages.Items[i] as LanguageVM;
                    if (curLanguage != null)
                    {
                        // The cast to String throws InvalidCastException if Data holds a
                        // non-string value. A null Data compares unequal to any non-null language
                        // string.
                        if ((String)curLanguage.Language.DefaultValue.Data == args.NewValue)
                        {
                            // Removing an item while indexing is safe only because the loop breaks
                            // right after it.
                            m_refPARTAvailableLanguages.Items.Remove(curLanguage);
                            m_refPARTSelectedLanguage.Content = curLanguage;
                            break;
                        }
                    }
                }   
            }
        }

        #endregion


        #region Attributes changed event handlers

        /// <summary>
        /// These VM handlers ignore the event args and read the current value from TypedInterface,
        /// so each one just re-applies its own property. A direction change also closes the tongue,
        /// through UpdateDirection.
        /// </summary>
        private void OnInterfaceDirectionChanged(object sender, IFWPropertyChangedEventArgs<OpeningDirection> args)
        {
            this.UpdateDirection();
        }

        private void OnInterfaceTongueBackgroundChanged(object sender, IFWPropertyChangedEventArgs<Uri> args)
        {
            this.UpdateTongueBackground();
        }

        private void OnInterfaceReleasedHeaderBackgroundChanged(object sender, IFWPropertyChangedEventArgs<Uri> args)
        {
            this.UpdateReleasedHeaderBackground();
        }

        private void OnInterfacePressedHeaderBackgroundChanged(object sender, IFWPropertyChangedEventArgs<Uri> args)
        {
            this.UpdatePressedHeaderBackground();
        }

        private void OnInterfaceReleasedOpenedHeaderBackgroundChanged(object sender, IFWPropertyChangedEventArgs<Uri> args)
        {
            this.UpdateReleasedOpenedHeaderBackground();
        }

        private void OnInterfacePressedOpenedHeaderBackgroundChanged(object sender, IFWPropertyChangedEventArgs<Uri> args)
        {
            this.UpdatePressedOpenedHeaderBackground();
        }

        private void OnInterfaceArrowColorChanged(object sender, IFWPropertyChangedEventArgs<IFWColor> args)
        {
            this.UpdateArrowColor();
        }

        /// <summary>
        /// Moves the ItemAdded hook from the replaced collection to the new one so that later
        /// additions keep arriving. The whole list is then rebuilt, because the new collection's
        /// contents are unrelated to what is currently shown.
        /// </summary>
        private void OnDomainComponentLanguagesChanged(object sender, IFWPropertyChangedEventArgs<IFWObservableCollection<LanguageVM>> args)
        {
            if (args.OldValue != null)
            {
                args.OldValue.ItemAdded -= OnDomainComponentLanguagesItemAdded;
            }

            if (args.NewValue != null)
            {
                args.NewValue.ItemAdded += OnDomainComponentLanguagesItemAdded;
            }

            this.UpdateAvailableLanguages();
        }

        /// <summary>
        /// Adds a language incrementally by the same rule as UpdateAvailableLanguages. The default
        /// language goes into the presenter and any other goes to the end of the list. Items that
        /// are not LanguageVM, or that arrive while no ListBox part exists, are ignored.
        /// </summary>
        private void OnDomainComponentLanguagesItemAdded(object sender, IFWGenericEventArgs<Object> e)
        {
            if (m_refPARTAvailableLanguages != null && e.Param is LanguageVM)
            {
                LanguageVM newLanguage = e.Param as LanguageVM;

                // Matching uses RuntimeData here, as it does in UpdateAvailableLanguages. Without
                // a presenter part, the default language is listed like any other.
                if ((String)newLanguage.Language.RuntimeData == this.DomainComponent.DefaultLanguage && m_refPARTSelectedLanguage != null)
                {
                    m_refPARTSelectedLanguage.Content = newLanguage;
                }
                else
                {
                    m_refPARTAvailableLanguages.Items.Add(newLanguage);
                }
            }
        }


        #endregion


        #region Template parts event handlers


        /// <summary>
        /// The header's IsChecked is the single open/closed flag. Code elsewhere that assigns
        /// IsChecked, in UpdateDirection and after a selection, reaches these handlers whenever
        /// that assignment raises Unchecked or Checked.
        /// </summary>
        private void OnPARTHeaderButtonUnchecked(object sender, RoutedEventArgs e)
        {
            this.StartClosingAnimation();
        }

        private void OnPARTHeaderButtonChecked(object sender, RoutedEventArgs e)
        {
            this.StartOpeningAnimation();
        }

        /// <summary>
        /// Only the first added item counts. A selection change with no added items, such as the
        /// selected item being removed from Items, does nothing. The list is not edited here; it is
        /// rearranged when the domain raises CurrentLanguageChanged. Unchecking the header then
        /// closes the tongue.
        /// </summary>
        protected void OnPARTAvailableLanguagesSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (this.DomainComponent != null && e.AddedItems != null && e.AddedItems.Count > 0)
            {
                LanguageVM newCurrentLanguage = e.AddedItems[0] as LanguageVM;
                if (newCurrentLanguage != null)
                {
                    this.DomainComponent.ChangeLanguage(newCurrentLanguage);
                    if (m_refPARTHeaderButton != null) m_refPARTHeaderButton.IsChecked = false;
                }
            }
        }

        #endregion


        #region Template management

        /// <summary>
        /// The language lists are rebuilt for the newly applied template so that its ListBox and
        /// presenter show current data. This also calls Start() on the domain component again for
        /// each template applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            this.InitializeTemplatePartsFromDomainComponent(this.DomainComponent);
        }

        /// <summary>
        /// Nulling the fields makes every update and animation method skip its work until new parts
        /// are fetched.
        /// </summary>
        protected override void ClearTemplateParts()
        {
            m_refPARTHeaderButton = null;
            m_refPARTTongueBackground = null;
            m_refPARTArrow = null;
            m_refPARTAvailableLanguages = null;
            m_refPARTSelectedLanguage = null;
            m_refPARTTongue = null;
        }

        /// <summary>
        /// Mirrors BindToTemplateParts handler for handler. A handler left attached would let parts
        /// of a discarded template still call into this control.
        /// </summary>
        protected override void UnbindFromTemplateParts()
        {
            // handlers
            if (m_refPARTAvailableLanguages != null)
            {
                m_refPARTAvailableLanguages.SelectionChanged -= OnPARTAvailableLanguagesSelectionChanged; 
            }

            // handlers
            if (m_refPARTHeaderButton != null)
            {
                m_refPARTHeaderButton.Checked -= OnPARTHeaderButtonChecked;
            }

            // handlers
            if (m_refPARTHeaderButton != null)
            {
                m_refPARTHeaderButton.Unchecked -= OnPARTHeaderButtonUnchecked;
            }
        }

        /// <summary>
        /// GetTemplateChild combined with "as" yields null both for a missing name and for an
        /// element of another type.
        /// </summary>
        protected override void GetTemplateParts()
        {
            m_refPARTHeaderButton = this.GetTemplateChild("PART_HeaderButton") as IFWStratoToggleImageButton;
            m_refPARTTongueBackground = this.GetTemplateChild("PART_TongueBackground") as System.Windows.Controls.Image;
            m_refPARTArrow = this.GetTemplateChild("PART_Arrow") as System.Windows.Shapes.Polygon;
            m_refPARTAvailableLanguages = this.GetTemplateChild("PART_AvailableLanguages") as System.Windows.Controls.ListBox;
            m_refPARTSelectedLanguage = this.GetTemplateChild("PART_SelectedLanguage") as System.Windows.Controls.ContentPresenter;
            m_refPARTTongue = this.GetTemplateChild("PART_Tongue") as System.Windows.Controls.Panel;
        }

        protected override void BindToTemplateParts()
        {
            // handlers
            if (m_refPARTAvailableLanguages != null)
            {
                m_refPARTAvailableLanguages.SelectionChanged += OnPARTAvailableLanguagesSelectionChanged;
            }

            // handlers
            if (m_refPARTHeaderButton != null)
            {
                m_refPARTHeaderButton.Checked += OnPARTHeaderButtonChecked;
            }

            // handlers
            if (m_refPARTHeaderButton != null)
            {
                m_refPARTHeaderButton.Unchecked += OnPARTHeaderButtonUnchecked;
            }
        }

        /// <summary>
        /// The parameter is ignored; UpdateAll reads everything from TypedInterface.
        /// </summary>
        protected override void InitializeTemplatePartsFromAssetViewVM(DefaultLanguageChooserViewVM refAssetViewVM)
        {
            this.UpdateAll();
        }

        #endregion

        

        #region Template parts initialization and update

        /// <summary>
        /// Direction is applied first because it closes the tongue and clears the cached arrow
        /// angles before the images and colour are set.
        /// </summary>
        private void UpdateAll()
        {
            this.UpdateDirection();
            this.UpdateTongueBackground();
            this.UpdateReleasedHeaderBackground();
            this.UpdatePressedHeaderBackground();
            this.UpdateReleasedOpenedHeaderBackground();
            this.UpdatePressedOpenedHeaderBackground();
            this.UpdateArrowColor();
        }

        /// <summary>
        /// Closes the tongue and clears the cached angles. It then collapses the tongue to 0 along
        /// the opening axis and leaves the other axis on Auto. The tongue is anchored to the edge
        /// it grows from, and the matching visual state is entered without transitions. The angles
        /// are cleared after the uncheck, so any angles that a closing animation triggered by it
        /// has cached are discarded as well. A Direction value outside the four cases leaves the
        /// layout and state untouched.
        /// </summary>
        private void UpdateDirection()
        {
            if (this.TypedInterface != null)
            {
                if (m_refPARTHeaderButton != null) m_refPARTHeaderButton.IsChecked = false;

                m_dClosedAngle = null;
                m_dOpenedAngle = null;

                switch (this.TypedInterface.Direction)
                {
                    case OpeningDirection.UpToDown:
                        if (m_refPARTTongue != null)
                        {
                            // NaN is WPF's Auto size, so the tongue's width follows its content
                            // while its height is animated.
                            m_refPARTTongue.Width = Double.NaN;
                            m_refPARTTongue.Height = 0;
                            m_refPARTTongue.VerticalAlignment = VerticalAlignment.Top;
                            m_refPARTTongue.HorizontalAlignment = HorizontalAlignment.Center;
                        }

                        VisualStateManager.GoToState(this, "UpToDown", false);
                        break;
                    case OpeningDirection.DownToUp:
                        if (m_refPARTTongue != null)
                        {
                            m_refPARTTongue.Width = Double.NaN;
                            m_refPARTTongue.Height = 0;
                            m_refPARTTongue.VerticalAlignment = VerticalAlignment.Bottom;
                            m_refPARTTongue.HorizontalAlignment = HorizontalAlignment.Center;
                        }

                        VisualStateManager.GoToState(this, "DownToUp", false);
                     break;
                    case OpeningDirection.RightToLeft:
                        if (m_refPARTTongue != null)
                        {
                            m_refPARTTongue.Height = Double.NaN;
                            m_refPARTTongue.Width = 0;
                            m_refPARTTongue.VerticalAlignment = VerticalAlignment.Center;
                            m_refPARTTongue.HorizontalAlignment = HorizontalAlignment.Right;
                         }

                        VisualStateManager.GoToState(this, "RightToLeft", false);
                        break;
                    case OpeningDirection.LeftToRight:
                        if (m_refPARTTongue != null)
                        {
                            m_refPARTTongue.Height = Double.NaN;
                            m_refPARTTongue.Width = 0;
                            m_refPARTTongue.VerticalAlignment = VerticalAlignment.Center;
                            m_refPARTTongue.HorizontalAlignment = HorizontalAlignment.Left;
                        }

                        VisualStateManager.GoToState(this, "LeftToRight", false);
                        break;
                }
            }
        }

        /// <summary>
        /// A null Uri leaves the previous image in place; a new BitmapImage is created on each
        /// change.
        /// </summary>
        private void UpdateTongueBackground()
        {
            if (m_refPARTTongueBackground != null && this.TypedInterface != null && this.TypedInterface.TongueBackground != null)
            {
                m_refPARTTongueBackground.Source = new BitmapImage(this.TypedInterface.TongueBackground);
            }
        }

        /// <summary>
        /// The four header images map Released to the button's Normal image and Pressed to its
        /// Pressed image. The "Opened" variants go to the checked images, because checked means the
        /// tongue is open. Unlike the tongue background, null values are assigned through.
        /// </summary>
        private void UpdateReleasedHeaderBackground()
        {
            if (m_refPARTHeaderButton != null && this.TypedInterface != null)
            {
                m_refPARTHeaderButton.NormalUncheckedImage = this.TypedInterface.ReleasedHeaderBackground;
            }
        }

        private void UpdatePressedHeaderBackground()
        {
            if (m_refPARTHeaderButton != null && this.TypedInterface != null)
            {
                m_refPARTHeaderButton.PressedUncheckedImage = this.TypedInterface.PressedHeaderBackground;
            }
        }

        private void UpdateReleasedOpenedHeaderBackground()
        {
            if (m_refPARTHeaderButton != null && this.TypedInterface != null)
            {
                m_refPARTHeaderButton.NormalCheckedImage = this.TypedInterface.ReleasedOpenedHeaderBackground;
            }
        }

        private void UpdatePressedOpenedHeaderBackground()
        {
            if (m_refPARTHeaderButton != null && this.TypedInterface != null)
            {
                m_refPARTHeaderButton.PressedCheckedImage = this.TypedInterface.PressedOpenedHeaderBackground;
            }
        }

        /// <summary>
        /// A new SolidColorBrush is built from the A, R, G and B channels on every change.
        /// </summary>
        private void UpdateArrowColor()
        {
            if (m_refPARTArrow != null && this.TypedInterface != null)
            {
                IFWColor color = this.TypedInterface.ArrowColor;
                m_refPARTArrow.Fill = new SolidColorBrush(Color.FromArgb(color.A, color.R, color.G, color.B));
            }
        }
        
        /// <summary>
        /// With a null domain nothing is started, and UpdateAvailableLanguages still clears the
        /// list.
        /// </summary>
        private void InitializeTemplatePartsFromDomainComponent(ILanguageChooserContract domain)
        {
            if (domain != null)
            {
                domain.Start();
            }

            this.UpdateAvailableLanguages();
            this.UpdtaeSelectedLanguage();
        }

        /// <summary>
        /// A second pass that moves the first list item whose DefaultValue.Data equals
        /// DefaultLanguage into the presenter. It is skipped when DefaultLanguage is an empty
        /// string; a null DefaultLanguage is not equal to String.Empty, so the pass still runs in
        /// that case.
        /// </summary>
        private void UpdtaeSelectedLanguage()
        {
            if (this.DomainComponent != null && 
                m_refPARTAvailableLanguages != null &&
                m_refPARTSelectedLanguage != null &&
                this.DomainComponent.DefaultLanguage != String.Empty)
            {
                for (int i = 0; i < m_refPARTAvailableLanguages.Items.Count; ++i)
                {
                    LanguageVM curLanguage = m_refPARTAvailableLanguages.Items[i] as LanguageVM;
                    if (curLanguage != null)
                    {
                        if ((String)curLanguage.Language.DefaultValue.Data == this.DomainComponent.DefaultLanguage)
                        {
                            m_refPARTAvailableLanguages.Items.Remove(curLanguage);
                            m_refPARTSelectedLanguage.Content = curLanguage;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears the list and refills it from the domain's languages. A language whose RuntimeData
        /// equals DefaultLanguage is placed in the presenter and every other one is listed.
        /// Example: [en, fr, de] with default "fr" puts fr in the presenter and leaves [en, de] in
        /// the list. If several match, the last one ends up in the presenter. If none match, the
        /// presenter keeps its old content.
        /// </summary>
        private void UpdateAvailableLanguages()
        {
            if (m_refPARTAvailableLanguages != null)
            {
                m_refPARTAvailableLanguages.Items.Clear();
                if (this.DomainComponent != null && this.DomainComponent.Languages != null)
                {
                    foreach (LanguageVM language in this.DomainComponent.Languages)
                    {
                        if ((String)language.Language.RuntimeData == this.DomainComponent.DefaultLanguage && m_refPARTSelectedLanguage != null)
                        {
                            m_refPARTSelectedLanguage.Content = language;
                        }
                        else
                        {
                            m_refPARTAvailableLanguages.Items.Add(language);
                        }
                    }
                }
            }
        }

        #endregion


        #region Behavior

            #region Animation

        /// <summary>
        /// Builds a 500 ms ease-in-out opening. The tongue grows from 0 to count × 83 along the
        /// opening axis. At the same time the margin on the side facing away from the anchor goes
        /// negative by the same amount, so the tongue's net layout size stays 0 and it overlaps
        /// neighbouring content instead of enlarging the control. Example: 4 listed items,
        /// UpToDown, give Height 0→332 and bottom margin 0→-332. The arrow turns from the closed
        /// angle to the opened angle.
        /// </summary>
        private void StartOpeningAnimation()
        {
            if (m_refPARTTongue != null && m_refPARTAvailableLanguages != null && this.TypedInterface != null)
            {
                QuadraticEase easingFunction = new QuadraticEase();
                easingFunction.EasingMode = EasingMode.EaseInOut;

                Storyboard storyboard = new Storyboard();

                // arrow rotation animation
                RotateTransform rotateTransform = this.GetRotateTransform(m_refPARTArrow);

                // After UpdateDirection the current arrow angle is taken as closed and 180° is
                // added for the open state.
                if (!m_dOpenedAngle.HasValue || !m_dClosedAngle.HasValue)
                {
                    m_dClosedAngle = rotateTransform.Angle;
                    m_dOpenedAngle = m_dClosedAngle + 180;
                }

                // This animation is started directly on the transform with BeginAnimation, not
                // through the storyboard.
                DoubleAnimation rotateTransformAngleAnimation = new DoubleAnimation(m_dClosedAngle.Value, m_dOpenedAngle.Value, new Duration(TimeSpan.FromMilliseconds(500)));
                Storyboard.SetTarget(rotateTransformAngleAnimation, rotateTransform);
                Storyboard.SetTargetProperty(rotateTransformAngleAnimation, new PropertyPath(RotateTransform.AngleProperty));

                // tongue margin animation
                ThicknessAnimation tongueMarginAnimation = null;
                switch (this.TypedInterface.Direction)
                {
                    case OpeningDirection.UpToDown:
                        // The negative margin sits on the side opposite the anchor edge that
                        // UpdateDirection chose. UpToDown is anchored Top, grows downward and so
                        // takes a negative bottom margin; the other cases follow the same rule.
                        tongueMarginAnimation = new ThicknessAnimation(new Thickness(), new Thickness(0, 0, 0, -m_refPARTAvailableLanguages.Items.Count * m_dFlagContainerWidth), new Duration(TimeSpan.FromMilliseconds(500)));
                        break;
                    case OpeningDirection.DownToUp:
                        tongueMarginAnimation = new ThicknessAnimation(new Thickness(), new Thickness(0, -m_refPARTAvailableLanguages.Items.Count * m_dFlagContainerWidth, 0, 0), new Duration(TimeSpan.FromMilliseconds(500)));
                        break;
                    case OpeningDirection.RightToLeft:
                        tongueMarginAnimation = new ThicknessAnimation(new Thickness(), new Thickness(-m_refPARTAvailableLanguages.Items.Count * m_dFlagContainerWidth, 0, 0 ,0), new Duration(TimeSpan.FromMilliseconds(500)));
                        break;
                    case OpeningDirection.LeftToRight:
                        tongueMarginAnimation = new ThicknessAnimation(new Thickness(), new Thickness(0, 0, -m_refPARTAvailableLanguages.Items.Count * m_dFlagContainerWidth, 0), new Duration(TimeSpan.FromMilliseconds(500)));
                        break;
                }

                if (tongueMarginAnimation != null)
                {
                    Storyboard.SetTarget(tongueMarginAnimation, m_refPARTTongue);
                    Storyboard.SetTargetProperty(tongueMarginAnimation, new PropertyPath(FrameworkElement.MarginProperty));
                    tongueMarginAnimation.EasingFunction = easingFunction;
                }

                // tongue dimension animation
                DoubleAnimation tongueDimensionAnimation = new DoubleAnimation(0, m_refPARTAvailableLanguages.Items.Count * m_dFlagContainerWidth, new Duration(TimeSpan.FromMilliseconds(500)));
                Storyboard.SetTarget(tongueDimensionAnimation, m_refPARTTongue);

                // Vertical directions animate Height and horizontal ones animate Width, which is
                // the axis UpdateDirection left at 0. The item count is read once at this point,
                // so languages added while the tongue is open do not resize it.
                switch (this.TypedInterface.Direction)
                {
                    case OpeningDirection.UpToDown:
                        Storyboard.SetTargetProperty(tongueDimensionAnimation, new PropertyPath(FrameworkElement.HeightProperty));
                        break;
                    case OpeningDirection.DownToUp:
                        Storyboard.SetTargetProperty(tongueDimensionAnimation, new PropertyPath(FrameworkElement.HeightProperty));
                        break;
                    case OpeningDirection.RightToLeft:
                        Storyboard.SetTargetProperty(tongueDimensionAnimation, new PropertyPath(FrameworkElement.WidthProperty));
                        break;
                    case OpeningDirection.LeftToRight:
                        Storyboard.SetTargetProperty(tongueDimensionAnimation, new PropertyPath(FrameworkElement.WidthProperty));
                        break;
                }
                
                tongueDimensionAnimation.EasingFunction = easingFunction;

                // add tongue animations to storyboard
                if (tongueMarginAnimation != null)
                {
                    storyboard.Children.Add(tongueMarginAnimation);
                }
                storyboard.Children.Add(tongueDimensionAnimation);

                // start animation
                rotateTransform.BeginAnimation(RotateTransform.AngleProperty, rotateTransformAngleAnimation);
                // FrameworkElement.BeginStoryboard uses SnapshotAndReplace, so this replaces any
                // earlier storyboard's hold on the tongue's Margin and size.
                this.BeginStoryboard(storyboard);
            }
        }

        /// <summary>
        /// Reverses the opening over 500 ms. The margin animation has no From, so it runs from the
        /// current margin back to zero thickness. The size animation starts from the tongue's
        /// actual size, so the tongue shrinks from whatever is shown even after an interrupted
        /// opening. If no angles are cached, the current arrow angle is taken as opened and 180°
        /// less as closed.
        /// </summary>
        private void StartClosingAnimation()
        {
            if (m_refPARTTongue != null && m_refPARTAvailableLanguages != null && this.TypedInterface != null)
            {
                QuadraticEase easingFunction = new QuadraticEase();
                easingFunction.EasingMode = EasingMode.EaseInOut;

                Storyboard storyboard = new Storyboard();

                // arrow rotation animation
                RotateTransform rotateTransform = this.GetRotateTransform(m_refPARTArrow);

                if (!m_dOpenedAngle.HasValue || !m_dClosedAngle.HasValue)
                {
                    m_dOpenedAngle = rotateTransform.Angle;
                    m_dClosedAngle = m_dOpenedAngle - 180;
                }

                DoubleAnimation rotateTransformAngleAnimation = new DoubleAnimation(m_dOpenedAngle.Value, m_dClosedAngle.Value, new Duration(TimeSpan.FromMilliseconds(500)));
                Storyboard.SetTarget(rotateTransformAngleAnimation, rotateTransform);
                Storyboard.SetTargetProperty(rotateTransformAngleAnimation, new PropertyPath(RotateTransform.AngleProperty));

                // tongue margin animation
                ThicknessAnimation tongueMarginAnimation = new ThicknessAnimation(new Thickness(), new Duration(TimeSpan.FromMilliseconds(500)));
                Storyboard.SetTarget(tongueMarginAnimation, m_refPARTTongue);
                Storyboard.SetTargetProperty(tongueMarginAnimation, new PropertyPath(FrameworkElement.MarginProperty));
                tongueMarginAnimation.EasingFunction = easingFunction;

                // tongue dimension animation
                DoubleAnimation tongueDimensionAnimation = new DoubleAnimation(0, new Duration(TimeSpan.FromMilliseconds(500)));
                Storyboard.SetTarget(tongueDimensionAnimation, m_refPARTTongue);

                switch (this.TypedInterface.Direction)
                {
                    case OpeningDirection.UpToDown:
                    case OpeningDirection.DownToUp:
                        // ActualHeight is used instead of the item count, which keeps closing
                        // correct even if the list changed while the tongue was open.
                        tongueDimensionAnimation.From = m_refPARTTongue.ActualHeight;
                        Storyboard.SetTargetProperty(tongueDimensionAnimation, new PropertyPath(FrameworkElement.HeightProperty));
                        break;
                    case OpeningDirection.RightToLeft:
                    case OpeningDirection.LeftToRight:
                        tongueDimensionAnimation.From = m_refPARTTongue.ActualWidth; 
                        Storyboard.SetTargetProperty(tongueDimensionAnimation, new PropertyPath(FrameworkElement.WidthProperty));
                        break;
                }

                tongueDimensionAnimation.EasingFunction = easingFunction;

                // add tongue animations to storyboard
                storyboard.Children.Add(tongueDimensionAnimation);
                storyboard.Children.Add(tongueMarginAnimation); 

                // start animation
                rotateTransform.BeginAnimation(RotateTransform.AngleProperty, rotateTransformAngleAnimation);
                this.BeginStoryboard(storyboard);
            }
        }

        /// <summary>
        /// Returns the first RotateTransform in the element's TransformGroup and adds one if the
        /// group has none. If there is no render transform at all, or only the default identity
        /// one, a new group holding a rotation is installed. Any other kind of existing render
        /// transform leaves the result null.
        /// </summary>
        private RotateTransform GetRotateTransform(UIElement element)
        {
            RotateTransform result = null;
            TransformGroup transfoGroup = element.RenderTransform as TransformGroup;

            if (transfoGroup != null)
            {
                // The first RotateTransform found is reused, so repeated animations turn the same
                // transform and the cached angles always refer to it.
                IEnumerable<Transform> rotateTransfos = transfoGroup.Children.Where(tr => tr is RotateTransform);
                if (rotateTransfos.Count() > 0)
                {
                    result = rotateTransfos.First() as RotateTransform;
                }
                else
                {
                    // The new rotation is appended after the group's existing transforms, so it is
                    // applied last.
                    result = new RotateTransform();
                    ((element.RenderTransform as TransformGroup)).Children.Add(result);
                }
            }
            else if (element.RenderTransform == null || element.RenderTransform == Transform.Identity)
            {
                // Transform.Identity is the default RenderTransform of a UIElement, so an arrow
                // with no transform of its own comes through this branch.
                TransformGroup newTransfoGroup = new TransformGroup();
                result = new RotateTransform();
                newTransfoGroup.Children.Add(result);

                // The new rotation has Angle 0 and centre (0,0), so it turns about the arrow's
                // top-left corner unless RenderTransformOrigin moves that point.
                element.RenderTransform = newTransfoGroup;
            }

            return result;
        }

            #endregion 
        #endregion 


    }
}
