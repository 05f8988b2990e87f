using System;
using System.Collections.Generic;
using System.IO;

namespace SellaNex.IO
{
    /// <summary>
    /// Represente un object des arguments de l'événément relatif à 
    /// la découverte des clefs USB
    /// </summary>
    public class IFWUsbEventArgs : EventArgs
    {
        /// <summary>
        /// Définit que la clef est apparu/disparu
        /// </summary>
        public bool IsPlugged { get; internal set; }

        /// <summary>
        /// La liste des clefs USB détectées
        /// </summary>
        public List<DriveInfo> NewDrives { get; internal set; }
    }
}
