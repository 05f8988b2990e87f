namespace Scene.Plugin.Composer
{
    /// <summary>
    /// Images shown in the scene panel's message boxes.
    /// </summary>
    public static class ApplicationImages
    {
        public const string Error = "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png";
        public const string Warning = "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/warning.png";
    }
}
