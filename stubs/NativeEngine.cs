// Stand-in for the native engine, the C++ side that hands VaInterop an IVaService table and
// answers its calls. Its settings live in memory with defaults a host may change; its answers are
// computed from what it is given (the file name, the line, the build output line).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using DradaVia.VisualAssist.Interop;

namespace Stubs
{
    public static unsafe class NativeEngine
    {
        // Colour ids, the same indexes as VaSettings.VAColors.
        public const int C_Text = 1, C_Keyword = 2, C_Type = 3, C_Macro = 4, C_Var = 5, C_Function = 6, C_EnumMember = 7, C_Namespace = 8, C_Undefined = 9;

        /// <summary>Settings by name: bool, uint or string.</summary>
        public static readonly Dictionary<string, object> Settings = new Dictionary<string, object>();
        public static readonly List<string> Log = new List<string>();
        /// <summary>Replies to workspace requests: (request id, solution, projects).</summary>
        public static readonly List<(int RequestId, string Solution, string Projects)> WorkspaceReplies = new List<(int, string, string)>();
        public static readonly List<bool> ParamInfoReports = new List<bool>();
        public static bool QuickInfoOpen;
        public static int ManagedComInterop;
        /// <summary>The text of the active document, which definitions and comments are read from.</summary>
        public static string ActiveText = "";

        // Names the engine has met, per file: name -> colour id.
        private static readonly Dictionary<string, Dictionary<string, int>> sSymbols = new Dictionary<string, Dictionary<string, int>>(StringComparer.OrdinalIgnoreCase);
        private static IVaService* sService;

        static NativeEngine()
        {
            ResetSettings();
        }

        public static void ResetSettings()
        {
            Settings.Clear();
            foreach (string name in new[] { "enableVA", "ActiveSyntaxColoring", "EnhColorSourceWindows", "EnhColorTooltips", "EnhColorViews",
                "LocalSymbolsInBold", "StableSymbolsInItalics", "ColorBuildOutput", "SimpleWordHighlight", "EnableShaderSupport", "EnableCudaSupport" })
                Settings[name] = true;
            Settings["IdeVersion"] = 17u;
            Settings["IdeVersionMinor"] = 14u;
            Settings["ColorBuildOutputBg"] = uint.MaxValue;
            Settings["ShaderExtensions"] = "hlsl;fx";
            Settings["CudaExtensions"] = "cu;cuh";
        }

        /// <summary>
        /// Builds the service table and hands it to the managed side.
        /// </summary>
        public static void Attach()
        {
            if (sService == null)
            {
                sService = (IVaService*)NativeMemory.AllocZeroed((nuint)sizeof(IVaService));
                sService->GetBoolSetting = &GetBoolSetting;
                sService->GetDwordSetting = &GetDwordSetting;
                sService->GetStringSetting = &GetStringSetting;
                sService->GetColor = &GetColor;
                sService->GetColorAttribute = &GetColorAttribute;
                sService->WriteToLog = &WriteToLog;
                sService->ShouldAttemptQuickInfoAugmentation = &ShouldAttemptQuickInfoAugmentation;
                sService->HasVSNetQuickInfo = &HasVSNetQuickInfo;
                sService->HasVSNetParamInfo = &HasVSNetParamInfo;
                sService->GetDefFromPos = &GetDefFromPos;
                sService->GetExtraDefInfoFromPos = &GetExtraDefInfoFromPos;
                sService->GetCommentFromPos = &GetCommentFromPos;
                sService->SetVAManagedComInterop = &SetVAManagedComInterop;
                sService->ShouldColor = &ShouldColor;
                sService->ShouldFileBeAttachedToForSimpleHighlights = &ShouldAttach;
                sService->ShouldFileBeAttachedToForBasicServices = &ShouldAttach;
                sService->ColourBuildOutputLine = &ColourBuildOutputLine;
                sService->AyncWorkspaceCollectionComplete = &AyncWorkspaceCollectionComplete;
            }
            VaManagedService.Attach(sService);
        }

        /// <summary>
        /// Asks the managed side for a solution's projects, as the engine does.
        /// </summary>
        public static void RequestWorkspace(int requestId, string solutionFile, bool includeSourceFiles)
        {
            VaManagedService.Get().RequestWorkspace(requestId, solutionFile, includeSourceFiles);
        }

        /// <summary>
        /// Waits for the reply to a workspace request; null when none came in time.
        /// </summary>
        public static string WaitForWorkspaceReply(int requestId, int timeoutMilliseconds = 10000)
        {
            DateTime until = DateTime.UtcNow.AddMilliseconds(timeoutMilliseconds);
            lock (WorkspaceReplies)
            {
                while (!WorkspaceReplies.Any(r => r.RequestId == requestId) && DateTime.UtcNow < until)
                    System.Threading.Monitor.Wait(WorkspaceReplies, 100);
                return WorkspaceReplies.LastOrDefault(r => r.RequestId == requestId).Projects;
            }
        }

        private static string Str(char* text) => text == null ? null : new string(text);
        private static char* Ret(string text) => text == null ? null : (char*)Marshal.StringToCoTaskMemUni(text);

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static byte GetBoolSetting(char* name, byte fallback)
        {
            return Settings.TryGetValue(Str(name), out object value) && value is bool b ? (byte)(b ? 1 : 0) : fallback;
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static uint GetDwordSetting(char* name, uint fallback)
        {
            return Settings.TryGetValue(Str(name), out object value) && value is uint u ? u : fallback;
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static char* GetStringSetting(char* name)
        {
            return Ret(Settings.TryGetValue(Str(name), out object value) ? value as string : null);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static byte GetColor(int index, uint* fore, uint* back)
        {
            if (index > C_Undefined)
                return 0;
            // A plain palette: a shade per id on a white background.
            *fore = (uint)(index * 0x1F0F07);
            *back = 0xFFFFFF;
            return 1;
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static void WriteToLog(char* text) => Log.Add(Str(text));

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static byte ShouldAttemptQuickInfoAugmentation() => (byte)(IsOn("enableVA") ? 1 : 0);

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static void HasVSNetQuickInfo(byte isOpen) => QuickInfoOpen = isOpen != 0;

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static void HasVSNetParamInfo(byte isOpen) => ParamInfoReports.Add(isOpen != 0);

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static byte SetVAManagedComInterop(int comInterop)
        {
            ManagedComInterop = comInterop;
            return 1;
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static void AyncWorkspaceCollectionComplete(int requestId, char* solution, char* projects)
        {
            lock (WorkspaceReplies)
            {
                WorkspaceReplies.Add((requestId, Str(solution), Str(projects)));
                System.Threading.Monitor.PulseAll(WorkspaceReplies);
            }
        }

        private static bool IsOn(string name) => Settings.TryGetValue(name, out object value) && value is bool b && b;

        private static bool HasListedExtension(string filePath, string setting)
        {
            string ext = Path.GetExtension(filePath ?? "").TrimStart('.');
            return ext.Length > 0 && Settings.TryGetValue(setting, out object list) && list is string s
                && s.Split(';').Any(e => e.Trim().TrimStart('.').Equals(ext, StringComparison.OrdinalIgnoreCase));
        }

        private static readonly string[] sCppExtensions = { "c", "cpp", "cc", "cxx", "h", "hpp", "hxx", "inl" };

        private static bool IsShaderFile(string filePath) => IsOn("EnableShaderSupport") && HasListedExtension(filePath, "ShaderExtensions");

        private static int ShouldColorFile(string filePath)
        {
            string ext = Path.GetExtension(filePath ?? "").TrimStart('.').ToLowerInvariant();
            bool cpp = sCppExtensions.Contains(ext) || (IsOn("EnableCudaSupport") && HasListedExtension(filePath, "CudaExtensions"));
            return cpp || IsShaderFile(filePath) ? 1 : 0;
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int ShouldColor(char* filePath) => ShouldColorFile(Str(filePath));

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static byte ShouldAttach(char* filePath) => (byte)(IsOn("enableVA") && ShouldColorFile(Str(filePath)) != 0 ? 1 : 0);

        /// <summary>
        /// Colours the message of an error or warning line, from the word to the end of the line.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static byte ColourBuildOutputLine(char* line, int* start, int* end, byte* coloured)
        {
            string text = (Str(line) ?? "").TrimEnd('\r', '\n');
            Match match = Regex.Match(text, @"\b(error|warning)\b", RegexOptions.IgnoreCase);
            if (!match.Success)
                return 0;
            *start = match.Index;
            *end = text.Length;
            *coloured = 1;
            return 1;
        }

        /// <summary>
        /// Tells the kind of the identifier at an offset of a line from the line itself and from the
        /// names met on earlier lines of the same file. Shader files are not parsed: only their
        /// macros are known.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static void GetColorAttribute(char* filePath, char* lineText, int offset, int flags, int version, int* colorId, byte* bold, byte* italic)
        {
            string file = Str(filePath) ?? "";
            string line = Str(lineText) ?? "";
            int end = offset;
            while (end < line.Length && (char.IsLetterOrDigit(line[end]) || line[end] == '_'))
                end++;
            string word = line.Substring(offset, end - offset);
            if (!sSymbols.TryGetValue(file, out Dictionary<string, int> known))
                sSymbols[file] = known = new Dictionary<string, int>();

            string before = line.Substring(0, offset).TrimEnd();
            string previous = Regex.Match(before, @"[#\w]+$").Value;
            string after = line.Substring(end).TrimStart();
            int id;
            if (previous == "#define")
                id = known[word] = C_Macro;
            else if (previous == "class" || previous == "struct" || previous == "union" || previous == "enum")
                id = known[word] = C_Type;
            else if (previous == "namespace")
                id = known[word] = C_Namespace;
            else if (known.TryGetValue(word, out int knownId))
                id = knownId;
            else if (IsShaderFile(file))
                id = C_Undefined;
            else if (Regex.IsMatch(line, @"\benum\b") && before.Contains('{'))
                id = known[word] = C_EnumMember;
            else if (after.StartsWith("::"))
                id = C_Namespace;
            else if (after.StartsWith("("))
                id = C_Function;
            else
                id = C_Var;

            // A variable on an indented line that is not reached through an object is a local.
            bool local = id == C_Var && line.Length > 0 && char.IsWhiteSpace(line[0]) && !before.EndsWith(".") && !before.EndsWith("->");
            *colorId = id;
            *bold = (byte)(local && IsOn("LocalSymbolsInBold") ? 1 : 0);
            *italic = (byte)((id == C_Macro || id == C_EnumMember) && IsOn("StableSymbolsInItalics") ? 1 : 0);
        }

        private static string WordAt(string text, int pos, out int start)
        {
            start = Math.Clamp(pos, 0, text.Length);
            int end = start;
            while (start > 0 && (char.IsLetterOrDigit(text[start - 1]) || text[start - 1] == '_'))
                start--;
            while (end < text.Length && (char.IsLetterOrDigit(text[end]) || text[end] == '_'))
                end++;
            return text.Substring(start, end - start);
        }

        /// <summary>
        /// The definition of the symbol at pos is the first line of the active text that names it.
        /// </summary>
        private static int DefinitionLine(int pos, out string[] lines)
        {
            lines = ActiveText.Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
            string word = WordAt(ActiveText, pos, out _);
            return word.Length == 0 ? -1 : Array.FindIndex(lines, l => Regex.IsMatch(l, @"\b" + Regex.Escape(word) + @"\b"));
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static char* GetDefFromPos(int pos, char** macroExpansion)
        {
            int index = DefinitionLine(pos, out string[] lines);
            if (index < 0)
                return null;
            Match define = Regex.Match(lines[index], @"^\s*#define\s+\w+(.*)$");
            *macroExpansion = define.Success ? Ret(define.Groups[1].Value.Trim()) : null;
            return Ret(lines[index].Trim());
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static char* GetExtraDefInfoFromPos(int pos)
        {
            string word = WordAt(ActiveText, pos, out _);
            int uses = word.Length == 0 ? 0 : Regex.Matches(ActiveText, @"\b" + Regex.Escape(word) + @"\b").Count;
            return uses == 0 ? null : Ret($"// {uses} references");
        }

        /// <summary>
        /// The comment lines right above the definition; defLen receives their count.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static char* GetCommentFromPos(int pos, int isAdd, int* defLen)
        {
            int index = DefinitionLine(pos, out string[] lines);
            var comment = new List<string>();
            for (int i = index - 1; i >= 0 && lines[i].TrimStart().StartsWith("//"); i--)
                comment.Insert(0, lines[i].Trim());
            *defLen = comment.Count;
            return Ret(string.Join("\n", comment));
        }
    }
}
