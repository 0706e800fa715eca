/*
 * Loads a skin into the application's resources. A skin is a folder of XAML resource dictionaries;
 * SetSkin loads the folder's "<configName>.xaml" (which merges the skin's other files by relative
 * Source). The splash skin and the main skin stay side by side; a file of a name loaded earlier
 * (the Red or Blue skin's SkinConfig) gives that dictionary only its own resources (the colour,
 * PrimaryBrush, which the templates use as a DynamicResource), so the templates, and the screens
 * and pages built from them, stay.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;

namespace ObreVel.Managers
{
    public class SkinManager
    {
        private const string SKIN_FILE_EXTENSION = ".xaml";

        /// <summary>
        /// Loads skinPath + configName + ".xaml" (skinPath ends with a backslash, as the
        /// DefinedValues skin folders do) into Application.Current.Resources.
        /// </summary>
        public void SetSkin(string skinPath, string configName)
        {
            ResourceDictionary skin = new ResourceDictionary();
            skin.Source = new Uri(Path.GetFullPath(skinPath + configName + SKIN_FILE_EXTENSION), UriKind.Absolute);

            Collection<ResourceDictionary> dictionaries = Application.Current.Resources.MergedDictionaries;
            for (int i = dictionaries.Count - 1; i >= 0; i--)
            {
                Uri source = dictionaries[i].Source;
                if (source != null && source.IsAbsoluteUri &&
                    String.Equals(Path.GetFileNameWithoutExtension(source.LocalPath), configName, StringComparison.OrdinalIgnoreCase))
                {
                    foreach (object key in skin.Keys)
                    {
                        dictionaries[i][key] = skin[key];
                    }
                    return;
                }
            }
            dictionaries.Add(skin);
        }
    }
}
