using System.Windows.Media;

using SellaNex.MVVM.ViewModel;

namespace SellaNex.ServicesLocator.Loggers
{
    /// <summary>
    /// Message View Model
    /// </summary>
    public class MessageVM : IFWViewModel
    {
        #region Fields
        /// <summary>
        /// Message to display.
        /// </summary>
        protected string m_refMessage = string.Empty;
        /// <summary>
        /// Color for this message to display. 
        /// </summary>
        protected Color m_refColor = Colors.White;
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the Message value of this View Model.
        /// </summary>
        public string Message
        {
            get { return this.m_refMessage; }
            set
            {
                string refOldMessageValue = this.m_refMessage;
                // The new value is stored, then the hook runs, then bindings are notified, then
                // the typed event is raised with the old and new values. If the text is unchanged,
                // none of these steps run.
                if (this.ValidateMessageChange(refOldMessageValue, value))
                {
                    m_refMessage = value;
                    // Called after the field is stored, so an override sees the new value in both
                    // the argument and the property.
                    this.HandleMessageChanged(refOldMessageValue, this.m_refMessage);
                    this.NotifyPropertyChanged("Message");
                    this.RaiseMessageChanged(refOldMessageValue, this.m_refMessage);
                }
            }
        }
        /// <summary>
        /// Occurs when the value of the Message property has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> MessageChanged;

        /// <summary>
        /// Raises the Message Changed event.
        /// </summary>
        /// <param name="refOldValue"> The old value of the Message property.</param>
        /// <param name="refNewValue"> The new value of the Message property.</param>
        protected void RaiseMessageChanged(string refOldValue, string refNewValue)
        {
            // The handler is read twice, so a handler removed on another thread between the check
            // and the call could leave it null; the logger only sets values on the UI thread.
            if (this.MessageChanged != null)
            {
                MessageChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Determines if Message property can be changed.
        /// </summary>
        /// <param name="refOldValue"> Old Value of the Message value.</param>
        /// <param name="refRequestedValue"> Requested Value of the Message value.</param>
        /// <returns> A boolean value that indicates if the change is possible.</returns>
        protected virtual bool ValidateMessageChange(string refOldValue, string refRequestedValue)
        {
            // Ordinal string comparison: null and empty count as different, so setting null on an
            // empty message raises both notifications.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles a change of the Message property.
        /// </summary>
        /// <param name="refOldValue"> Old Value of the Message value.</param>
        /// <param name="refNewValue"> New Value of the Message value.</param>
        protected virtual void HandleMessageChanged(string refOldValue, string refNewValue)
        {
        }

        /// <summary>
        /// Gets or sets the Color of this View Model.
        /// </summary>
        public Color Color
        {
            get { return this.m_refColor; }
            set
            {
                Color refOldColorValue = this.m_refColor;
                // Same order as Message: store, hook, binding notice, typed event. Color is a
                // struct compared by value, so setting the same colour again changes nothing.
                if (this.ValidateColorChange(refOldColorValue, value))
                {
                    m_refColor = value;
                    this.HandleColorChanged(refOldColorValue, this.m_refColor);
                    this.NotifyPropertyChanged("Color");
                    this.RaiseColorChanged(refOldColorValue, this.m_refColor);
                }
            }
        }
        /// <summary>
        /// Occurs when the value of the Color property has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<Color> ColorChanged;

        /// <summary>
        /// Raises the Color Changed event.
        /// </summary>
        /// <param name="refOldValue"> The old value of the Color property.</param>
        /// <param name="refNewValue"> The new value of the Color property.</param>
        protected void RaiseColorChanged(Color refOldValue, Color refNewValue)
        {
            if (this.ColorChanged != null)
            {
                ColorChanged(this, new IFWPropertyChangedEventArgs<Color>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Determines if Color property can be changed.
        /// </summary>
        /// <param name="refOldValue"> Old Value of the Color value.</param>
        /// <param name="refRequestedValue"> Requested Value of the Color value.</param>
        /// <returns> A boolean value that indicates if the change is possible.</returns>
        protected virtual bool ValidateColorChange(Color refOldValue, Color refRequestedValue)
        {
            // Colours are equal when all channels match, including alpha, so a colour that differs
            // only in transparency counts as a change.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles a change of the Color property.
        /// </summary>
        /// <param name="refOldValue"> Old Value of the Color value.</param>
        /// <param name="refNewValue"> New Value of the Color value.</param>
        protected virtual void HandleColorChanged(Color refOldValue, Color refNewValue)
        {
        }
        #endregion
    }
}
