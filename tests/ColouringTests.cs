using System;
using System.Collections.Generic;
using System.Linq;
using DradaVia.VisualAssist.Interop;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Utilities;
using Stubs;
using Xunit;

namespace VaTests
{
    /// <summary>
    /// The colouring jobs as the example host runs them: files opened in the composed editor, the
    /// exported taggers and classifiers asked for their spans.
    /// </summary>
    public class ColouringTests
    {
        /// <summary>
        /// Reading Plugin.Exports first runs Plugin's static constructor, which attaches the engine
        /// and composes the parts. Only then are the settings reset and the change fired, so each
        /// test starts from the defaults rather than a value a previous test left.
        /// </summary>
        public ColouringTests()
        {
            _ = Plugin.Exports;
            NativeEngine.ResetSettings();
            VaManagedService.Get().Settings.FireSettingsChanged();
        }

        /// <summary>
        /// Each call opens a fresh buffer, and Classify sorts the spans by start. A symbol coloured
        /// twice, like side below, therefore yields two entries.
        /// </summary>
        private static List<string> Colour(string filePath, string text) =>
            VisualStudio.Classify(Plugin.Exports, VisualStudio.OpenFile(Plugin.Exports, filePath, text))
                .Select(s => s.Span.GetText() + " -> " + s.Classification).ToList();

        private const string Cpp = "#define LIMIT 4\nnamespace shapes\n{\n    enum Kind { Round, Flat };\n    class Box;\n    int area(Box* box)\n    {\n        int side = LIMIT;\n        return shapes::area(box) + Flat;\n    }\n}\n";

        [Fact]
        public void CppSymbolsAreColouredByKind()
        {
            List<string> spans = Colour("/src/shapes.cpp", Cpp);
            Assert.Contains("LIMIT -> vax_type_macro", spans);
            Assert.Contains("shapes -> vax_type_namespace", spans);
            Assert.Contains("Kind -> vax_type_class", spans);
            Assert.Contains("Box -> vax_type_class", spans);
            Assert.Contains("Round -> vax_type_enum_member", spans);
            Assert.Contains("area -> vax_type_method", spans);
            Assert.Contains("side -> vax_type_var", spans);
            Assert.Contains("side -> vax_type_bold", spans);
            Assert.Contains("Flat -> vax_type_italic", spans);
            // Keywords such as int, and the word after #, are expected to get no span.
            Assert.DoesNotContain(spans, s => s.StartsWith("int ") || s.StartsWith("define "));
        }

        [Fact]
        public void NothingIsColouredWhenColouringIsOff()
        {
            NativeEngine.Settings["ActiveSyntaxColoring"] = false;
            VaManagedService.Get().Settings.FireSettingsChanged();
            Assert.Empty(Colour("/src/off.cpp", Cpp));
            Assert.Empty(Colour("/src/notes.txt", Cpp));
        }

        [Fact]
        public void ShaderSymbolsAreColouredByTheShaderRules()
        {
            string shader = "#if defined(LIMIT)\nTexture2D source;\nstruct In { float2 uv : BLURWEIGHT; };\n[earlydepthstencil]\nfloat4 main(In input) { return saturate(source); }\n#endif\n";
            List<string> spans = Colour("/src/blur.hlsl", shader);
            Assert.Contains("float4 -> keyword", spans);
            Assert.Contains("Texture2D -> vax_type_class", spans);
            Assert.Contains("BLURWEIGHT -> vax_type_macro", spans);
            Assert.Contains("earlydepthstencil -> vax_type_class", spans);
            Assert.Contains("saturate -> vax_type_method", spans);
            // Names inside the #if defined(...) condition are expected to stay uncoloured.
            Assert.DoesNotContain(spans, s => s.StartsWith("defined ") || s.StartsWith("LIMIT "));
        }

        [Fact]
        public void CudaAndUserShaderExtensionsMapToCpp()
        {
            // Opening a file runs the view creation listeners. After that, cu, cuh and hlsl (from
            // the default ShaderExtensions "hlsl;fx") are expected to map to C/C++, while usf,
            // which is not in that list, keeps UNDEFINED.
            VisualStudio.OpenFile(Plugin.Exports, "/src/kernel.cu", "");
            IFileExtensionRegistryService extensions = Plugin.Editor.FileExtensionRegistry;
            Assert.Equal("C/C++", extensions.GetContentTypeForExtension("cu").TypeName);
            Assert.Equal("C/C++", extensions.GetContentTypeForExtension("cuh").TypeName);
            Assert.Equal("C/C++", extensions.GetContentTypeForExtension(".hlsl").TypeName);
            Assert.Equal("UNDEFINED", extensions.GetContentTypeForExtension("usf").TypeName);
        }

        [Fact]
        public void BuildOutputErrorsAreColouredOverTheEngineRange()
        {
            string log = "Build started\nmain.cpp(3): error C2065: 'x': undeclared identifier\n";
            // A .log path opens as build output. Of the error line, only the part from "error" to
            // its end is coloured, and "Build started" gives nothing. A background colour is
            // expected to switch the classification to the custom one.
            Assert.Equal(new[] { "error C2065: 'x': undeclared identifier -> vax_type_build_output" }, Colour("/out/build.log", log));

            NativeEngine.Settings["ColorBuildOutputBg"] = 0x202020u;
            VaManagedService.Get().Settings.FireSettingsChanged();
            Assert.Equal(new[] { "error C2065: 'x': undeclared identifier -> vax_type_build_output_custom" }, Colour("/out/build2.log", log));
        }

        /// <summary>
        /// Stands in for a signature help session through Fake.Of; Dismiss raises Dismissed with a
        /// session proxy as sender.
        /// </summary>
        public sealed class Session
        {
            public event EventHandler Dismissed;
            public PropertyCollection Properties { get; } = new PropertyCollection();
            public void Dismiss() => Dismissed?.Invoke(Fake.Of<ISignatureHelpSession>(this), EventArgs.Empty);
        }

        [Fact]
        public void SignatureHelpOpenAndDismissReachTheEngine()
        {
            ITextBuffer buffer = VisualStudio.OpenFile(Plugin.Exports, "/src/call.cpp", "f(1);");
            var session = new Session();
            NativeEngine.ParamInfoReports.Clear();
            // Every provider augments the same session twice and the session is dismissed twice,
            // yet the engine is expected to hear exactly one open (true) and then one close
            // (false).
            foreach (var provider in Plugin.Exports.GetExportedValues<ISignatureHelpSourceProvider>())
            {
                ISignatureHelpSource source = provider.TryCreateSignatureHelpSource(buffer);
                source.AugmentSignatureHelpSession(Fake.Of<ISignatureHelpSession>(session), new List<ISignature>());
                source.AugmentSignatureHelpSession(Fake.Of<ISignatureHelpSession>(session), new List<ISignature>());
            }
            session.Dismiss();
            session.Dismiss();
            Assert.Equal(new[] { true, false }, NativeEngine.ParamInfoReports);
        }
    }
}
