/*
 * Decides which files are shader sources and holds the keyword and semantic tables used to
 * recognize HLSL-style identifiers. EnsureShaderMapping reads the VA settings once per process. It
 * parses the user's semicolon-separated extension list into a ShaderExtensionList, maps the
 * built-in shader extensions to the HLSL content type and, when shader support is on, maps the
 * user's extensions to C/C++. VsTextViewCreated then attaches a ShaderViewSettingsTracker to each
 * document view whose extension IsShaderFileExtension accepts. The tracker records the buffer's
 * language service, writes it back on creation and on every settings change, and unhooks itself
 * when the view closes. IsReservedKeyword and IsSemanticSymbol are standalone lookups over static
 * tables.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Text;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Utilities;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.Text.Editor;
using DradaVia.VisualAssist.Interop;
using DradaVia.VisualAssist.MEF;

namespace DradaVia.VisualAssist.Classification
{
    /// <summary>
    /// Exported for document views of every "text" content type, so VsTextViewCreated sees all
    /// documents and picks out shader files itself. Of the static tables below,
    /// ShaderFileExtensions holds the built-in extensions without dots, and g_ShaderKeywords has 26
    /// slots indexed by lower-cased first letter, with null for letters that have no keyword.
    /// </summary>
    [Export(typeof(IVsTextViewCreationListener))]
    [ContentType("text")]
    [TextViewRole(PredefinedTextViewRoles.Document)]
    internal class ShaderContentTypeMapper : IVsTextViewCreationListener
    {
        #region SETTINGS, ONE-TIME & STATIC
        // Data also used outside this class

        internal static readonly string[] ShaderFileExtensions = {
            "csh",
            "cginc",
            "compute",
            "cshader",
            "dsh",
            "dshader",
            "fx",
            "fxh",
            "hlsli",
            "hsh",
            "hshader",
            "hlsl",
            "gsh",
            "gshader",
            "psh",
            "pshader",
            "shader",
            "usf",
            "ush",
            "vsh",
            "vshader"
        };

        // Reserved words grouped by their lower-case first letter ('a' .. 'z')
        private static HashSet<string>[] g_ShaderKeywords = {
            /* a */ new HashSet<string>(new string[] { "AppendStructuredBuffer" }),
            /* b */ new HashSet<string>(new string[] { "BlendState", "bool", "bool1", "bool2", "bool3", "bool4", "bool1x1", "bool1x2", "bool1x3", "bool1x4", "bool2x1", "bool2x2", "bool2x3", "bool2x4", "bool3x1", "bool3x2", "bool3x3", "bool3x4", "bool4x1", "bool4x2", "bool4x3", "bool4x4", "Buffer", "ByteAddressBuffer", "break" }),
            /* c */ new HashSet<string>(new string[] { "case", "cbuffer", "centroid", "class", "column_major", "compile", "const", "ConsumeStructuredBuffer", "continue" }),
            /* d */ new HashSet<string>(new string[] { "default", "DepthStencilState", "discard", "do", "double", "double1", "double2", "double3", "double4", "double1x1", "double1x2", "double1x3", "double1x4", "double2x1", "double2x2", "double2x3", "double2x4", "double3x1", "double3x2", "double3x3", "double3x4", "double4x1", "double4x2", "double4x3", "double4x4", "dword" }),
            /* e */ new HashSet<string>(new string[] { "else", "export", "extern" }),
            /* f */ new HashSet<string>(new string[] { "fixed", "fixed1", "fixed2", "fixed3", "fixed4", "fixed1x1", "fixed1x2", "fixed1x3", "fixed1x4", "fixed2x1", "fixed2x2", "fixed2x3", "fixed2x4", "fixed3x1", "fixed3x2", "fixed3x3", "fixed3x4", "fixed4x1", "fixed4x2", "fixed4x3", "fixed4x4", "float", "float1", "float2", "float3", "float4", "float1x1", "float1x2", "float1x3", "float1x4", "float2x1", "float2x2", "float2x3", "float2x4", "float3x1", "float3x2", "float3x3", "float3x4", "float4x1", "float4x2", "float4x3", "float4x4", "for" }),
            /* g */ new HashSet<string>(new string[] { "globallycoherent", "groupshared" }),
            /* h */ new HashSet<string>(new string[] { "half", "half1", "half2", "half3", "half4", "half1x1", "half1x2", "half1x3", "half1x4", "half2x1", "half2x2", "half2x3", "half2x4", "half3x1", "half3x2", "half3x3", "half3x4", "half4x1", "half4x2", "half4x3", "half4x4" }),
            /* i */ new HashSet<string>(new string[] { "if", "in", "inline", "inout", "InputPatch", "int", "int1", "int2", "int3", "int4", "int1x1", "int1x2", "int1x3", "int1x4", "int2x1", "int2x2", "int2x3", "int2x4", "int3x1", "int3x2", "int3x3", "int3x4", "int4x1", "int4x2", "int4x3", "int4x4", "interface" }),
            /* j */ null,
            /* k */ null,
            /* l */ new HashSet<string>(new string[] { "lineadj", "linear", "LineStream" }),
            /* m */ new HashSet<string>(new string[] { "Matrix", "matrix",
                "min10float", "min10float1", "min10float2", "min10float3", "min10float4", "min10float1x1", "min10float1x2", "min10float1x3", "min10float1x4", "min10float2x1", "min10float2x2", "min10float2x3", "min10float2x4", "min10float3x1", "min10float3x2", "min10float3x3", "min10float3x4", "min10float4x1", "min10float4x2", "min10float4x3", "min10float4x4",
                "min12int", "min12int1", "min12int2", "min12int3", "min12int4", "min12int1x1", "min12int1x2", "min12int1x3", "min12int1x4", "min12int2x1", "min12int2x2", "min12int2x3", "min12int2x4", "min12int3x1", "min12int3x2", "min12int3x3", "min12int3x4", "min12int4x1", "min12int4x2", "min12int4x3", "min12int4x4",
                "min16float", "min16float1", "min16float2", "min16float3", "min16float4", "min16float1x1", "min16float1x2", "min16float1x3", "min16float1x4", "min16float2x1", "min16float2x2", "min16float2x3", "min16float2x4", "min16float3x1", "min16float3x2", "min16float3x3", "min16float3x4", "min16float4x1", "min16float4x2", "min16float4x3", "min16float4x4",
                "min16int", "min16int1", "min16int2", "min16int3", "min16int4", "min16int1x1", "min16int1x2", "min16int1x3", "min16int1x4", "min16int2x1", "min16int2x2", "min16int2x3", "min16int2x4", "min16int3x1", "min16int3x2", "min16int3x3", "min16int3x4", "min16int4x1", "min16int4x2", "min16int4x3", "min16int4x4",
                "min16uint", "min16uint1", "min16uint2", "min16uint3", "min16uint4", "min16uint1x1", "min16uint1x2", "min16uint1x3", "min16uint1x4", "min16uint2x1", "min16uint2x2", "min16uint2x3", "min16uint2x4", "min16uint3x1", "min16uint3x2", "min16uint3x3", "min16uint3x4", "min16uint4x1", "min16uint4x2", "min16uint4x3", "min16uint4x4" }),
            /* n */ new HashSet<string>(new string[] { "namespace", "nointerpolation", "noperspective" }),
            /* o */ new HashSet<string>(new string[] { "out", "OutputPatch" }),
            /* p */ new HashSet<string>(new string[] { "packoffset", "pass", "Pass", "point", "PointStream", "precise" }),
            /* q */ null,
            /* r */ new HashSet<string>(new string[] { "RasterizerOrderedBuffer", "RasterizerOrderedByteAddressBuffer", "RasterizerOrderedStructuredBuffer", "RasterizerOrderedTexture1D", "RasterizerOrderedTexture1DArray", "RasterizerOrderedTexture2D", "RasterizerOrderedTexture2DArray", "RasterizerOrderedTexture3D", "RasterizerState", "register", "return", "row_major", "RWBuffer", "RWByteAddressBuffer", "RWStructuredBuffer", "RWTexture1D", "RWTexture1DArray", "RWTexture2D", "RWTexture2DArray", "RWTexture3D" }),
            /* s */ new HashSet<string>(new string[] { "sampler", "sampler1D", "sampler2D", "sampler3D", "samplerCUBE", "SamplerComparisonState", "SamplerState", "sampler_state", "shared", "snorm", "static", "string", "struct", "StructuredBuffer", "switch" }),
            /* t */ new HashSet<string>(new string[] { "tbuffer", "technique", "Technique", "technique10", "technique11", "texture2D", "textureCUBE", "Texture1D", "Texture1DArray", "Texture2D", "Texture2DArray", "Texture2DMS", "Texture2DMSArray", "Texture3D", "TextureCube", "TextureCubeArray", "triangle", "triangleadj", "TriangleStream", "typedef" }),
            /* u */ new HashSet<string>(new string[] { "uniform", "unorm", "unsigned", "uint", "uint1", "uint2", "uint3", "uint4", "uint1x1", "uint1x2", "uint1x3", "uint1x4", "uint2x1", "uint2x2", "uint2x3", "uint2x4", "uint3x1", "uint3x2", "uint3x3", "uint3x4", "uint4x1", "uint4x2", "uint4x3", "uint4x4" }),
            /* v */ new HashSet<string>(new string[] { "vector", "volatile", "void" }),
            /* w */ null,
            /* x */ null,
            /* y */ null,
            /* z */ null
        };

        // Length of the longest keyword, computed on first use
        private static int g_MaxKeywordLength = -1;

        /// <summary>
        /// IsSemanticSymbol matches these case-sensitively at the start of a symbol, and a prefix
        /// match is enough, so "POSITION0" and "TEXCOORD1" qualify through "POS" and "TEX".
        /// </summary>
        private static readonly string[] g_SemanticPrefixes = {
            "SV_", "GL_", "COL", "POS", "PSIZ", "NORM", "TEX", "FOG", "TANG", "BINORM",
            "BLEND", "DEPTH", "DIFFUS", "SAMPL", "SPECUL", "TARGET", "VFACE", "HFACE", "VPOS", "HPOS"
        };

        /// <summary>
        /// Parsed form of the user's extension setting. Each entry is stored lower-case with
        /// exactly one leading dot, which is the form Path.GetExtension returns once lowered, so a
        /// file's extension can be tested directly.
        /// </summary>
        private class ShaderExtensionList : IEnumerable<string>
        {
            readonly List<string> m_list = new List<string>();
            public ShaderExtensionList(string extensions)
            {
                try
                {
                    if (!string.IsNullOrEmpty(extensions))
                    {
                        // Example: "hlsl; .FX;;my/ext" splits into four parts: "hlsl" becomes
                        // ".hlsl", " .FX" is trimmed and lowered to ".fx", the empty part is
                        // skipped, and "my/ext" is rejected because '/' is an invalid file-name
                        // character.
                        char[] invalidChars = Path.GetInvalidFileNameChars();

                        // Process each extension and add to list
                        string[] splittedExtension = extensions.Split(';');
                        foreach (string extension in splittedExtension)
                        {
                            // A failure on one entry drops only that entry; the outer try covers
                            // the split itself.
                            try
                            {
                                string ext = extension.Trim();
                                if ((ext.Length > 0) && (ext.IndexOfAny(invalidChars) < 0))
                                {
                                    // Add a leading '.' if it does not exist
                                    if (ext[0] != '.')
                                        ext = ext.Insert(0, ".");

                                    m_list.Add(ext.ToLower());
                                }
                            }
                            catch { }
                        }
                    }
                }
                catch { }
            }

            /// <summary>
            /// True when the setting was null, empty or had no valid entry; in that case
            /// EnsureShaderMapping maps nothing to C/C++ and VsTextViewCreated attaches no tracker.
            /// </summary>
            internal bool IsEmpty { get { return m_list.Count == 0; } }

            /// <summary>
            /// Only the probe is lowered, since stored entries already are; the caller must pass
            /// the dotted form, as Path.GetExtension returns it.
            /// </summary>
            public bool ContainsExtension(string ext)
            {
                return m_list.Contains(ext.ToLower());
            }

            #region IEnumerable<string> Members

            public IEnumerator<string> GetEnumerator()
            {
                return m_list.GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return m_list.GetEnumerator();
            }

            #endregion

            /// <summary>
            /// Joins the entries with ';' and keeps a trailing ';', e.g. ".hlsl;.fx;"; an empty
            /// list gives an empty string.
            /// </summary>
            public override string ToString()
            {
                StringBuilder sb = new StringBuilder();

                foreach (string s in m_list)
                {
                    sb.Append(s);
                    sb.Append(';');
                }

                return sb.ToString();
            }
        }
        #endregion

        #region SHADER VIEW SETTINGS TRACKER CLASS
        /// <summary>
        /// Per-view helper stored in the view's property bag under its own type. It holds the WPF
        /// view, the adapter service and the buffer's original language service GUID, and listens
        /// for the view closing and for VA settings changes.
        /// </summary>
        private class ShaderViewSettingsTracker
        {
            IWpfTextView m_textview = null;
            IVsEditorAdaptersFactoryService m_adaptersFactoryService = null; 
            Guid m_nativeLanguageServiceGuid = Guid.Empty;

            public ShaderViewSettingsTracker(IVsTextView piNewView, IVsEditorAdaptersFactoryService _adaptersFactoryService)
            {
                m_nativeLanguageServiceGuid = Guid.Empty;
                if (piNewView != null && _adaptersFactoryService != null)
                {
                    IWpfTextView textView = _adaptersFactoryService.GetWpfTextView(piNewView);
                    if (textView != null)
                    {
                        VaSettings vaSettings = VaManagedService.Get()?.Settings;                    
                        if (vaSettings != null)
                        {
                            IVsTextLines lines;
                            if (piNewView.GetBuffer(out lines) == VSConstants.S_OK)
                            {
                                m_textview = textView;
                                m_adaptersFactoryService = _adaptersFactoryService;
                                m_textview.Closed += TextView_Closed;
                                vaSettings.OnSettingsChanged += VaSettingsChanged;
                                // Recorded before SetupLanguageService runs, because that method
                                // writes this GUID back into the buffer.
                                lines.GetLanguageServiceID(out m_nativeLanguageServiceGuid);

                                // When the settings object is not attached to VA, the "Enabled"
                                // value from the VA registry replaces VaEnabled, with VaEnabled
                                // passed as the second argument. The flag is passed on, but
                                // SetupLanguageService writes the recorded GUID whatever its
                                // value.
                                bool enableLanguageService = vaSettings.VaEnabled;

                                if (!vaSettings.IsAttachedToVA())
                                    enableLanguageService = vaSettings.GetVaRegistryValue<bool>("Enabled", enableLanguageService);

                                SetupLanguageService(enableLanguageService, piNewView);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Closed handler: unhooks from the view, removes the tracker from the view's
            /// properties so a new view starts fresh, clears its references and unsubscribes from
            /// settings so the settings object no longer references this tracker.
            /// </summary>
            void TextView_Closed(object sender, EventArgs e)
            {
                // Make sure we detach from events
                if (sender is IWpfTextView textView)
                {
                    textView.Closed -= TextView_Closed;
                    textView.Properties.RemoveProperty(typeof(ShaderViewSettingsTracker));
                }

                m_textview = null;
                m_adaptersFactoryService = null;

                VaSettings vaSettings = VaManagedService.Get()?.Settings;
                if (vaSettings != null)
                {
                    vaSettings.OnSettingsChanged -= VaSettingsChanged;
                }
            }

            private void SetupLanguageService(bool bEnableShaderSupport, IVsTextView pView)
            {
                if (pView == null)
                    return;

                IVsTextLines pLines;
                if (pView.GetBuffer(out pLines) == VSConstants.S_OK)
                {
                    // Shader buffers always keep the language service they were opened with
                    Guid tmpGuid = m_nativeLanguageServiceGuid;
                    pLines.SetLanguageServiceID(ref tmpGuid);
                }
            }

            private void VaSettingsChanged(object sender, EventArgs e)
            {
                // Make sure that the settings changed event isn't handled once the view has been closed
                VaSettings vaSettings = sender as VaSettings;
                // If the view is gone or the constructor bailed out, the handler removes itself
                // from the sender and returns, so a closed view's buffer is never touched.
                if (m_textview == null || m_adaptersFactoryService == null || m_textview.IsClosed)
                {
                    if (vaSettings != null)
                        vaSettings.OnSettingsChanged -= VaSettingsChanged;

                    return;
                }                    

                // Re-fetched from the WPF view because the tracker stores only that, not the
                // IVsTextView it was created with.
                IVsTextView viewAdapter = m_adaptersFactoryService.GetViewAdapter(m_textview);
                if (viewAdapter != null)
                {
                    // Update classification settings if user did enable/disable the setting
                    SetupLanguageService(vaSettings.VaEnabled && vaSettings.EnableShaderSupport, viewAdapter);
                }
            }
        }
        #endregion

        #region IVsTextViewCreationListener
        [Import]
        internal IVsEditorAdaptersFactoryService EditorAdaptersFactory = null; // Set via MEF

        [Import]
        internal VaExportProvider ExportProvider = null; // Set via MEF; the shader mapping finds services through it

        private static bool? g_VaSettingsAvailable = null; // 'null' if not yet initialized, 'false' if not available, 'true' if available
        private static bool g_ShaderSupportEnabled = false; // will be true if Shader support is enabled by user via preferences
        private static ShaderExtensionList g_ExtensionList = null; // list of user defined extensions

        internal static bool IsShaderSupportEnabled()
        {
            return g_ShaderSupportEnabled;
        }

        internal static void SetShaderSupportEnabled(bool enabled)
        {
            g_ShaderSupportEnabled = enabled;
        }

        /// <summary>
        /// These three switches return constants: keyword and semantic checks are on, and legacy
        /// extension matching is off, so IsShaderFileExtension never consults the built-in list.
        /// </summary>
        public static bool IsKeywordCheckEnabled { get { return true; } }

        public static bool IsSemanticCheckEnabled { get { return true; } }

        public static bool IsLegacyExtensionMatchEnabled { get { return false; } }

        /// <summary>
        /// Skips a leading dot, then compares the rest of ext with each built-in entry, ignoring
        /// case. Example: ".HLSL" and "hlsl" both match "hlsl", while ".hl" matches nothing because
        /// its remaining "hl" differs in length from every entry it shares a start with.
        /// </summary>
        private static bool IsDefaultShaderExtension(string ext)
        {
            if (string.IsNullOrEmpty(ext))
                return false;

            // Skip a leading '.'
            int startIndex = 0;
            if (ext[0] == '.')
                startIndex = 1;

            for (int i = 0; i < ShaderFileExtensions.Length; i++)
            {
                if (string.Compare(ext, startIndex, ShaderFileExtensions[i], 0, int.MaxValue, StringComparison.InvariantCultureIgnoreCase) == 0)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Expects the dotted form that Path.GetExtension returns. g_ExtensionList is assigned only
        /// inside EnsureShaderMapping, and that method returns true only after assigning it, so
        /// IsShaderFile and IsShaderBuffer reach this call only when the list exists.
        /// </summary>
        internal static bool IsShaderFileExtension(string ext)
        {
            // User defined extensions has higher priority
            if (g_ExtensionList.ContainsExtension(ext))
                return true;

            if (IsLegacyExtensionMatchEnabled && IsDefaultShaderExtension(ext))
                return true;

            return false;
        }

        /// <summary>
        /// Example: "lit.HLSL" yields ".HLSL", which ContainsExtension lowers to ".hlsl" before the
        /// lookup.
        /// </summary>
        internal static bool IsShaderFile(string filePath)
        {
            return EnsureShaderMapping() && IsShaderFileExtension(Path.GetExtension(filePath));
        }

        // filePath is only valid here if 'buffer' belongs to a file
        internal static bool IsShaderBuffer(IVsTextBuffer pNewBuffer)
        {
            // Returns false when the buffer cannot report a file, when the mapping is unavailable,
            // or when GetCurFile fails; otherwise the dotted extension goes to
            // IsShaderFileExtension.
            IPersistFileFormat pff = pNewBuffer as IPersistFileFormat;
            if (pff == null || !EnsureShaderMapping()) 
                return false;

            string pszFilename;
            uint pdwFormat;

            if (pff.GetCurFile(out pszFilename, out pdwFormat) != VSConstants.S_OK) 
                return false;

            return IsShaderFileExtension(Path.GetExtension(pszFilename));
        }

        /// <summary>
        /// The body runs once per process: the flag is set false up front, so an exception, missing
        /// settings or missing content-type services leave false cached with no retry. It becomes
        /// true only after both services were obtained and the mapping pass finished, and the
        /// extension list and support flag stay as they were read at that first call.
        /// </summary>
        internal static bool EnsureShaderMapping()
        {
            if (g_VaSettingsAvailable == null)
            {
                g_VaSettingsAvailable = false;

                try
                {
                    // Get settings manager
                    VaSettings vaSettings = VaManagedService.Get()?.Settings;
                    if (vaSettings != null)
                    {
                        g_ExtensionList = new ShaderExtensionList(vaSettings.ShaderExtensions);
                        SetShaderSupportEnabled(vaSettings.EnableShaderSupport);

                        if (VaExportProvider.TryGetService(out IContentTypeRegistryService registryService) && VaExportProvider.TryGetService(out IFileExtensionRegistryService extensionService))
                        {
                            // Map the default shader extensions to HLSL unless they are undefined
                            IContentType shader = registryService.GetContentType("HLSL");
                            // Each built-in extension is moved to HLSL unless it already maps
                            // there or its current type is named "UNDEFINED"; a failure on one
                            // extension, including the lookup itself, is caught and the loop
                            // continues.
                            if (shader != null)
                            {
                                foreach (string extension in ShaderFileExtensions)
                                {
                                    try
                                    {
                                        IContentType sa = extensionService.GetContentTypeForExtension(extension);

                                        if (shader != sa && sa.TypeName != "UNDEFINED")
                                        {
                                            try { extensionService.RemoveFileExtension(extension); } catch { }

                                            extensionService.AddFileExtension(extension, shader);
                                        }
                                    }
                                    catch { }
                                }
                            }

                            // Map the user defined extensions to C/C++ if shader support is enabled
                            if (IsShaderSupportEnabled() && !g_ExtensionList.IsEmpty)
                            {
                                // Entries already mapped to C/C++ are skipped, and the rest are
                                // removed and re-added. They are passed with their leading dot, as
                                // ShaderExtensionList stores them, and a failure on one entry does
                                // not stop the others.
                                IContentType cpp = registryService.GetContentType("C/C++");
                                if (cpp != null)
                                {
                                    foreach (string extension in g_ExtensionList)
                                    {
                                        try
                                        {
                                            if (cpp == extensionService.GetContentTypeForExtension(extension))
                                                continue;

                                            try { extensionService.RemoveFileExtension(extension); } catch { }

                                            extensionService.AddFileExtension(extension, cpp);
                                        }
                                        catch { }
                                    }
                                }
                            }

                            g_VaSettingsAvailable = true;
                        }
                    }
                }
                catch { }
            }

            // Return previously discovered settings
            if (g_VaSettingsAvailable == null)
                g_VaSettingsAvailable = false;

            return g_VaSettingsAvailable.Value;
        }

        // Called by Visual Studio for every new editor window
        public void VsTextViewCreated(IVsTextView textViewAdapter)
        {
            if (textViewAdapter == null || EditorAdaptersFactory == null)
                return;

            // The conditions run left to right: EnsureShaderMapping comes first so the list and
            // the support flag are loaded, and the null and empty checks come before
            // IsShaderBuffer, which dereferences g_ExtensionList through IsShaderFileExtension.
            if (EnsureShaderMapping() && IsShaderSupportEnabled() && g_ExtensionList != null && !g_ExtensionList.IsEmpty
                && textViewAdapter.GetBuffer(out IVsTextLines pLines) == VSConstants.S_OK && IsShaderBuffer(pLines))
            {
                IWpfTextView textView = EditorAdaptersFactory.GetWpfTextView(textViewAdapter);
                if (textView != null)
                {
                    // One tracker per view: the singleton property is keyed by the tracker type,
                    // the same key TextView_Closed uses to remove it.
                    textView.Properties.GetOrCreateSingletonProperty(() => new ShaderViewSettingsTracker(textViewAdapter, EditorAdaptersFactory));
                }
            }
        }
        #endregion

        #region KEYWORDS & SEMANTICS
        /// <summary>
        /// The first character must be upper case and the symbol must begin with one of
        /// g_SemanticPrefixes, compared case-sensitively. Example: "SV_Target" matches "SV_" and
        /// "TEXCOORD0" matches "TEX", while "sv_target" fails the first-character test and "Color"
        /// fails because "COL" differs in case.
        /// </summary>
        public static bool IsSemanticSymbol(string symbol)
        {
            if (string.IsNullOrEmpty(symbol) || !char.IsUpper(symbol[0]))
                return false;

            foreach (string prefix in g_SemanticPrefixes)
            {
                if (symbol.StartsWith(prefix))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Finds the longest keyword on the first call, then rejects text that is null, a single
        /// character or longer than that maximum. The lookup slot is chosen by lower-cased first
        /// letter, but Contains is case-sensitive, so "Matrix" and "matrix" match while "FLOAT"
        /// does not. Text starting with a non-letter or with a letter whose slot is null, such as
        /// 'j', returns false.
        /// </summary>
        internal static bool IsReservedKeyword(string text)
        {
            if (g_MaxKeywordLength == -1)
            {
                foreach (HashSet<string> keywords in g_ShaderKeywords)
                {
                    if (keywords != null)
                    {
                        foreach (string keyword in keywords)
                        {
                            if (keyword.Length > g_MaxKeywordLength)
                                g_MaxKeywordLength = keyword.Length;
                        }
                    }
                }
            }

            if (text != null && text.Length > 1 && text.Length <= g_MaxKeywordLength)
            {
                char first = char.ToLower(text[0]);
                if (first >= 'a' && first <= 'z')
                {
                    // Example: "float4x4" starts with 'f', giving index 'f' - 'a' = 5, the f slot,
                    // which contains it, so the result is true.
                    HashSet<string> keywords = g_ShaderKeywords[first - 'a'];
                    if (keywords == null)
                        return false;

                    return keywords.Contains(text);
                }
            }

            return false;
        }
        #endregion
    }
}
