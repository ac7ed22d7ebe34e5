using System.Reflection;
using DradaVia.VisualAssist.Classification;
using Microsoft.VisualStudio.Composition;
using Stubs;

namespace VaTests
{
    /// <summary>
    /// The plug-in as Visual Studio loads it: its parts composed with the editor stand-ins, the
    /// engine stand-in attached.
    /// </summary>
    internal static class Plugin
    {
        public static readonly ExportProvider Exports;

        static Plugin()
        {
            NativeEngine.ResetSettings();
            NativeEngine.Attach();
            Assembly.Load("Microsoft.VisualStudio.VC");
            Exports = VisualStudio.Compose(typeof(CodeTaggerProvider).Assembly);
        }

        public static VisualStudioEditor Editor => Exports.GetExportedValue<VisualStudioEditor>();
    }
}
