/*
 * Template action that writes a configured container style name onto visuals that can hold a
 * container.
 */
using SellaNex.Assets.Visuals;

namespace SellaNex.Assets.Templates.Generic.Actions
{
    public class IFWTemplateSetContainerStyleAction<T> : IFWTemplateAction<T> where T : IFWVisualVM
    {
        #region Properties

        protected string m_refAwaitedContainerStyleName;
        public string AwaitedContainerStyleName
        {
            get { return m_refAwaitedContainerStyleName; }
            set
            {
                if (m_refAwaitedContainerStyleName != value)
                {
                    m_refAwaitedContainerStyleName = value;
                    NotifyPropertyChanged("AwaitedContainerStyleName");
                }
            }
        }
        #endregion

        #region Constructors

        public IFWTemplateSetContainerStyleAction()
        {
        }
        #endregion

        #region Methods

        #region API
        /// <summary>
        /// Only IFWContainableVisualVM visuals are changed, and all others get the shared
        /// EmptyResult. The name is assigned even when it is null, and a non-empty result with
        /// AffectsContainerStyle set is returned.
        /// </summary>
        public override IFWTemplatesApplyResult Apply(T refVisual, IFWTemplateContext refContext)
        {
            IFWContainableVisualVM refContainableVisual = refVisual as IFWContainableVisualVM;
            if (refContainableVisual != null)
            {
                refContainableVisual.DesiredContainerStyle = AwaitedContainerStyleName;

                return new IFWTemplatesApplyResult { AffectsContainerStyle = true };
            }
            return IFWTemplatesApplyResult.EmptyResult;
        }

        /// <summary>
        /// Clearing the name raises PropertyChanged if it was set, before the base clears the
        /// locator.
        /// </summary>
        public override void Dispose()
        {
            AwaitedContainerStyleName = null;
            base.Dispose();
        }
        #endregion

        #endregion
    }
}
