using System.Windows;

// The default styles of this assembly's controls and the views of its view models are in Themes/Generic.xaml.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
