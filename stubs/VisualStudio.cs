// Stand-in for Visual Studio's part in loading the plug-in: it composes the plug-in's MEF parts
// with the editor stand-ins using Visual Studio's own MEF engine, opens files as Visual Studio does
// (view creation listeners first, then the content type the extension maps to; a .log file is build
// output) and asks the exported taggers and classifiers for a buffer's spans.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.VisualStudio.Composition;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;

namespace Stubs
{
    public static class VisualStudio
    {
        /// <summary>
        /// Composes the parts of the given assemblies with those of this one. Part types that cannot
        /// load here (WPF) and parts whose imports cannot be met are left out, as the MEF engine
        /// does.
        /// </summary>
        public static ExportProvider Compose(params Assembly[] assemblies)
        {
            Resolver resolver = Resolver.DefaultInstance;
            PartDiscovery discovery = PartDiscovery.Combine(
                new AttributedPartDiscoveryV1(resolver),
                new AttributedPartDiscovery(resolver, isNonPublicSupported: true));
            DiscoveredParts parts = discovery.CreatePartsAsync(assemblies.Append(typeof(VisualStudio).Assembly).Distinct()).GetAwaiter().GetResult();
            ComposableCatalog catalog = ComposableCatalog.Create(resolver).AddParts(parts);
            return CompositionConfiguration.Create(catalog).CreateExportProviderFactory().CreateExportProvider();
        }

        /// <summary>
        /// Opens a file's text as a document: its view is announced to the view creation listeners,
        /// then the buffer takes the content type its extension maps to.
        /// </summary>
        public static ITextBuffer OpenFile(ExportProvider exports, string filePath, string text)
        {
            VisualStudioEditor editor = exports.GetExportedValue<VisualStudioEditor>();
            ITextBuffer buffer = editor.OpenDocument(filePath, text, ContentTypeOf(editor, filePath));
            if (!buffer.ContentType.IsOfType("BuildOutput"))
            {
                foreach (IVsTextViewCreationListener listener in exports.GetExportedValues<IVsTextViewCreationListener>())
                    listener.VsTextViewCreated(editor.CreateViewAdapter(buffer));
                IContentType mapped = ContentTypeOf(editor, filePath);
                if (mapped != buffer.ContentType)
                    buffer.ChangeContentType(mapped, null);
            }
            return buffer;
        }

        private static IContentType ContentTypeOf(VisualStudioEditor editor, string filePath)
        {
            string extension = Path.GetExtension(filePath);
            if (extension.Equals(".log", StringComparison.OrdinalIgnoreCase))
                return editor.ContentTypeRegistry.GetContentType("BuildOutput");
            IContentType type = editor.FileExtensionRegistry.GetContentTypeForExtension(extension);
            return type.TypeName == "UNDEFINED" ? editor.ContentTypeRegistry.GetContentType("text") : type;
        }

        /// <summary>
        /// The classified spans that the exported taggers and classifiers of the buffer's content
        /// type give for the whole buffer, in buffer order.
        /// </summary>
        public static List<(SnapshotSpan Span, string Classification)> Classify(ExportProvider exports, ITextBuffer buffer)
        {
            var result = new List<(SnapshotSpan, string)>();
            ITextSnapshot snapshot = buffer.CurrentSnapshot;
            var whole = new NormalizedSnapshotSpanCollection(new SnapshotSpan(snapshot, 0, snapshot.Length));
            foreach (var provider in exports.GetExports<ITaggerProvider, IDictionary<string, object>>().Where(p => Serves(p.Metadata, buffer)))
                if (provider.Value.CreateTagger<IClassificationTag>(buffer) is ITagger<IClassificationTag> tagger)
                    result.AddRange(tagger.GetTags(whole).Select(t => (t.Span, t.Tag.ClassificationType.Classification)));
            foreach (var provider in exports.GetExports<IClassifierProvider, IDictionary<string, object>>().Where(p => Serves(p.Metadata, buffer)))
                if (provider.Value.GetClassifier(buffer) is IClassifier classifier)
                    foreach (ITextSnapshotLine line in snapshot.Lines)
                        result.AddRange(classifier.GetClassificationSpans(line.Extent).Select(c => (c.Span, c.ClassificationType.Classification)));
            return result.OrderBy(r => r.Item1.Start.Position).ToList();
        }

        private static bool Serves(IDictionary<string, object> metadata, ITextBuffer buffer) =>
            metadata.TryGetValue("ContentTypes", out object types)
            && (types as IEnumerable<string> ?? new[] { types as string }).Any(buffer.ContentType.IsOfType);
    }
}
