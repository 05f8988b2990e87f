using System.Windows;

// The template of the triggers and actions control and the views of the panel, its thumbs and the trigger's
// actions edition are in Themes/Generic.xaml of this assembly.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
