/*
 * Adds a Caption string, initially empty, to the default argument editor. Assigning a different
 * value first notifies bindings through NotifyPropertyChanged and then raises CaptionChanged with
 * the old and new text.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common
{
    public class AnimationResetAtEndArgumentEditor : DefaultActionArgumentEditor
    {
        #region Properties

        protected string m_refCaption = "";
        public string Caption
        {
            get { return m_refCaption; }
            set
            {
                var lOldValue = m_refCaption;
                // Strings compare by value, so assigning the same text raises nothing, while null
                // and the initial empty string count as different values.
                if (m_refCaption != value)
                {
                    m_refCaption = value;
                    NotifyPropertyChanged("Caption");

                    RaiseCaptionChanged(lOldValue, m_refCaption);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<string> CaptionChanged;
        protected void RaiseCaptionChanged(string refOldValue, string refNewValue)
        {
            var lhEventHandler = CaptionChanged;
            if (lhEventHandler != null)
            {
                lhEventHandler(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        #endregion // Properties

        public AnimationResetAtEndArgumentEditor(IIFWServicesLocator refServicesLocator, DesignActionArgumentVM refDesignActionArgument) 
            : base(refServicesLocator, refDesignActionArgument)
        {
        }
    }
}
