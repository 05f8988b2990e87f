using System.Windows;

// The template of the scene structure tree and the views of the panel and its nodes are in
// Themes/Generic.xaml of this assembly.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
