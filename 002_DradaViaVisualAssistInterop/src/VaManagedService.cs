using System;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.TextManager.Interop;

namespace DradaVia.VisualAssist.Interop
{
    /// <summary>
    /// The managed side of the native engine: one instance per process, holding the settings cache.
    /// Every call is forwarded to the engine through its IVaService table; while no service is
    /// attached the calls answer with empty values.
    /// </summary>
    [ComVisible(false)]
    public class VaManagedService
    {
        private static readonly object sLock = new object();
        private static VaManagedService sInstance;

        private readonly VaSettings mSettings = new VaSettings();

        public event EventHandler<ReclassifyEventArgs> OnReclassify;
        public event EventHandler<FindStateClearedEventArgs> FindStateCleared;
        public event EventHandler<SolutionWorkspaceEventArgs> WorkspaceRequested;

        private VaManagedService()
        {
        }

        /// <summary>
        /// Returns the one instance, creating it on first use.
        /// </summary>
        public static VaManagedService Get()
        {
            lock (sLock)
            {
                if (sInstance == null)
                    sInstance = new VaManagedService();
                return sInstance;
            }
        }

        /// <summary>
        /// Says whether the instance exists, without creating it.
        /// </summary>
        [return: MarshalAs(UnmanagedType.I1)]
        public static bool TryGet(out VaManagedService service)
        {
            service = sInstance;
            return service != null;
        }

        /// <summary>
        /// The entry the native engine calls to hand over its service; null detaches.
        /// </summary>
        public static unsafe void Attach(IVaService* service)
        {
            Get().Settings.Init(service);
        }

        public VaSettings Settings
        {
            get { return mSettings; }
        }

        /// <summary>
        /// Raised by the engine when the colouring of a buffer is out of date.
        /// </summary>
        public void FireReclassify(IVsTextBuffer vsTextBuffer)
        {
            OnReclassify?.Invoke(this, new ReclassifyEventArgs(vsTextBuffer));
        }

        /// <summary>
        /// Raised by the engine when the find state of a view has been cleared.
        /// </summary>
        public void FireFindStateCleared(IVsTextView vsTextView)
        {
            FindStateCleared?.Invoke(this, new FindStateClearedEventArgs(vsTextView));
        }

        /// <summary>
        /// Raised by the engine to ask for a solution's projects; the reply comes back through
        /// AyncWorkspaceCollectionComplete.
        /// </summary>
        public void RequestWorkspace(int requestId, string solutionFile, [MarshalAs(UnmanagedType.U1)] bool includeSourceFiles)
        {
            WorkspaceRequested?.Invoke(this, new SolutionWorkspaceEventArgs(requestId, solutionFile, includeSourceFiles));
        }

        /// <summary>
        /// Reads a string the engine returned and frees it.
        /// </summary>
        internal static unsafe string TakeString(char* text)
        {
            if (text == null)
                return null;

            string result = new string(text);
            Marshal.FreeCoTaskMem((IntPtr)text);
            return result;
        }

        public unsafe void WriteToLog(string text)
        {
            IVaService* svc = mSettings.Service;
            if (svc == null)
                return;

            fixed (char* pText = text)
                svc->WriteToLog(pText);
        }

        [return: MarshalAs(UnmanagedType.I1)]
        public unsafe bool ShouldAttemptQuickInfoAugmentation()
        {
            IVaService* svc = mSettings.Service;
            return svc != null && svc->ShouldAttemptQuickInfoAugmentation() != 0;
        }

        public unsafe void HasVSNetQuickInfo([MarshalAs(UnmanagedType.I1)] bool isOpen)
        {
            IVaService* svc = mSettings.Service;
            if (svc != null)
                svc->HasVSNetQuickInfo(isOpen ? (byte)1 : (byte)0);
        }

        public unsafe void HasVSNetParamInfo([MarshalAs(UnmanagedType.I1)] bool isOpen)
        {
            IVaService* svc = mSettings.Service;
            if (svc != null)
                svc->HasVSNetParamInfo(isOpen ? (byte)1 : (byte)0);
        }

        public unsafe string GetDefFromPos(int pos, ref string macroExpansion)
        {
            IVaService* svc = mSettings.Service;
            if (svc == null)
                return null;

            char* expansion = null;
            string def = TakeString(svc->GetDefFromPos(pos, &expansion));
            macroExpansion = TakeString(expansion);
            return def;
        }

        public unsafe string GetExtraDefInfoFromPos(int pos)
        {
            IVaService* svc = mSettings.Service;
            return svc == null ? null : TakeString(svc->GetExtraDefInfoFromPos(pos));
        }

        /// <summary>
        /// Returns the comment around the symbol at pos, never null; defLen receives the length of
        /// the definition the engine measured.
        /// </summary>
        public unsafe string GetCommentFromPos(int pos, int isAdd, ref int defLen)
        {
            IVaService* svc = mSettings.Service;
            if (svc == null)
                return "";

            int len = defLen;
            string comment = TakeString(svc->GetCommentFromPos(pos, isAdd, &len));
            defLen = len;
            return comment ?? "";
        }

        [return: MarshalAs(UnmanagedType.I1)]
        public unsafe bool SetVAManagedComInterop(int comInterop)
        {
            IVaService* svc = mSettings.Service;
            return svc != null && svc->SetVAManagedComInterop(comInterop) != 0;
        }

        /// <summary>
        /// 0: do not colour the file; 1: colour it; 3: colour only C-family content.
        /// </summary>
        public unsafe int ShouldColor(string filePath)
        {
            IVaService* svc = mSettings.Service;
            if (svc == null)
                return 0;

            fixed (char* pPath = filePath)
                return svc->ShouldColor(pPath);
        }

        [return: MarshalAs(UnmanagedType.I1)]
        public unsafe bool ShouldFileBeAttachedToForSimpleHighlights(string filePath)
        {
            IVaService* svc = mSettings.Service;
            if (svc == null)
                return false;

            fixed (char* pPath = filePath)
                return svc->ShouldFileBeAttachedToForSimpleHighlights(pPath) != 0;
        }

        [return: MarshalAs(UnmanagedType.I1)]
        public unsafe bool ShouldFileBeAttachedToForBasicServices(string filePath)
        {
            IVaService* svc = mSettings.Service;
            if (svc == null)
                return false;

            fixed (char* pPath = filePath)
                return svc->ShouldFileBeAttachedToForBasicServices(pPath) != 0;
        }

        /// <summary>
        /// Asks which columns of a build output line to colour.
        /// </summary>
        [return: MarshalAs(UnmanagedType.I1)]
        public unsafe bool ColourBuildOutputLine(string line, ref int startColumn, ref int endColumn, [MarshalAs(UnmanagedType.I1)] ref bool coloured)
        {
            IVaService* svc = mSettings.Service;
            if (svc == null)
                return false;

            int start = startColumn, end = endColumn;
            byte isColoured = coloured ? (byte)1 : (byte)0;
            bool examined;
            fixed (char* pLine = line)
                examined = svc->ColourBuildOutputLine(pLine, &start, &end, &isColoured) != 0;

            startColumn = start;
            endColumn = end;
            coloured = isColoured != 0;
            return examined;
        }

        /// <summary>
        /// Asks for the colour id, bold and italic of the symbol at an offset of a line.
        /// </summary>
        public unsafe void GetColorAttribute(string filePath, string lineText, int offset, int flags, int version, out int colorId, out bool bold, out bool italic)
        {
            int id = 0;
            byte isBold = 0, isItalic = 0;
            IVaService* svc = mSettings.Service;
            if (svc != null)
            {
                fixed (char* pPath = filePath)
                fixed (char* pLine = lineText)
                    svc->GetColorAttribute(pPath, pLine, offset, flags, version, &id, &isBold, &isItalic);
            }

            colorId = id;
            bold = isBold != 0;
            italic = isItalic != 0;
        }

        public unsafe void AyncWorkspaceCollectionComplete(int requestId, string workspaceFileOrPath, string projects)
        {
            IVaService* svc = mSettings.Service;
            if (svc == null)
                return;

            fixed (char* pPath = workspaceFileOrPath)
            fixed (char* pProjects = projects)
                svc->AyncWorkspaceCollectionComplete(requestId, pPath, pProjects);
        }
    }
}
