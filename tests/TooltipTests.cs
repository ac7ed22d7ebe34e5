/*
 * Exercises the adornment factory, colour attributes, tag production and comment-line counting
 * against stub engines and buffers. The tooltip and comment tests build elements through the
 * exported factory and read them back through AdornmentFactory's static helpers. The colour tests
 * reset the engine's settings and raise a settings-changed event before building attributes. The
 * tag test drives a small TagProducerBase subclass and records the span of each TagsChanged event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DradaVia.VisualAssist;
using DradaVia.VisualAssist.Classification;
using DradaVia.VisualAssist.MEF;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Tagging;
using Stubs;
using Xunit;

namespace VaTests
{
    public class TooltipTests
    {
        /// <summary>
        /// Resolved from Plugin.Exports rather than constructed directly, so the elements under
        /// test are the ones the exported factory produces.
        /// </summary>
        private readonly IVaTextAdornmentElementFactory factory = Plugin.Exports.GetExportedValue<IVaTextAdornmentElementFactory>();

        [Fact]
        public void TooltipElementsAreBuiltAndReadBack()
        {
            // A declaration made of two classified runs; its text is the runs joined with no
            // separator, "int " plus "count".
            object declaration = factory.CreateClassifiedTextElement(new[]
            {
                factory.CreateClassifiedTextRun("keyword", "int ", null, null, false, false, false, false, true),
                factory.CreateClassifiedTextRun("identifier", "count", null, null, true, false, false, false, false),
            });
            object link = factory.CreateHyperlinkElement("docs", "open the docs", () => { });
            object tooltip = factory.CreateContainerElement(true, false, new[] { declaration, link, factory.CreateThematicBreakElement(), factory.CreatePlainTextElement("the count") });

            // Runs yield their text in order, the hyperlink yields "docs" rather than its tooltip,
            // and container children are separated by line breaks, which gives two in a row
            // between the link and the plain text where the thematic break sits.
            Assert.Equal(new[] { "int ", "count", Environment.NewLine, "docs", Environment.NewLine, Environment.NewLine, "the count" },
                AdornmentFactory.EnumerateText(tooltip).ToArray());
            // GetText concatenates the list's pieces, so the raw Environment.NewLine string lands
            // verbatim between "int count" and "docs".
            Assert.Equal("int count" + Environment.NewLine + "docs", AdornmentFactory.GetText(new List<object> { declaration, Environment.NewLine, link }));
            // Only the ClassifiedRun nodes under the declaration are returned, in document order.
            Assert.Equal(new[] { "int ", "count" }, AdornmentFactory.EnumerateDescendants(declaration, AdornmentFactory.NodeKind.ClassifiedRun).Select(n => n.Text));
        }
    }

    public class ColorAttributeTests
    {
        public ColorAttributeTests()
        {
            // Plugin.Exports is read before the engine is touched; the value itself is discarded.
            _ = Plugin.Exports;
            // xUnit builds a new instance for each test, so every test starts from reset settings,
            // and firing the event notifies the managed settings of the reset.
            NativeEngine.ResetSettings();
            DradaVia.VisualAssist.Interop.VaManagedService.Get().Settings.FireSettingsChanged();
        }

        [Fact]
        public void TheEngineAnswersColourBoldAndItalicWithinTheSettings()
        {
            // Offset 8 in "#define LIMIT 10" is the L of LIMIT, which is expected to be a macro
            // shown italic and not bold.
            var macro = new VAMEF_ColorAttribute(null, "#define LIMIT 10", 8, 0, 1);
            Assert.Equal((VAColors.C_Macro, false, true), (macro.ColorID, macro.Bold, macro.Italic));
            // Offset 4 is the c of count, a local variable expected bold and not italic.
            var local = new VAMEF_ColorAttribute(null, "    count = LIMIT;", 4, 0, 1);
            Assert.Equal((VAColors.C_Var, true, false), (local.ColorID, local.Bold, local.Italic));

            // Both switches are turned off and the change is fired before the next attributes are
            // built, so those attributes see the new values.
            NativeEngine.Settings["LocalSymbolsInBold"] = false;
            NativeEngine.Settings["StableSymbolsInItalics"] = false;
            DradaVia.VisualAssist.Interop.VaManagedService.Get().Settings.FireSettingsChanged();
            Assert.False(new VAMEF_ColorAttribute(null, "    count = LIMIT;", 4, 0, 1).Bold);
            // Offset 12 is the L of LIMIT again, and it is no longer italic.
            Assert.False(new VAMEF_ColorAttribute(null, "    count = LIMIT;", 12, 0, 1).Italic);
        }
    }

    public class TagProducerTests
    {
        /// <summary>
        /// Exposes the base class's protected block, create and remove operations so the test can
        /// call them directly.
        /// </summary>
        private sealed class Producer : TagProducerBase<TextMarkerTag>
        {
            private readonly ITextBuffer buffer;
            public Producer(ITextBuffer buffer) : base(buffer) => this.buffer = buffer;
            public IDisposable Block() => BlockTagRefresh();
            /// <summary>
            /// EdgeExclusive means text inserted at either edge of the span is not taken into the
            /// tag.
            /// </summary>
            public void Add(int start, int length) => CreateTagSpan(buffer.CurrentSnapshot.CreateTrackingSpan(start, length, SpanTrackingMode.EdgeExclusive), new TextMarkerTag("mark"));
            public int Remove(Predicate<TrackingTagSpan<TextMarkerTag>> match) => RemoveTagSpans(match);
        }

        [Fact]
        public void ChangesInABlockAreReportedOnceAcrossTheirSpan()
        {
            ITextBuffer buffer = new TextBuffer("alpha beta gamma delta", null).Proxy;
            var producer = new Producer(buffer);
            var changes = new List<Span>();
            producer.TagsChanged += (s, e) => changes.Add(e.Span.Span);

            // While the block is held, no TagsChanged is raised; disposing it reports the changes
            // once.
            using (producer.Block())
            {
                producer.Add(0, 5);
                producer.Add(11, 5);
                Assert.Empty(changes);
            }
            // In "alpha beta gamma delta" the tags cover alpha (0..5) and gamma (11..16), so the
            // single change spans their union, 0..16, including the untagged " beta " between
            // them.
            Assert.Equal(new[] { Span.FromBounds(0, 16) }, changes);

            // The span 6..16 covers "beta gamma"; alpha ends at 5 and does not intersect it, which
            // leaves only gamma.
            var visible = new NormalizedSnapshotSpanCollection(new SnapshotSpan(buffer.CurrentSnapshot, 6, 10));
            Assert.Equal(new[] { "gamma" }, producer.GetTags(visible).Select(t => t.Span.GetText()));

            // Only the tag starting at 0 matches; removing it returns 1 and raises a change over
            // alpha's span alone.
            Assert.Equal(1, producer.Remove(t => t.Span.GetSpan(buffer.CurrentSnapshot).Start == 0));
            Assert.Equal(Span.FromBounds(0, 5), changes.Last());
            // A predicate that matches nothing returns 0 and raises no event, so the change count
            // stays at two.
            Assert.Equal(0, producer.Remove(t => false));
            Assert.Equal(2, changes.Count);
        }
    }
}

namespace VaTests
{
    public class CommentLineTests
    {
        private readonly IVaTextAdornmentElementFactory factory = Plugin.Exports.GetExportedValue<IVaTextAdornmentElementFactory>();

        [Fact]
        public void CommentLinesAreCountedOncePerValidLine()
        {
            // Whitespace-only text counts as no comment lines.
            Assert.Equal(0, AdornmentFactory.CountCommentLines(new List<object> { "   " }));
            // The empty line between the two comment lines is not counted, which gives 2.
            Assert.Equal(2, AdornmentFactory.CountCommentLines(new List<object> { "// the first line\n\n// the second line" }));

            object declaration = factory.CreateClassifiedTextElement(new[] { factory.CreateClassifiedTextRun("identifier", "void draw()", null, null, false, false, false, false, true) });
            object overloads = factory.CreateClassifiedTextElement(new[] { factory.CreateClassifiedTextRun("other", "(+2 overloads)", null, null, false, true, false, false, false) });
            // A container holding only a declaration and an overloads note yields no comment
            // lines.
            Assert.Equal(0, AdornmentFactory.CountCommentLines(new List<object> { factory.CreateContainerElement(true, false, new[] { declaration, overloads }) }));
            object declarationRun = factory.CreateClassifiedTextRun("identifier", "void draw()", null, null, false, false, false, false, true);
            object commentRun = factory.CreateClassifiedTextRun("text", "Draws the shape.", null, null, false, false, false, false, false);
            // A plain text run after the declaration run counts as one comment line.
            Assert.Equal(1, AdornmentFactory.CountCommentLines(new List<object> { factory.CreateContainerElement(true, false, new[] { declarationRun, commentRun }) }));
        }
    }
}
