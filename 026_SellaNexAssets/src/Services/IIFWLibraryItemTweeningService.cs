/*
 * Declares a service that animates a double-valued property of a library item toward a target
 * value over a given duration.
 */
using SellaNex.Assets.Common;
using SellaNex.ServicesLocator.Interfaces;
using System;

namespace SellaNex.Assets.Services
{
    public interface IIFWLibraryItemTweeningService : IIFWService
    {
        void AnimateProperty(IFWAbstractLibraryItem refSource, string strPropertyName, double dTargetValue, TimeSpan timDuration);
    }
}
