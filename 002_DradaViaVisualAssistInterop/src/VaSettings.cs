/*
 * Wraps an unmanaged IVaService pointer and exposes its settings as properties, then defines the
 * event-argument classes used with text views, buffers, markers, find state, quick actions and
 * tests. Init stores the pointer, calls UpdateCache and records whether a service is attached.
 * Most properties return fields directly, while mini help, current-line and column-indicator
 * settings call GetBoolSetting or GetDwordSetting on every read. FireSettingsChanged calls
 * UpdateCache and then raises OnSettingsChanged, and FireColorsChanged only calls
 * UpdateColorsCache. The registry helpers open a key under HKEY_CURRENT_USER whose path depends on
 * the stored IDE version.
 */
using System;
using Microsoft.VisualStudio;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Security;
using Microsoft.VisualStudio.TextManager.Interop;
using System.IO;
using Microsoft.VisualStudio.Text.Operations;
using Microsoft.Win32.SafeHandles;
using System.Runtime.CompilerServices;

namespace DradaVia.VisualAssist.Interop
{
    /// <summary>
    /// Synchronized wrapper for IVaService. With minimal caching for efficiency.
    /// </summary>
    [ComVisible(false)]
    public partial class VaSettings
    {

        /// <summary>
        /// Raised only by FireCheckMinihelpHeight, which calls no cache update first, so handlers
        /// read settings exactly as they stand.
        /// </summary>
        public event EventHandler<EventArgs> OnCheckMinihelpHeight;
        /// <summary>
        /// Raised by FireSettingsChanged after UpdateCache, and by Init when a non-null service is
        /// passed and the IDE version is at least 15.
        /// </summary>
        public event EventHandler<EventArgs> OnSettingsChanged;

        /// <summary>
        /// Backing fields returned as-is by the matching properties; reading a property never calls
        /// into the service, so callers see whatever these fields held when last assigned.
        /// </summary>
        private bool m_enableVA;
        private bool m_ActiveSyntaxColoring;
        private bool m_bEnhColorSourceWindows;
        private bool m_bEnhColorObjectBrowser;
        private bool m_bEnhColorTooltips;
        private bool m_bEnhColorViews;
        private bool m_bEnhColorFindResults;
        private bool m_bEnhColorListboxes;
        private bool m_bEnhColorWizardBar;
        private bool m_bLocalSymbolsInBold;
        private bool m_bStableSymbolsInItalics;
        private bool m_bColorBuildOutput;
        private bool m_bFormatDoxygenTags;
        private bool m_bEnableEnhancedMacroExpansion;
        private bool m_bEnableFormatEnhancedMacroExpansion;
        private bool m_bEnableEnhancedMacroExpansionKeepBoth;
        private bool m_bEnableEnhancedMacroExpansionUseLastContext;
        private bool m_bSimpleWordHighlight;
        private bool m_bFindResultHighlight;
        private int m_ColorBuildOutputBg;
        private int m_CurrentLineVisualStyle;
        private int m_CurrentLineBorderStyle;
        /// <summary>
        /// Drives both the registry path built by GetVaSubKeyInHKCU and the version-15 threshold in
        /// Init; it stays 0 until something assigns it.
        /// </summary>
        private int m_IdeVersion;
        private int m_IdeVersionMinor;
        private bool m_useTomatoBackground;
        private bool m_showQuickActionsOnHover;
        private int m_mouseClickCommands;
        private int m_mouseWheelCommands;
        private bool m_bEnableShaderSupport;
		private bool m_bDoOldStyleMainMenu;
        private string m_sShaderExtensions;
        private bool m_bEnableCudaSupport;
        private string m_sCudaExtensions;

        /// <summary>
        /// Pairs of colors exposed through VAColors; the array reference itself is handed out, so
        /// element changes made by one caller are seen by all.
        /// </summary>
        private Tuple<System.Windows.Media.Color, System.Windows.Media.Color>[] m_colors;

        private Tuple<System.Windows.Media.Brush, System.Windows.Media.Brush>[] m_color_brushes;

        /// <summary>
        /// Becomes true only when Init receives a non-null service; the constructor and Shutdown
        /// leave it false.
        /// </summary>
        private bool mAttachedToVA;
        /// <summary>
        /// Raw pointer to the service; Shutdown only nulls it, and nothing in this class releases
        /// it.
        /// </summary>
        private unsafe IVaService* mService;


        /// <summary>
        /// Static, so every instance reports the same limit, 1000, through MaxLineClassifyLength.
        /// </summary>
        private static int m_maxLineClassifyLength = 1000;


        /// <summary>
        /// Creates the wrapper, initially not attached to a service.
        /// </summary>
        public unsafe VaSettings()
        {
            mAttachedToVA = false;
            mService = null;

            // Routing through Init(null) runs UpdateCache with no service, leaves mAttachedToVA
            // false and raises no event, because the event needs a non-null service.
            Init(null);
        }


        /// <summary>
        /// The pointer is stored before UpdateCache so the refresh sees the new service, and the
        /// attached flag is set only afterwards. Example: Init(svc) that leaves m_IdeVersion at 14
        /// attaches and updates the cache but raises no OnSettingsChanged; at 15 or more the event
        /// fires.
        /// </summary>
        public unsafe void Init(IVaService* svc)
        {
            mService = svc;
            UpdateCache();
            mAttachedToVA = mService != null;

            if (mService != null && m_IdeVersion >= 15)
            {
                // Copying the delegate to a local first means a subscriber removed between the
                // null check and the call cannot cause a null invocation.
                EventHandler<EventArgs> handler = OnSettingsChanged;
                if (handler != null)
                    handler(this, EventArgs.Empty);
            }
        }


        /// <summary>
        /// Only detaches; the fields are left untouched, so properties backed by them keep
        /// returning their last values after shutdown.
        /// </summary>
        public unsafe void Shutdown()
        {
            mService = null;
            mAttachedToVA = false;
        }


        public int IdeVersion
        {
            get { return m_IdeVersion; }
        }

        public int IdeVersionMinor
        {
            get
            {
                return m_IdeVersionMinor;
            }
        }


        public bool VaEnabled
        {
            [return: MarshalAs(UnmanagedType.I1)]
            get
            {
                return m_enableVA;
            }
        }

        public bool EnableMiniHelp
        {
            [return: MarshalAs(UnmanagedType.I1)]
            get
            {
                // Read through GetBoolSetting on every access rather than from a field, with false
                // as the default.
                return GetBoolSetting("MiniHelpEnabled", false);
            }
        }

        public bool MiniHelpAtTop
        {
            [return: MarshalAs(UnmanagedType.I1)]
            get
            {
                return GetBoolSetting("MiniHelpAtTop", false);
            }
        }

        public int MiniHelpHeight
        {
            get
            {
                // Read on every access; the uint result, default 1, is cast to int.
                return (int)GetDwordSetting("MiniHelpHeight", 1u);
            }
        }


        public bool ActiveSyntaxColoring
        {
            [return: MarshalAs(UnmanagedType.I1)]
            get
            {
                return m_ActiveSyntaxColoring;
            }
        }

        public bool ColorSourceWindows
        {
            [return: MarshalAs(UnmanagedType.I1)]
            get
            {
                return m_bEnhColorSourceWindows;
            }
        }

        public bool ColorObjectBrowser
        {
            [return: MarshalAs(UnmanagedType.I1)]
            get
            {
                return m_bEnhColorObjectBrowser;
            }
        }

        public bool ColorTooltips
        {
            [return: MarshalAs(UnmanagedType.I1)]
            get
            {
                return m_bEnhColorTooltips;
            }
        }

        public bool ColorViews
        {
            [return: MarshalAs(UnmanagedType.I1)]
            get
            {
                return m_bEnhColorViews;
            }
        }

        public bool ColorFindResults
        {
            [return: MarshalAs(UnmanagedType.I1)]
            get
            {
                // True only when both flags are set; for example, find-result coloring on but view
                // coloring off yields false.
                return m_bEnhColorViews && m_bEnhColorFindResults;
            }
        }

        public bool ColorListboxes
        {
            [return: MarshalAs(UnmanagedType.I1)]
            get
            {
                return m_bEnhColorListboxes;
            }
        }

        public bool ColorNavBar
        {
            [return: MarshalAs(UnmanagedType.I1)]
            get
            {
                return m_bEnhColorWizardBar;
            }
        }

        public bool LocalSymbolsInBold
        {
            [return: MarshalAs(UnmanagedType.I1)]
            get
            {
                return m_bLocalSymbolsInBold;
            }
        }

        public bool StableSymbolsInItalics
        {
            [return: MarshalAs(UnmanagedType.I1)]
            get
            {
                return m_bStableSymbolsInItalics;
            }
        }

        public bool FormatDoxygenTags
        {
            [return: MarshalAs(UnmanagedType.I1)]
            get
            {
                return m_bFormatDoxygenTags;
            }
        }

        public bool EnableEnhancedMacroExpansion
        {
            [return: MarshalAs(UnmanagedType.I1)]
            get
            {
                return m_bEnableEnhancedMacroExpansion;
            }
        }

        public bool EnableFormatEnhancedMacroExpansion
        {
            [return: MarshalAs(UnmanagedType.I1)]
            get
            {
                return m_bEnableFormatEnhancedMacroExpansion;
            }
        }

        public bool EnableEnhancedMacroExpansionKeepBoth
        {
            [return: MarshalAs(UnmanagedType.I1)]
            get
            {
                return m_bEnableEnhancedMacroExpansionKeepBoth;
            }
        }

        public bool EnableEnhancedMacroExpansionUseLastContext
        {
            [return: MarshalAs(UnmanagedType.I1)]
            get
            {
                return m_bEnableEnhancedMacroExpansionUseLastContext;
            }
        }

        public bool SimpleWordHighlights
        {
            [return: MarshalAs(UnmanagedType.I1)]
            get
            {
                return m_bSimpleWordHighlight;
            }
        }

        public bool FindResultHighlights
        {
            [return: MarshalAs(UnmanagedType.I1)]
            get
            {
                return m_bFindResultHighlight;
            }
        }

        public bool EnableHighlightCurrentLine
        {
            [return: MarshalAs(UnmanagedType.I1)]
            get
            {
                // Queried on each read with default false, unlike the field-backed style
                // properties below it.
                return GetBoolSetting("CurrentLineMarker", false);
            }
        }

        public int CurrentLineVisualStyle
        {
            get
            {
                return m_CurrentLineVisualStyle;
            }
        }

        public int CurrentLineBorderStyle
        {
            get
            {
                return m_CurrentLineBorderStyle;
            }
        }

        public bool EnableColumnIndicator
        {
            [return: MarshalAs(UnmanagedType.I1)]
            get
            {
                return GetBoolSetting("ColumnIndicator", false);
            }
        }

        public int ColumnIndicatorColumn
        {
            get
            {
                // Queried on each read; the default column is 0.
                return (int)GetDwordSetting("ColumnIndicatorColumn", 0u);
            }
        }


        public int MaxLineClassifyLength
        {
            get
            {
                // Returns the shared static limit rather than a per-instance or service value.
                return m_maxLineClassifyLength;
            }
        }

        public bool ColorBuildOutput
        {
            [return: MarshalAs(UnmanagedType.I1)]
            get
            {
                return m_bColorBuildOutput;
            }
        }

        public int ColorBuildOutputBg
        {
            get
            {
                return m_ColorBuildOutputBg;
            }
        }

        public bool UseTomatoBackground
        {
            [return: MarshalAs(UnmanagedType.I1)]
            get
            {
                return m_useTomatoBackground;
            }
        }

        public bool ShowQuickActionsOnHover
        {
            [return: MarshalAs(UnmanagedType.I1)]
            get
            {
                return m_showQuickActionsOnHover;
            }
        }

        public int MouseClickCommands
        {
            get
            {
                return m_mouseClickCommands;
            }
        }

        public int MouseWheelCommands
        {
            get
            {
                return m_mouseWheelCommands;
            }
        }

        public bool EnableShaderSupport
        {
            [return: MarshalAs(UnmanagedType.I1)]
            get
            {
                return m_bEnableShaderSupport;
            }
        }

        public string ShaderExtensions
        {
            get
            {
                return m_sShaderExtensions;
            }
        }

        public bool EnableCudaSupport
        {
            [return: MarshalAs(UnmanagedType.I1)]
            get
            {
                return m_bEnableCudaSupport;
            }
        }

        public string CudaExtensions
        {
            get
            {
                return m_sCudaExtensions;
            }
        }

        public bool DoOldStyleMainMenu
        {
            [return: MarshalAs(UnmanagedType.I1)]
            get
            {
                return m_bDoOldStyleMainMenu;
            }
        }

        public Tuple<System.Windows.Media.Color, System.Windows.Media.Color>[] VAColors
        {
            get
            {
                // Returns the stored array itself, not a copy.
                return m_colors;
            }
        }

        public Tuple<System.Windows.Media.Brush, System.Windows.Media.Brush>[] VAColorBrushes
        {
            get
            {
                // Same sharing as VAColors: the brush array reference is returned directly.
                return m_color_brushes;
            }
        }


        /// <summary>
        /// UpdateCache runs before the event so handlers read refreshed field values; unlike Init,
        /// this raises the event regardless of IDE version or attachment.
        /// </summary>
        public void FireSettingsChanged()
        {
            UpdateCache();
            EventHandler<EventArgs> handler = OnSettingsChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }


        /// <summary>
        /// Raises the event without touching any cached state.
        /// </summary>
        public void FireCheckMinihelpHeight()
        {
            EventHandler<EventArgs> handler = OnCheckMinihelpHeight;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }


        /// <summary>
        /// Refreshes colors only and raises no event, so OnSettingsChanged subscribers are not told
        /// about color changes.
        /// </summary>
        public void FireColorsChanged()
        {
            UpdateColorsCache();
        }

        /// <summary>
        /// Gets whether the global IVaHelper is connected. Useful for utility processes such as test clientsto know they are actually sharing VA state.
        /// </summary>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.I1)]
        public bool IsAttachedToVA()
        {
            return mAttachedToVA;
        }


        public string GetVaSubKeyInHKCU()
        {
            // A fixed prefix followed by the decimal IDE version; a version of 17 gives a path
            // ending in VANet17, and before any version is stored it ends in VANet0.
            return "Software\\TelvoVan\\Visual Assist X\\VANet" + m_IdeVersion.ToString();
        }


        public RegistryKey OpenVaRegistryKey([MarshalAs(UnmanagedType.I1)] bool writable)
        {
            // A null subkey makes OpenVaRegistrySubKey open the root settings key itself.
            return OpenVaRegistrySubKey(null, writable);
        }

        public RegistryKey OpenVaRegistrySubKey(string subKey, [MarshalAs(UnmanagedType.I1)] bool writable)
        {
            string full = GetVaSubKeyInHKCU();

            // Null or empty subkeys are skipped so the root key is opened instead of a combined
            // path.
            if (!string.IsNullOrEmpty(subKey))
            {
                // Path.Combine joins the parts with a backslash on Windows, which is also the
                // registry path separator.
                full = Path.Combine(full, subKey);
            }

            // OpenSubKey returns null when the key does not exist, so callers must check for null;
            // the returned RegistryKey should be disposed by the caller.
            return Registry.CurrentUser.OpenSubKey(full, writable);
        }
    }



    /// <summary>
    /// An event raised when reclassification of a line/range/whole-file matters.
    /// </summary>
    [ComVisible(false)]
	public class ReclassifyEventArgs : EventArgs
    {
        /// <summary>
        /// The buffer whose lines, range or whole contents need reclassifying, stored as passed
        /// without a null check.
        /// </summary>
        private IVsTextBuffer mVsTextBuffer;

        public ReclassifyEventArgs(IVsTextBuffer vsTextBuffer)
        {
            mVsTextBuffer = vsTextBuffer;
        }

        public IVsTextBuffer VsTextBuffer
        {
            get { return mVsTextBuffer; }
        }
    }


    [ComVisible(false)]
    public class VsTextViewEventArgs : EventArgs
    {
        /// <summary>
        /// The text view the event concerns; every view-based event class below derives from this.
        /// </summary>
        private IVsTextView _vsTextView;

        public VsTextViewEventArgs(IVsTextView vsTextView)
        {
            _vsTextView = vsTextView;
        }

        public IVsTextView VsTextView
        {
            get { return _vsTextView; }
        }
    }

    /// <summary>
    /// Describes a marker placed in a view; the two constructors differ in whether a line is
    /// supplied.
    /// </summary>
    [ComVisible(false)]
    public class MarkerAddedEventArgs : VsTextViewEventArgs
    {
        private int _markerType;
        private int _markerId;
        private int _pos;
        private int _length;
        private int _line;

        /// <summary>
        /// Here offsetIntoLine is stored in the Pos field, so Pos is an offset within Line rather
        /// than a buffer-wide position.
        /// </summary>
        public MarkerAddedEventArgs(IVsTextView vsTextView, int markerType, int markerId, int offsetIntoLine, int length, int line)
            : base(vsTextView)
        {
            _markerType = markerType;
            _markerId = markerId;
            _pos = offsetIntoLine;
            _length = length;
            _line = line;
        }

        public MarkerAddedEventArgs(IVsTextView vsTextView, int markerType, int markerId, int pos, int length)
            : base(vsTextView)
        {
            _markerType = markerType;
            _markerId = markerId;
            _pos = pos;
            _length = length;
            // -1 records that no line was given, so consumers should treat Pos as standing alone
            // when Line is -1.
            _line = -1;
        }

        public int MarkerType
        {
            get { return _markerType; }
        }

        public int MarkerId
        {
            get { return _markerId; }
        }

        public int Pos
        {
            get { return _pos; }
        }

        public int Length
        {
            get { return _length; }
        }

        public int Line
        {
            get { return _line; }
        }
    }

    [ComVisible(false)]
    public class MarkerRemovedEventArgs : VsTextViewEventArgs
    {
        private int _markerType;
        private int _markerId;
        private int _lineStart;
        private int _lineEnd;

        /// <summary>
        /// Stores the line range exactly as given; no ordering of start and end is checked.
        /// </summary>
        public MarkerRemovedEventArgs(IVsTextView vsTextView, int markerType, int markerId, int lineStart, int lineEnd)
            : base(vsTextView)
        {
            _markerType = markerType;
            _markerId = markerId;
            _lineStart = lineStart;
            _lineEnd = lineEnd;
        }

        public int MarkerType
        {
            get { return _markerType; }
        }

        public int MarkerId
        {
            get { return _markerId; }
        }

        public int LineStart
        {
            get { return _lineStart; }
        }

        public int LineEnd
        {
            get { return _lineEnd; }
        }
    }

    [ComVisible(false)]
    public class FindStateUpdatedEventArgs : VsTextViewEventArgs
    {
        private string _findWhat;
        private int _wholeWord;
        private int _matchCase;
        private int _regExp;

        /// <summary>
        /// The three options arrive as integers and are stored unchanged; the properties below turn
        /// them into booleans.
        /// </summary>
        public FindStateUpdatedEventArgs(IVsTextView vsTextView, string text, int wholeWord, int matchCase, int regExp)
            : base(vsTextView)
        {
            _findWhat = text;
            _wholeWord = wholeWord;
            _matchCase = matchCase;
            _regExp = regExp;
        }

        public string SearchText
        {
            get { return _findWhat; }
        }

        public bool WholeWord
        {
            // Any non-zero value counts as true; for example, 2 or -1 both give true and only 0
            // gives false.
            [return: MarshalAs(UnmanagedType.I1)]
            get { return _wholeWord != 0; }
        }

        public bool MatchCase
        {
            [return: MarshalAs(UnmanagedType.I1)]
            get { return _matchCase != 0; }
        }

        public bool RegExp
        {
            [return: MarshalAs(UnmanagedType.I1)]
            get { return _regExp != 0; }
        }
    }

    [ComVisible(false)]
    public class FindStateClearedEventArgs : VsTextViewEventArgs
    {
        /// <summary>
        /// Carries only the view, since clearing find state needs no search text or options.
        /// </summary>
        public FindStateClearedEventArgs(IVsTextView vsTextView)
            : base(vsTextView)
        {
        }
    }

    /// <summary>
    /// An event raised when a quick action menu is to be shown at a specific position.
    /// </summary>
    [ComVisible(false)]
    public class QuickActionEventArgs : EventArgs
    {
        private int _pos;

        /// <summary>
        /// The position is stored as given, with no range check.
        /// </summary>
        public QuickActionEventArgs(int pos)
        {
            _pos = pos;
        }

        public int Position
        {
            get { return _pos; }
        }
    }


    /// <summary>
    /// Event marking the beginning or end of a test.
    /// </summary>
    [ComVisible(false)]
    public class TestEventArgs : EventArgs
    {
		private bool _ending;
		private bool _automated;
		private string _testName;

		/// <summary>
		/// The test name and both flags are stored as given; IsStarting is derived from isEnding
		/// rather than stored separately.
		/// </summary>
		public TestEventArgs(string name, [MarshalAs(UnmanagedType.I1)] bool isEnding, [MarshalAs(UnmanagedType.I1)] bool isAutomatedRun)
        {
			_ending = isEnding;
			_automated = isAutomatedRun;
			_testName = name;
        }

        public bool IsAutomatedRun
        {
            [return: MarshalAs(UnmanagedType.I1)]
            get { return _automated; }
        }

        public bool IsEnding
        {
            [return: MarshalAs(UnmanagedType.I1)]
            get { return _ending; }
        }

        public bool IsStarting
        {
            // The negation of IsEnding, so every event is either a start or an end, never neither.
            [return: MarshalAs(UnmanagedType.I1)]
            get { return !_ending; }
        }

		public string Name
		{
			get { return _testName; }
		}
	}
}
