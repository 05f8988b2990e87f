using System.Windows;

// The template of the presentation tree control and the views of the spaces toolbar item, the tree and
// its nodes are in Themes/Generic.xaml of this assembly.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
