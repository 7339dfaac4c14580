/*
 * Switches the app's WPF resources between light, dark and high-contrast looks by editing the
 * merged dictionaries inside the first application-level merged dictionary. The code expects index
 * 0 of that inner list to hold the main SolidBrushes dictionary. The high-contrast branches
 * replace the first two entries, while the other paths replace only the first and retarget the
 * panel dictionary's Source in place. The panel choice lives in the shared static VoicePanelTheme
 * and is saved to and read from ClientConfigManager under VoicePanel/PanelTheme. Each method body
 * catches and logs its exceptions instead of throwing.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Evritra.Voice.Common;
using Application = System.Windows.Application;
using Path = System.IO.Path;

namespace Evritra.Voice.VoiceViewModel
{
    public class ThemeManager
    {
        /// <summary>
        /// Captured once, when the type is first used. Application.Current must exist by then and
        /// have at least one merged dictionary, or the type initializer throws and no member of
        /// ThemeManager can be used afterwards.
        /// </summary>
        private static ResourceDictionary _appResourceDictionary = Application.Current.Resources.MergedDictionaries[0];
        /// <summary>
        /// The light and dark file names contain the "VoicePanelLight" and "VoicePanelDark" markers
        /// that the lookups below search for. Renaming a file stops those lookups from finding its
        /// dictionary.
        /// </summary>
        private static string _panelLightResoucePath = "pack://application:,,,/GlobalPresenter;component/Themes/CommonResources/Cognitive/VoicePanelLightResources.xaml";
        private static string _panelDarkResoucePath = "pack://application:,,,/GlobalPresenter;component/Themes/CommonResources/Cognitive/VoicePanelDarkResources.xaml";
        private static string _panelHighContrastPath = "pack://application:,,,/GlobalPresenter;component/Themes/CommonResources/Cognitive/VoicePanelHighcontrastResources.xaml";

        /// <summary>
        /// Shared panel theme. The ChangeVoicePanel methods and InitVoicePanelTheme write it, and
        /// OnHighContrastChanged reads it to restore the panel once high contrast ends.
        /// </summary>
        public static ThemeType VoicePanelTheme = ThemeType.Light;

        private static void InitVoicePanelTheme()
        {
            try
            {
                // Reads the saved preference with "Light" as the fallback. If the stored text
                // doesn't parse, TryParse still overwrites VoicePanelTheme with
                // default(ThemeType), and any value other than Light or Dark leaves the
                // dictionaries untouched.
                Enum.TryParse<ThemeType>(ClientConfigManager.Instance.Read("VoicePanel", "PanelTheme", "Light"), out VoicePanelTheme);

                switch (VoicePanelTheme)
                {
                    case ThemeType.Light:
                       
                        // Retargets the dark panel dictionary in place instead of adding a new
                        // one, so the merged list keeps its length and order. If the panel is
                        // already light, nothing matches and nothing changes.
                        var changeThemeResource_dark = _appResourceDictionary.MergedDictionaries.FirstOrDefault(r => r.Source.OriginalString.Contains("VoicePanelDark"));
                        if (changeThemeResource_dark != null)
                        {
                            changeThemeResource_dark.Source = new Uri(_panelLightResoucePath, UriKind.RelativeOrAbsolute);
                        }
                        break;
                    case ThemeType.Dark:                        
                        var changeThemeResource_Light = _appResourceDictionary.MergedDictionaries.FirstOrDefault(r => r.Source.OriginalString.Contains("VoicePanelLight"));
                        if (changeThemeResource_Light != null)
                        {
                            changeThemeResource_Light.Source = new Uri(_panelDarkResoucePath, UriKind.RelativeOrAbsolute);
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error("ThemeManager", nameof(InitVoicePanelTheme), "Failed for {0}", e.Message);
            }
        }

        public static void ChangeVoicePanelToLightTheme()
        {
            try
            {               
                // Matches on the Source string. When the panel is already light or the
                // high-contrast panel is loaded, nothing matches and only the preference below
                // changes. A merged dictionary without a Source makes the lambda throw, which the
                // catch logs.
                var changeThemeResource = _appResourceDictionary.MergedDictionaries.FirstOrDefault(r => r.Source.OriginalString.Contains("VoicePanelDark"));
                if(changeThemeResource != null)
                {
                    changeThemeResource.Source = new Uri(_panelLightResoucePath, UriKind.RelativeOrAbsolute);
                }

                // The preference is set and saved even when no dictionary was swapped. A choice
                // made under high contrast is therefore applied later by OnHighContrastChanged,
                // and by InitVoicePanelTheme on the next load.
                VoicePanelTheme = ThemeType.Light;
                ClientConfigManager.Instance.Write("VoicePanel", "PanelTheme", VoicePanelTheme.ToString());
            }
            catch (Exception e)
            {
                Logger.Instance.Error("ThemeManager", nameof(ChangeVoicePanelToLightTheme), "Failed for {0}", e.Message);
            }
        }

        public static void ChangeVoicePanelToDarkTheme()
        {
            try
            {               
                // Mirror of the light case: the dictionary whose source names the light panel gets
                // the dark panel URI.
                var changeThemeResource = _appResourceDictionary.MergedDictionaries.FirstOrDefault(r => r.Source.OriginalString.Contains("VoicePanelLight"));
                if (changeThemeResource != null)
                {
                    changeThemeResource.Source = new Uri(_panelDarkResoucePath, UriKind.RelativeOrAbsolute);
                }

                VoicePanelTheme = ThemeType.Dark;
                ClientConfigManager.Instance.Write("VoicePanel", "PanelTheme", VoicePanelTheme.ToString());
            }
            catch (Exception e)
            {
                Logger.Instance.Error("ThemeManager", nameof(ChangeVoicePanelToDarkTheme), "Failed for {0}", e.Message);
            }
        }

        public static void ChangeAppToLightTheme()
        {
            try
            {
                // Unlike FirstOrDefault, First throws InvalidOperationException when no dictionary
                // matches, and the catch logs it. No dictionary is modified here.
                var changeThemeResource = _appResourceDictionary.MergedDictionaries.First(r => r.Source.OriginalString.Contains("VoicePanelDark"));

            }
            catch (Exception e)
            {
                Logger.Instance.Error("ThemeManager", nameof(ChangeAppToLightTheme), "Failed for {0}", e.Message);
            }
        }

        public static void ChangeAppToDarkTheme()
        {
            try
            {                
                // Same lookup as in ChangeAppToLightTheme, with the same exception when nothing
                // matches, and no change to any dictionary.
                var changeThemeResource = _appResourceDictionary.MergedDictionaries.First(r => r.Source.OriginalString.Contains("VoicePanelDark"));
            }
            catch (Exception e)
            {
                Logger.Instance.Error("ThemeManager", nameof(ChangeAppToDarkTheme), "Failed for {0}", e.Message);
            }
        }

        public static void LoadThemeResources()
        {
            try
            {
                Logger.Instance.Info("ThemeManager", "SystemParameters_StaticPropertyChanged", "Begin and IsHighcontrast = {0}", SystemParameters.HighContrast);
                
                if (SystemParameters.HighContrast)
                {
                    // Removing index 0 twice drops the first two entries. With only one merged
                    // dictionary, the first removal succeeds and the second throws
                    // ArgumentOutOfRangeException, leaving the list one entry shorter.
                    _appResourceDictionary.MergedDictionaries.RemoveAt(0);
                    _appResourceDictionary.MergedDictionaries.RemoveAt(0);

                    ResourceDictionary voicePanelHignContrastdict = new ResourceDictionary();
                    voicePanelHignContrastdict.Source = new Uri(_panelHighContrastPath, UriKind.RelativeOrAbsolute);
                    // Both inserts go to index 0, so the later one lands first. Afterwards the
                    // high-contrast SolidBrushes are at index 0 and the high-contrast panel
                    // dictionary is at index 1.
                    _appResourceDictionary.MergedDictionaries.Insert(0, voicePanelHignContrastdict);

                    ResourceDictionary mainContrastdict = new ResourceDictionary();
                    mainContrastdict.Source = new Uri("pack://application:,,,/GlobalPresenter;component/Themes/HighContrast/Resources/SolidBrushes.xaml", UriKind.RelativeOrAbsolute);
                    _appResourceDictionary.MergedDictionaries.Insert(0, mainContrastdict);
                }
                else
                {
                    // Normal contrast: only the main brushes entry at index 0 is removed. The
                    // panel dictionary stays and is retargeted in place by InitVoicePanelTheme
                    // from the saved preference.
                    _appResourceDictionary.MergedDictionaries.RemoveAt(0);
                    InitVoicePanelTheme();

                    ResourceDictionary mainContrastdict = new ResourceDictionary();
                    // The light SolidBrushes go in at index 0 whatever the panel theme, so the
                    // main brushes stay light even with a dark panel.
                    mainContrastdict.Source = new Uri("pack://application:,,,/GlobalPresenter;component/Themes/Light/Resources/SolidBrushes.xaml", UriKind.RelativeOrAbsolute);
                    _appResourceDictionary.MergedDictionaries.Insert(0, mainContrastdict);
                    
                }
                Logger.Instance.Info("ThemeManager", "SystemParameters_StaticPropertyChanged", "End");
            }
            catch (Exception e)
            {
                Logger.Instance.Error("ThemeManager", "SystemParameters_StaticPropertyChanged", "Failed for {0}", e.Message);
            }
        }

        /// <summary>
        /// Same high-contrast branch as LoadThemeResources. In the normal branch, the panel is
        /// restored from the in-memory VoicePanelTheme instead of the saved setting, and the lookup
        /// searches for "HighContrast" instead of the light or dark markers.
        /// </summary>
        public static void OnHighContrastChanged()
        {
            try
            {
                Logger.Instance.Info("ThemeManager", "SystemParameters_StaticPropertyChanged", "Begin and IsHighcontrast = {0}", SystemParameters.HighContrast);             

                if (SystemParameters.HighContrast)
                {
                    _appResourceDictionary.MergedDictionaries.RemoveAt(0);
                    _appResourceDictionary.MergedDictionaries.RemoveAt(0);

                    ResourceDictionary voicePanelHignContrastdict = new ResourceDictionary();
                    voicePanelHignContrastdict.Source = new Uri(_panelHighContrastPath, UriKind.RelativeOrAbsolute);
                    _appResourceDictionary.MergedDictionaries.Insert(0, voicePanelHignContrastdict);
                   
                    ResourceDictionary mainContrastdict = new ResourceDictionary();
                    mainContrastdict.Source = new Uri("pack://application:,,,/GlobalPresenter;component/Themes/HighContrast/Resources/SolidBrushes.xaml", UriKind.RelativeOrAbsolute);
                    _appResourceDictionary.MergedDictionaries.Insert(0, mainContrastdict);
                }
                else
                {
                    // Drops the main brushes entry at index 0, leaving the remaining dictionaries
                    // for the switch below to search.
                    _appResourceDictionary.MergedDictionaries.RemoveAt(0);                   

                    switch(VoicePanelTheme)
                    {
                        case ThemeType.Light:
                            // Contains is an ordinal, case-sensitive match on "HighContrast". The
                            // first remaining dictionary whose Source carries that exact text gets
                            // the light panel URI; if none does, the panel is left as it is.
                            var changeThemeResource = _appResourceDictionary.MergedDictionaries.FirstOrDefault(r => r.Source.OriginalString.Contains("HighContrast"));
                            if (changeThemeResource != null)
                            {
                                changeThemeResource.Source = new Uri(_panelLightResoucePath, UriKind.RelativeOrAbsolute);
                            }
                            break;
                        case ThemeType.Dark:
                            // Same lookup as the Light case, but it retargets the match to the
                            // dark panel URI.
                            var changeThemeResource_Dark = _appResourceDictionary.MergedDictionaries.FirstOrDefault(r => r.Source.OriginalString.Contains("HighContrast"));
                            if (changeThemeResource_Dark != null)
                            {
                                changeThemeResource_Dark.Source = new Uri(_panelDarkResoucePath, UriKind.RelativeOrAbsolute);
                            }
                            break;
                    }

                    // As in LoadThemeResources, the light SolidBrushes return to index 0 for both
                    // panel themes. Each branch removes as many entries as it inserts, so toggling
                    // high contrast on and off keeps the list length stable.
                    ResourceDictionary mainContrastdict = new ResourceDictionary();
                    mainContrastdict.Source = new Uri("pack://application:,,,/GlobalPresenter;component/Themes/Light/Resources/SolidBrushes.xaml", UriKind.RelativeOrAbsolute);
                    _appResourceDictionary.MergedDictionaries.Insert(0, mainContrastdict);
                }
                Logger.Instance.Info("ThemeManager", "SystemParameters_StaticPropertyChanged", "End");
            }
            catch (Exception e)
            {
                Logger.Instance.Error("ThemeManager", "SystemParameters_StaticPropertyChanged", "Failed for {0}", e.Message);
            }
        }
    }
}
