/*
 * Event arguments that carry one string, fixed when constructed.
 */
using System;

namespace SellaNex.Assets.Web.AssetViews
{
    public class StringEventArgs : EventArgs
  {
    /// <summary>
    /// Readonly, so event handlers cannot reassign it.
    /// </summary>
    public readonly string Value;

    public StringEventArgs(string value)
    {
      Value = value;
    }
  }
}
