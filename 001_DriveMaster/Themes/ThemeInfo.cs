using System.Windows;

// The default styles of the program's own controls (ImageButton) are in Themes/Generic.xaml
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
