/*
 * Carries a dataset error's message text, set only through the internal constructor and read
 * through Message.
 */
namespace SellaNex.Network.Datasets
{
    public class IFWDataSetErrorEventArgs : System.EventArgs
    {
        private string message;

        internal IFWDataSetErrorEventArgs(string message)
        {
            this.message = message;
        }

        public string Message
        {
            get { return message; }
        }
    }
}
