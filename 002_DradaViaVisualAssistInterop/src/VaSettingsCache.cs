/*
 * Reads the native engine's settings and colour palette through the IVaService function table held
 * in mService, and caches them in fields of this partial class. UpdateCache reads each bool, dword
 * and string setting through the three public-style getters, passing the field's current value as
 * the default. UpdateColorsCache asks for colour pairs index by index until the service answers
 * zero, turning each COLORREF into a WPF colour and a frozen brush. It then replaces both arrays
 * at once. Every getter copies mService into a local and returns the caller's default when it is
 * null. GetVaRegistryValue reads the registry instead of the service and turns any failure into
 * the default.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace DradaVia.VisualAssist.Interop
{
    /// <summary>
    /// The part of VaSettings that reads the native engine's service.
    /// </summary>
    public partial class VaSettings
    {
        /// <summary>
        /// May be null, so callers must test it before calling through the table, as every method
        /// below does.
        /// </summary>
        internal unsafe IVaService* Service
        {
            get { return mService; }
        }

        /// <summary>
        /// Refreshes every cached setting from the service; without a service the cache keeps its
        /// values.
        /// </summary>
        private unsafe void UpdateCache()
        {
            if (mService == null)
                return;

            // Each read passes the field's own value as the default, so the service is asked for a
            // name with what the cache already holds as the fallback.
            m_enableVA = GetBoolSetting("enableVA", m_enableVA);
            m_ActiveSyntaxColoring = GetBoolSetting("ActiveSyntaxColoring", m_ActiveSyntaxColoring);
            m_bEnhColorSourceWindows = GetBoolSetting("EnhColorSourceWindows", m_bEnhColorSourceWindows);
            m_bEnhColorObjectBrowser = GetBoolSetting("EnhColorObjectBrowser", m_bEnhColorObjectBrowser);
            m_bEnhColorTooltips = GetBoolSetting("EnhColorTooltips", m_bEnhColorTooltips);
            m_bEnhColorViews = GetBoolSetting("EnhColorViews", m_bEnhColorViews);
            m_bEnhColorFindResults = GetBoolSetting("EnhColorFindResults", m_bEnhColorFindResults);
            m_bEnhColorListboxes = GetBoolSetting("EnhColorListboxes", m_bEnhColorListboxes);
            m_bEnhColorWizardBar = GetBoolSetting("EnhColorWizardBar", m_bEnhColorWizardBar);
            m_bLocalSymbolsInBold = GetBoolSetting("LocalSymbolsInBold", m_bLocalSymbolsInBold);
            m_bStableSymbolsInItalics = GetBoolSetting("StableSymbolsInItalics", m_bStableSymbolsInItalics);
            m_bColorBuildOutput = GetBoolSetting("ColorBuildOutput", m_bColorBuildOutput);
            m_bFormatDoxygenTags = GetBoolSetting("FormatDoxygenTags", m_bFormatDoxygenTags);
            m_bEnableEnhancedMacroExpansion = GetBoolSetting("EnableEnhancedMacroExpansion", m_bEnableEnhancedMacroExpansion);
            m_bEnableFormatEnhancedMacroExpansion = GetBoolSetting("EnableFormatEnhancedMacroExpansion", m_bEnableFormatEnhancedMacroExpansion);
            m_bEnableEnhancedMacroExpansionKeepBoth = GetBoolSetting("EnableEnhancedMacroExpansionKeepBoth", m_bEnableEnhancedMacroExpansionKeepBoth);
            m_bEnableEnhancedMacroExpansionUseLastContext = GetBoolSetting("EnableEnhancedMacroExpansionUseLastContext", m_bEnableEnhancedMacroExpansionUseLastContext);
            m_bSimpleWordHighlight = GetBoolSetting("SimpleWordHighlight", m_bSimpleWordHighlight);
            m_bFindResultHighlight = GetBoolSetting("FindResultHighlight", m_bFindResultHighlight);
            // Dword settings round-trip through uint and back to int without overflow checking by
            // default, so a stored -1 goes out as 0xFFFFFFFF and 0xFFFFFFFF comes back as -1.
            m_ColorBuildOutputBg = (int)GetDwordSetting("ColorBuildOutputBg", (uint)m_ColorBuildOutputBg);
            m_CurrentLineVisualStyle = (int)GetDwordSetting("CurrentLineVisualStyle", (uint)m_CurrentLineVisualStyle);
            m_CurrentLineBorderStyle = (int)GetDwordSetting("CurrentLineBorderStyle", (uint)m_CurrentLineBorderStyle);
            m_IdeVersion = (int)GetDwordSetting("IdeVersion", (uint)m_IdeVersion);
            m_IdeVersionMinor = (int)GetDwordSetting("IdeVersionMinor", (uint)m_IdeVersionMinor);
            m_useTomatoBackground = GetBoolSetting("UseTomatoBackground", m_useTomatoBackground);
            m_showQuickActionsOnHover = GetBoolSetting("ShowQuickActionsOnHover", m_showQuickActionsOnHover);
            m_mouseClickCommands = (int)GetDwordSetting("MouseClickCommands", (uint)m_mouseClickCommands);
            m_mouseWheelCommands = (int)GetDwordSetting("MouseWheelCommands", (uint)m_mouseWheelCommands);
            m_bEnableShaderSupport = GetBoolSetting("EnableShaderSupport", m_bEnableShaderSupport);
            m_bDoOldStyleMainMenu = GetBoolSetting("DoOldStyleMainMenu", m_bDoOldStyleMainMenu);
            // A null string from the service keeps the current extensions list.
            m_sShaderExtensions = GetStringSetting("ShaderExtensions", m_sShaderExtensions);
            m_bEnableCudaSupport = GetBoolSetting("EnableCudaSupport", m_bEnableCudaSupport);
            m_sCudaExtensions = GetStringSetting("CudaExtensions", m_sCudaExtensions);
        }

        /// <summary>
        /// Refreshes the colour pairs (foreground, background) and their brushes, index by index
        /// until the service has no more; without a service the cache keeps its values.
        /// </summary>
        private unsafe void UpdateColorsCache()
        {
            if (mService == null)
                return;

            // The new pairs are gathered in local lists and assigned only after the loop, so
            // m_colors and m_color_brushes are never seen half filled. If the service returns 0
            // for index 0, both become empty arrays rather than keeping their old contents.
            var colors = new List<Tuple<System.Windows.Media.Color, System.Windows.Media.Color>>();
            var brushes = new List<Tuple<System.Windows.Media.Brush, System.Windows.Media.Brush>>();
            uint fore, back;
            // Index 0 is asked for too, and the count is whatever the service reports. colors[i]
            // and brushes[i] always describe the same pair.
            for (int index = 0; mService->GetColor(index, &fore, &back) != 0; index++)
            {
                var pair = Tuple.Create(ToColor(fore), ToColor(back));
                colors.Add(pair);
                var foreBrush = new System.Windows.Media.SolidColorBrush(pair.Item1);
                var backBrush = new System.Windows.Media.SolidColorBrush(pair.Item2);
                // A frozen WPF brush is immutable and can be used from threads other than the one
                // that built it.
                foreBrush.Freeze();
                backBrush.Freeze();
                brushes.Add(Tuple.Create<System.Windows.Media.Brush, System.Windows.Media.Brush>(foreBrush, backBrush));
            }

            m_colors = colors.ToArray();
            m_color_brushes = brushes.ToArray();
        }

        /// <summary>
        /// A COLORREF holds red in the low byte.
        /// </summary>
        private static System.Windows.Media.Color ToColor(uint colorRef)
        {
            // The high byte is dropped and FromRgb sets alpha to 255. For example, 0x00336699
            // gives red 0x99, green 0x66 and blue 0x33.
            return System.Windows.Media.Color.FromRgb((byte)colorRef, (byte)(colorRef >> 8), (byte)(colorRef >> 16));
        }

        [return: MarshalAs(UnmanagedType.I1)]
        public unsafe bool GetBoolSetting(string name, [MarshalAs(UnmanagedType.I1)] bool defaultValue)
        {
            // The pointer is read once, so the null test and the call use the same table even if
            // mService changes in between.
            IVaService* svc = mService;
            if (svc == null)
                return defaultValue;

            // fixed pins the string and yields a pointer to its UTF-16 characters, which .NET
            // keeps null-terminated, so the native side can read it as a wide C string.
            fixed (char* pName = name)
                return svc->GetBoolSetting(pName, defaultValue ? (byte)1 : (byte)0) != 0;
        }

        public unsafe uint GetDwordSetting(string name, uint defaultValue)
        {
            IVaService* svc = mService;
            if (svc == null)
                return defaultValue;

            fixed (char* pName = name)
                return svc->GetDwordSetting(pName, defaultValue);
        }

        /// <summary>
        /// A setting the service does not hold reads as the fallback.
        /// </summary>
        private unsafe string GetStringSetting(string name, string defaultValue)
        {
            IVaService* svc = mService;
            if (svc == null)
                return defaultValue;

            fixed (char* pName = name)
                return VaManagedService.TakeString(svc->GetStringSetting(pName)) ?? defaultValue;
        }

        /// <summary>
        /// Reads a value under the settings key of this IDE version; a missing key or value, or one
        /// that does not convert to T, gives the fallback.
        /// </summary>
        public T GetVaRegistryValue<T>(string name, T defaultValue)
        {
            try
            {
                // A null key makes the ?. yield a null value, which falls through to the default;
                // using accepts null.
                using (RegistryKey key = OpenVaRegistryKey(false))
                {
                    object value = key?.GetValue(name);
                    if (value != null)
                        return (T)Convert.ChangeType(value, typeof(T));
                }
            }
            catch (Exception)
            {
            }

            return defaultValue;
        }
    }
}
