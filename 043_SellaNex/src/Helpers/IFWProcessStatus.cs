/*
 * Four process states, implicitly numbered from Idle at 0 to Exited at 3, so Idle is the default
 * value.
 */
using SellaNex.Diagnostics;
using SellaNex.IO;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;

namespace SellaNex.Helpers
{
    public enum IFWProcessStatus
    {
        Idle,
        Running,
        Failed,
        Exited
    }
}
