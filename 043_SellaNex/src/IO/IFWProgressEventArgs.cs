using System;

namespace SellaNex.IO
{
    /// <summary>
    /// Represente un object des arguments pour l'événement 
    /// de progression des copies
    /// </summary>
    public class IFWProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Définit si l'état de la copie a changé (Cancelled, Done, Failed )
        /// </summary>
        public bool StateChanged { get; internal set; }

        /// <summary>
        /// Le nouvel état de la copie
        /// </summary>
        public IFWCopyState NewState { get; internal set; }
    }
}
