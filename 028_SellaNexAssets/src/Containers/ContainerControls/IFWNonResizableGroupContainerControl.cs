/*
 * Keeps CustomMargin at minus half the view model's height and width, so the content can be pulled
 * back around its centre point. The margin is recomputed whenever the inherited
 * groupCollectionViewVM reports an actual height or width change. Handlers are attached in
 * OnApplyTemplate and detached in Dispose.
 */
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Assets.Containers.ContainerControls
{
    [Attributes.IFWViewControlDefinition(InterfaceType = typeof(IFWNonResizableGroupContainerVM))]
    public class IFWNonResizableGroupContainerControl : IFWAbstractGroupContainerControl
    {
        /// <summary>
        /// Defaults to -1 on every side until UpdateCustomMargin first runs; each change goes
        /// through OnCustomMarginChanged.
        /// </summary>
        public static readonly System.Windows.DependencyProperty CustomMarginProperty = System.Windows.DependencyProperty.Register("CustomMargin", typeof(System.Windows.Thickness), typeof(IFWNonResizableGroupContainerControl),
                                new System.Windows.FrameworkPropertyMetadata(new System.Windows.Thickness(-1,-1,-1,-1), OnCustomMarginChanged));

        public System.Windows.Thickness CustomMargin
        {
            get { return (System.Windows.Thickness)GetValue(CustomMarginProperty); }
            set { SetValue(CustomMarginProperty, value); }
        }
        private static void OnCustomMarginChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            IFWNonResizableGroupContainerControl control = (IFWNonResizableGroupContainerControl)d;
            System.Windows.Thickness oldValue = (System.Windows.Thickness)e.OldValue;
            System.Windows.Thickness newValue = control.CustomMargin;
            control.OnCustomMarginChanged(oldValue, newValue);
        }
        /// <summary>
        /// Empty hook that subclasses can override to react to the old and new margin.
        /// </summary>
        protected virtual void OnCustomMarginChanged(System.Windows.Thickness oldCustomMargin, System.Windows.Thickness newCustomMargin)
        {

        }

        public override void OnApplyTemplate()
        {
            // Detach from the instance current before the base template runs, then attach to the
            // one current after it, so handlers are never left attached twice.
            if (groupCollectionViewVM != null)
            {
                groupCollectionViewVM.ActualHeightChanged -= OnActualHeightChanged;
                groupCollectionViewVM.ActualWidthChanged -= OnActualWidthChanged;
            }
            base.OnApplyTemplate();
            if (groupCollectionViewVM != null)
            {
                groupCollectionViewVM.ActualHeightChanged += OnActualHeightChanged;
                groupCollectionViewVM.ActualWidthChanged += OnActualWidthChanged;
            }
        }
        /// <summary>
        /// Both size handlers ignore the reported value and rebuild the margin from the view
        /// model's Height and Width.
        /// </summary>
        protected void OnActualWidthChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            UpdateCustomMargin();
        }

        protected void OnActualHeightChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            UpdateCustomMargin();
        }

        protected virtual void UpdateCustomMargin()
        {
            var intVM = this.Interface as IFWAbstractGroupContainerVM;
            // If Interface is not an IFWAbstractGroupContainerVM, the margin keeps its previous
            // value.
            if (intVM != null)
            {
                // For example, Height 40 and Width 100 give a margin of (-50, -20, -50, -20).
                double tb = -intVM.Height / 2;
                double lr = -intVM.Width / 2;
                CustomMargin = new System.Windows.Thickness(lr, tb, lr, tb);
            }
        }
        public override void Dispose()
        {
            // Unsubscribe before the base cleanup runs, so the view model no longer calls into a
            // disposed control.
            if (groupCollectionViewVM != null)
            {
                groupCollectionViewVM.ActualHeightChanged -= OnActualHeightChanged;
                groupCollectionViewVM.ActualWidthChanged -= OnActualWidthChanged;
            }
            base.Dispose();
        }
    }
}
