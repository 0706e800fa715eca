/*
 * The default styles of the controls that set DefaultStyleKey are in this assembly's
 * Themes/Generic.xaml.
 */
using System.Windows;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
