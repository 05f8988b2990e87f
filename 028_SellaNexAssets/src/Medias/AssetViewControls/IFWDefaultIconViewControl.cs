using System.Windows;
using System.Windows.Controls;

using SellaNex.Interfaces;
using SellaNex.Controls;
using SellaNex.Controls.Common;
using SellaNex.Assets.Common;
using SellaNex.Assets.ViewControls;

namespace SellaNex.Assets.Medias.AssetViewControls
{
    /// <summary>
    /// Représente un contrôle affichant l'icône d'un Asset.<br/>
    /// L'icône est obtenue à partir de l'interface <see cref="IIFWIconable"/> spécifiée dans la propriété <see cref="Iconable"/>.
    /// </summary>
    [TemplatePart(Name = _strPARTIcon, Type = typeof(Image))]
    public class IFWDefaultIconViewControl : IFWAbstractViewControl<IFWAbstractViewVM>
    {
        #region Constants

        private const string _strPARTIcon = "PART_Icon";

        #endregion Constants

        #region Fields

        protected Image m_refPARTIcon;

        #endregion Fields

        #region Properties

        /// <summary>
        /// La variable <see cref="DependencyProperty"/> associée à la propriété <see cref="Iconable" />.
        /// </summary>
        public static readonly DependencyProperty IconableProperty =
            DependencyProperty.Register("Iconable", typeof(IIFWIconable), typeof(IFWDefaultIconViewControl),
                new FrameworkPropertyMetadata(null, OnIconableChanged));

        /// <summary>
        /// Obtient ou définit l'interface <see cref="IIFWIconable"/> utilisée pour obtenir l'icône de l'Asset.
        /// </summary>
        /// <value>
        /// Interface représentant l'icône utilisée pour afficher l'Asset. La valeur par défaut est un valeur nulle.
        /// </value>
        public IIFWIconable Iconable
        {
            get { return (IIFWIconable)GetValue(IconableProperty); }
            set { SetValue(IconableProperty, value); }
        }

        private static void OnIconableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The new value is read back from the property rather than from the event arguments,
            // so it reflects any coercion applied to the stored value.
            IFWDefaultIconViewControl refThis = (IFWDefaultIconViewControl)d;
            IIFWIconable refOldIconable = (IIFWIconable)e.OldValue;
            IIFWIconable refNewIconable = refThis.Iconable;

            refThis.OnIconableChanged(refOldIconable, refNewIconable);
        }

        /// <summary>
        /// Overrides should call this base version or call UpdateIcon themselves, otherwise a new
        /// Iconable never reaches the image part.
        /// </summary>
        protected virtual void OnIconableChanged(IIFWIconable refOldIconable, IIFWIconable refNewIconable)
        {
            UpdateIcon();
        }
        
        /// <summary>
        /// La variable <see cref="DependencyProperty"/> associée à la propriété <see cref="IsLargeIcon" />.
        /// </summary>
        public static readonly DependencyProperty IsLargeIconProperty =
            DependencyProperty.Register("IsLargeIcon", typeof(bool), typeof(IFWDefaultIconViewControl),
                new FrameworkPropertyMetadata(false, OnIsLargeIconChanged));

        /// <summary>
        /// Obtient ou définit un booléen indiquant si la grande ou la petite icône est affichée.
        /// </summary>
        /// <value>
        /// Valeur du booléen contrôlant l'affichage de la grande ou de la petite icône de l'Asset.
        /// La valeur par défaut indique que la petite icône de l'asset est affichée.
        /// </value>
        public bool IsLargeIcon
        {
            get { return (bool)GetValue(IsLargeIconProperty); }
            set { SetValue(IsLargeIconProperty, value); }
        }

        private static void OnIsLargeIconChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWDefaultIconViewControl refThis = (IFWDefaultIconViewControl)d;
            bool bOldIsLargeIconValue = (bool)e.OldValue;
            bool bNewIsLargeIconValue = refThis.IsLargeIcon;

            refThis.OnIsLargeIconChanged(bOldIsLargeIconValue, bNewIsLargeIconValue);
        }

        /// <summary>
        /// Switching between the large and small icon rebuilds the image source from scratch;
        /// nothing is cached between the two sizes.
        /// </summary>
        protected virtual void OnIsLargeIconChanged(bool bOldIsLargeIcon, bool bNewIsLargeIcon)
        {
            UpdateIcon();
        }

        #endregion Properties

        #region Constructor(s)

        /// <summary>
        /// Constructeur statique.
        /// </summary>
        static IFWDefaultIconViewControl()
        {
            // Override the metadata of the DefaultStyleKeyProperty because this class is not directly derived from Control.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(IFWDefaultIconViewControl), new FrameworkPropertyMetadata(typeof(IFWDefaultIconViewControl)));
        }

        /// <summary>
        /// Initialise une nouvelle instance de la classe <see cref="IFWDefaultIconViewControl"/>.
        /// </summary>
        public IFWDefaultIconViewControl()
            : base()
        {
            // The icon keeps its own size, so resizing this control does not push a new size to
            // the view model.
            m_bHasToUpdateViewVMSizeWhenResizeControl = false;
        }

        #endregion Constructor(s)

        #region Methods

        #region IFWAbstractViewControl methods

        /// <summary>
        /// Until this runs the icon part is null and UpdateIcon does nothing, so icon values set
        /// before the template is applied are only shown once the view model initializes the parts.
        /// </summary>
        protected override void GetTemplateParts()
        {
            m_refPARTIcon = GetTemplateChild(_strPARTIcon) as Image;
        }

        protected override void ClearTemplateParts()
        {
            m_refPARTIcon = null;
        }

        protected override void BindToTemplateParts()
        {
        }

        protected override void UnbindFromTemplateParts()
        {
        }

        /// <summary>
        /// Every view model that is attached gets one reference added and loses it when detached,
        /// which keeps the reference count balanced over any number of swaps, including to null.
        /// </summary>
        protected override void OnTypedInterfaceChanged(
            IFWAbstractViewVM refOldValue, IFWAbstractViewVM refNewValue)
        {
            // Remove & add references for disposable domain objects.
            if (refOldValue != null)
                refOldValue.RemoveReference(null);
            if (refNewValue != null)
                refNewValue.AddReference(null);
        }

        protected override void InitializeTemplatePartsFromAssetViewVM(IFWAbstractViewVM refAssetViewVM)
        {
            UpdateIcon();
        }

        #endregion IFWAbstractViewControl methods

        /// <summary>
        /// Met à jour l'icône affichée à l'écran à chaque nouvelle mise à jour des propriétés <see cref="Iconable"/> ou <see cref="IsLargeIcon"/>.
        /// </summary>
        protected virtual void UpdateIcon()
        {
            // Checks if icon part exists.
            if (m_refPARTIcon == null)
                return;

            // Resets the icon.
            m_refPARTIcon.Source = null;

            // Checks if iconable interface exists.
            if ((Iconable == null) || (Iconable.Icon == null))
                return;

            // Loads the appropriate icon.
            try
            {
                // A failed load leaves Source null because it was cleared just before, so a bad
                // icon shows nothing rather than the previous icon.
                m_refPARTIcon.Source = IsLargeIcon ?
                    new System.Windows.Media.Imaging.BitmapImage(Iconable.Icon.Large) :
                    new System.Windows.Media.Imaging.BitmapImage(Iconable.Icon.Small);
            }
            // Ignores invalid icon files.
            catch (System.Exception refExcept)
            {
                // The failure is logged only as a warning, so a broken icon file never stops the
                // rest of the view from working.
                Helpers.IFWLoggerHelper.WriteErrorEntry(
                    ServicesLocator, @"IFWDefaultIconViewControl: Can't set icon", refExcept,
                    SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.Medium);
            }
        }

        #endregion Methods
    }
}
