/*
 * Declares a service that looks up style infos for a view type: the default style, every style for
 * that view, or one style by name.
 */
using SellaNex.Assets.Infos;
using SellaNex.ServicesLocator.Interfaces;
using System;
using System.Collections.Generic;

namespace SellaNex.Assets.Services
{
    public interface IIFWStylesLibrary : IIFWService, IIFWServicesClient
    {
        IFWStyleInfos GetDefaultStyle(Type refViewType);
        List<IFWStyleInfos> ListStylesForView(Type refViewType);
        IFWStyleInfos GetStyleByName(Type refViewType, string strStyleName);
    }
}
