namespace SellaNex.WebBrowser
{
    /**
    * <summary>
    * Enumération contenant les etats du player Flash. 
    * Playing : en cours de lecture,
    * Stopped : fini ou arreté,
    * Paused : en pause.
    * </summary>
    */
    public enum FlashPlayerState
    {
           /// <summary>
           /// The explicit values fix each state to a number that stays the same if members are
           /// reordered.
           /// </summary>
           Playing=0,
           Stopped=1,
           Paused=2
    }
}
