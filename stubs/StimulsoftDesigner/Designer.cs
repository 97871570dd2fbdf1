/*
 * Stand-in for the Stimulsoft WPF designer (compile-level): the designer control that wndEditor
 * shows and the option, theme and settings types its constructor sets. Only the members the
 * designer calls; the settings are plain values that nothing reads.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using Stimulsoft.Report;

namespace Stimulsoft.Client.Designer
{
    public class StiDesignerControl : Control
    {
        public StiReport Report { get; set; }

        /// <summary>
        /// Does nothing in this stub, whereas the real designer control rebuilds the data
        /// dictionary it shows.
        /// </summary>
        public void InvokeRefreshDictionary()
        {
        }
    }
}

namespace Stimulsoft.Base.Theme
{
    public enum StiThemeAppearance { Light, Dark }
    public enum StiThemeAccentColor { Blue, Desert }
    public enum StiUIIconSet { Monoline, FluentStandard }

    public static class StiUXTheme
    {
        public static void ApplyNewTheme(StiThemeAppearance appearance, StiThemeAccentColor accent, System.Drawing.Color color, bool refresh)
        {
        }

        public static void ApplyNewIconSet(StiUIIconSet iconSet, bool refresh)
        {
        }
    }
}

namespace Stimulsoft.Base
{
    public enum StiLevel { Basic, Standard, Professional }

    public static class StiSettings
    {
        private static readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public static void Set(string section, string key, object value)
        {
            Values[section + "." + key] = value;
        }

        /// <summary>
        /// Writes nothing out in this stub, so set values last only for the process. The library's
        /// Save stores the settings.
        /// </summary>
        public static void Save()
        {
        }
    }
}

namespace Stimulsoft.Report
{
    public enum StiAutoSynchronizeMode { None, IfDataSourcesEmpty, Always }

    public static class StiOptions
    {
        public static class Localization
        {
            public static void Load(string path)
            {
            }
        }

        public static class Dictionary
        {
            public static StiAutoSynchronizeMode AutoSynchronize;
        }

        public static class Designer
        {
            public static bool CanCustomizeRibbon;

            public static class Toolbars
            {
                public static class StandardToolbar
                {
                    public static bool ShowReportOpen, ShowReportNew;
                }
            }

            public static class Ribbon
            {
                public static bool ShowTabLayout, ShowTabPage, ShowTabPreview, ShowTabHome, ShowMainMenuReportOpen,
                    ShowMainMenuReportSave, ShowAbout, ShowHelp, ShowLocalizationMenu, ShowMainMenuClose, ShowMainMenuExit,
                    ShowMainMenuNew, ShowMainMenuRecentFiles, ShowMainMenuReportNew, ShowMainMenuReportPreview,
                    ShowMainMenuReportSaveAs, ShowMainMenuReportSetup, ShowQuickReportSave, ShowQuickReportOpen, ShowOfficeButton;
            }

            public static class PropertyGrid
            {
                public static Stimulsoft.Base.StiLevel PropertyLevel;
            }
        }
    }
}
