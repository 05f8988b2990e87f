/*
 * Event data that carries a new descriptor path; the constructor sets it once and handlers can
 * only read it.
 */
using System;

namespace SellaNex.Assets.ExternalAssets.Descriptor
{
    public class DescriptorPathEventArgs : EventArgs
    {
        public string NewDescriptorPath { get; private set; }
        public DescriptorPathEventArgs(string strNewDescriptorPath)
        {
            this.NewDescriptorPath = strNewDescriptorPath;
        }
    }
}
