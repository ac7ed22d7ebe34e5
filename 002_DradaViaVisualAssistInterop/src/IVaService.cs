using System.Runtime.InteropServices;

namespace DradaVia.VisualAssist.Interop
{
    /// <summary>
    /// The native engine's service: a table of unmanaged function pointers that the engine fills
    /// and hands over through VaManagedService.Attach. Managed code calls the engine only through
    /// it. Strings go in as null-terminated UTF-16 and may be null; strings that come back are
    /// allocated with CoTaskMemAlloc and freed by the managed caller. A bool is one byte.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct IVaService
    {
        public delegate* unmanaged[Stdcall]<char*, byte, byte> GetBoolSetting;
        public delegate* unmanaged[Stdcall]<char*, uint, uint> GetDwordSetting;
        public delegate* unmanaged[Stdcall]<char*, char*> GetStringSetting;
        /// <summary>Foreground and background of one colour index as 0x00BBGGRR; 0 past the last index.</summary>
        public delegate* unmanaged[Stdcall]<int, uint*, uint*, byte> GetColor;
        /// <summary>(file, line text, offset into the line, flags, version, colour id, bold, italic)</summary>
        public delegate* unmanaged[Stdcall]<char*, char*, int, int, int, int*, byte*, byte*, void> GetColorAttribute;
        public delegate* unmanaged[Stdcall]<char*, void> WriteToLog;
        public delegate* unmanaged[Stdcall]<byte> ShouldAttemptQuickInfoAugmentation;
        public delegate* unmanaged[Stdcall]<byte, void> HasVSNetQuickInfo;
        public delegate* unmanaged[Stdcall]<byte, void> HasVSNetParamInfo;
        public delegate* unmanaged[Stdcall]<int, char**, char*> GetDefFromPos;
        public delegate* unmanaged[Stdcall]<int, char*> GetExtraDefInfoFromPos;
        public delegate* unmanaged[Stdcall]<int, int, int*, char*> GetCommentFromPos;
        public delegate* unmanaged[Stdcall]<int, byte> SetVAManagedComInterop;
        public delegate* unmanaged[Stdcall]<char*, int> ShouldColor;
        public delegate* unmanaged[Stdcall]<char*, byte> ShouldFileBeAttachedToForSimpleHighlights;
        public delegate* unmanaged[Stdcall]<char*, byte> ShouldFileBeAttachedToForBasicServices;
        /// <summary>(line, start column, end column, coloured) -> whether the line was examined</summary>
        public delegate* unmanaged[Stdcall]<char*, int*, int*, byte*, byte> ColourBuildOutputLine;
        public delegate* unmanaged[Stdcall]<int, char*, char*, void> AyncWorkspaceCollectionComplete;
    }
}
