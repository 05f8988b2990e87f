namespace SellaNex.WebBrowser
{
    /**
    * <summary>
    * Enumération contenant les etats du player Youtube. 
    * Playing : en cours de lecture,
    * Stopped : fini ou arreté,
    * Paused : en pause.
    * </summary>
    */
    public enum YoutubePlayerState
    {
           /// <summary>
           /// The values are the same as in FlashPlayerState, so both state enums map to the same
           /// numbers.
           /// </summary>
           Playing=0,
           Stopped=1,
           Paused=2
    }
}
