using System;
using System.Linq;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.Utilities;
using DradaVia.VisualAssist.Interop;

namespace DradaVia.VisualAssist.Classification
{
    internal static class ContentTypeHelper
    {
        /// <summary>
        /// The languages of C-like syntax whose symbols the engine colours.
        /// </summary>
        private static readonly string[] CFamilyContentTypes = { "C/C++", "CSharp", "JavaScript", "CSS", "HLSL" };

        public static bool IsCFamilyContent(IContentType contentType)
        {
            return contentType != null && CFamilyContentTypes.Any(contentType.IsOfType);
        }

        /// <summary>
        /// Any code buffer can carry the editor's classifications that the colouring reads.
        /// </summary>
        public static bool IsSupportedContentType(IContentType contentType)
        {
            return contentType != null && contentType.IsOfType("code");
        }
    }

    /// <summary>
    /// The engine's colour ids, the same indexes as VaSettings.VAColors; 0 is no colour.
    /// </summary>
    internal static class VAColors
    {
        public const int C_Text = 1;
        public const int C_Keyword = 2;
        public const int C_Type = 3;
        public const int C_Macro = 4;
        public const int C_Var = 5;
        public const int C_Function = 6;
        public const int C_EnumMember = 7;
        public const int C_Namespace = 8;
        public const int C_Undefined = 9;
    }

    /// <summary>
    /// The colour, bold and italic that the engine gives the symbol at an offset of a line of a
    /// buffer. Bold (locals) and italic (stable symbols) follow their settings.
    /// </summary>
    internal sealed class VAMEF_ColorAttribute
    {
        public VAMEF_ColorAttribute(IVsTextBuffer vsTextBuffer, string lineText, int offset, int flags, int version)
        {
            string filePath = null;
            if (vsTextBuffer is IPersistFileFormat persistFile && persistFile.GetCurFile(out string file, out uint _) == VSConstants.S_OK)
                filePath = file;

            VaManagedService service = VaManagedService.Get();
            service.GetColorAttribute(filePath, lineText, offset, flags, version, out int colorId, out bool bold, out bool italic);
            ColorID = colorId;
            Bold = bold && service.Settings.LocalSymbolsInBold;
            Italic = italic && service.Settings.StableSymbolsInItalics;
        }

        public int ColorID { get; }

        public bool Bold { get; }

        public bool Italic { get; }
    }
}
