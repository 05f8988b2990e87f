namespace SellaNex.Presentation.Model.MashUp
{
    /// <summary>
    /// Delegate used to finalize the injected model after injections.
    /// </summary>
    /// <param name="refInjectedModel">Injected MashupItemModel.</param>
    public delegate void FinalizeInjectedModel(MashupItemModel refInjectedModel);
}
