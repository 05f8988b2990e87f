using System.Windows;

// The templates of the inspector's controls, the views of its panels and its type editors are in
// Themes/Generic.xaml of this assembly.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
