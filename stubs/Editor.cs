// Stand-in for Visual Studio's editor and shell services, exported as MEF parts so that the plug-in's
// imports are met by composition as in Visual Studio: the content type and file extension registries,
// the classification type registry, a buffer tag aggregator over a plain identifier classifier
// (Visual Studio's own language colouring), text documents with file paths, the editor adapters
// factory and the service provider that leads to the component model. Called members only.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.ComponentModelHost;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.Utilities;

namespace Stubs
{
    /// <summary>A text buffer adapter that is also the file it was loaded from.</summary>
    public interface IVsFileBuffer : IVsTextLines, IPersistFileFormat
    {
    }

    [Export]
    public sealed class VisualStudioEditor
    {
        private readonly ContentTypes contentTypes = new ContentTypes();
        private readonly Dictionary<string, IClassificationType> classificationTypes = new Dictionary<string, IClassificationType>(StringComparer.OrdinalIgnoreCase);
        private readonly Microsoft.VisualStudio.Composition.ExportProvider exportProvider;

        [ImportingConstructor]
        public VisualStudioEditor(
            Microsoft.VisualStudio.Composition.ExportProvider exportProvider,
            [ImportMany] IEnumerable<Lazy<ClassificationTypeDefinition, IDictionary<string, object>>> definitions)
        {
            this.exportProvider = exportProvider;
            ContentTypeRegistry = Fake.Of<IContentTypeRegistryService>(contentTypes);
            FileExtensionRegistry = Fake.Of<IFileExtensionRegistryService>(contentTypes);
            ClassificationTypeRegistry = Fake.Of<IClassificationTypeRegistryService>(this);
            TagAggregatorFactory = new TagAggregators(this);
            DocumentFactory = Fake.Of<ITextDocumentFactoryService>(this);
            EditorAdaptersFactory = Fake.Of<IVsEditorAdaptersFactoryService>(this);
            ServiceProvider = Fake.Of<SVsServiceProvider>(this);

            // The editor's own classifications, then the plug-in's.
            foreach (string name in new[] { "text", "identifier", "keyword", "preprocessor keyword", "comment", "string", "number", "other" })
                classificationTypes[name] = Fake.Of<IClassificationType>(new ClassificationType(name));
            foreach (var definition in definitions)
                if (definition.Metadata.TryGetValue("Name", out object name) && name is string text)
                    classificationTypes[text] = Fake.Of<IClassificationType>(new ClassificationType(text));
        }

        [Export] public IContentTypeRegistryService ContentTypeRegistry { get; }
        [Export] public IFileExtensionRegistryService FileExtensionRegistry { get; }
        [Export] public IClassificationTypeRegistryService ClassificationTypeRegistry { get; }
        [Export] public IBufferTagAggregatorFactoryService TagAggregatorFactory { get; }
        [Export] public ITextDocumentFactoryService DocumentFactory { get; }
        [Export] public IVsEditorAdaptersFactoryService EditorAdaptersFactory { get; }
        [Export] public SVsServiceProvider ServiceProvider { get; }

        /// <summary>Opens a file's text in a buffer of the given content type, as a document.</summary>
        public ITextBuffer OpenDocument(string filePath, string text, IContentType contentType)
        {
            ITextBuffer buffer = new TextBuffer(text, contentType).Proxy;
            buffer.Properties.AddProperty(typeof(ITextDocument), Fake.Of<ITextDocument>(new TextDocument(filePath, buffer)));
            return buffer;
        }

        /// <summary>The legacy view adapter of a buffer, as Visual Studio hands it to view creation listeners.</summary>
        public IVsTextView CreateViewAdapter(ITextBuffer buffer) => Fake.Of<IVsTextView>(new TextViewAdapter((IVsTextLines)GetBufferAdapter(buffer)));

        // IClassificationTypeRegistryService
        public IClassificationType GetClassificationType(string type) => classificationTypes.TryGetValue(type, out IClassificationType t) ? t : null;

        /// <summary>
        /// A class of its own: a stand-in made by Fake cannot carry the constraint of a generic method.
        /// </summary>
        private sealed class TagAggregators : IBufferTagAggregatorFactoryService
        {
            private readonly VisualStudioEditor editor;

            public TagAggregators(VisualStudioEditor editor) => this.editor = editor;

            public ITagAggregator<T> CreateTagAggregator<T>(ITextBuffer buffer) where T : ITag
            {
                // Visual Studio's factory builds aggregators for any tag type; this stub serves
                // only classification tags and throws for the rest.
                if (typeof(T) != typeof(IClassificationTag))
                    throw new NotSupportedException("only classification tags are aggregated here");
                // The buffer argument is ignored. Each aggregator wraps a new token classifier
                // that reads whatever snapshot its spans come from, whereas Visual Studio's
                // aggregator gathers the taggers of the given buffer.
                return (ITagAggregator<T>)Fake.Of<ITagAggregator<IClassificationTag>>(new IdentifierClassifier(editor));
            }

            /// <summary>
            /// The options are ignored here; Visual Studio's factory applies them.
            /// </summary>
            public ITagAggregator<T> CreateTagAggregator<T>(ITextBuffer buffer, TagAggregatorOptions options) where T : ITag => CreateTagAggregator<T>(buffer);
        }

        // ITextDocumentFactoryService
        public bool TryGetTextDocument(ITextBuffer textBuffer, out ITextDocument textDocument) =>
            textBuffer.Properties.TryGetProperty(typeof(ITextDocument), out textDocument);

        // IVsEditorAdaptersFactoryService
        public IVsTextBuffer GetBufferAdapter(ITextBuffer textBuffer) =>
            textBuffer.Properties.GetOrCreateSingletonProperty(typeof(IVsTextBuffer),
                () => (IVsTextBuffer)Fake.Of<IVsFileBuffer>(new BufferAdapter(textBuffer, this)));

        /// <summary>There are no WPF views here.</summary>
        public Microsoft.VisualStudio.Text.Editor.IWpfTextView GetWpfTextView(IVsTextView viewAdapter) => null;

        // SVsServiceProvider: the component model is the one service asked for.
        public object GetService(Type serviceType) =>
            serviceType == typeof(SComponentModel) ? Fake.Of<IComponentModel>(new ComponentModel(exportProvider)) : null;

        private sealed class ClassificationType
        {
            public ClassificationType(string name) => Classification = name;
            public string Classification { get; }
            public bool IsOfType(string type) => string.Equals(type, Classification, StringComparison.OrdinalIgnoreCase);
        }

        private sealed class TextDocument
        {
            public TextDocument(string filePath, ITextBuffer buffer)
            {
                FilePath = filePath;
                TextBuffer = buffer;
            }

            public string FilePath { get; }
            public ITextBuffer TextBuffer { get; }
        }

        private sealed class BufferAdapter
        {
            private readonly ITextBuffer buffer;
            private readonly VisualStudioEditor editor;

            public BufferAdapter(ITextBuffer buffer, VisualStudioEditor editor)
            {
                this.buffer = buffer;
                this.editor = editor;
            }

            public int GetCurFile(out string ppszFilename, out uint pnFormatIndex)
            {
                pnFormatIndex = 0;
                ppszFilename = editor.TryGetTextDocument(buffer, out ITextDocument document) ? document.FilePath : null;
                return ppszFilename == null ? VSConstants.E_FAIL : VSConstants.S_OK;
            }
        }

        private sealed class TextViewAdapter
        {
            private readonly IVsTextLines lines;

            public TextViewAdapter(IVsTextLines lines) => this.lines = lines;

            public int GetBuffer(out IVsTextLines ppBuffer)
            {
                ppBuffer = lines;
                return VSConstants.S_OK;
            }
        }

        private sealed class ComponentModel
        {
            private readonly Microsoft.VisualStudio.Composition.ExportProvider exportProvider;

            public ComponentModel(Microsoft.VisualStudio.Composition.ExportProvider exportProvider) => this.exportProvider = exportProvider;

            public T GetService<T>() where T : class => exportProvider.GetExportedValue<T>();

            public ICompositionService DefaultCompositionService =>
                new CompositionContainer(Microsoft.VisualStudio.Composition.NetFxAdapters.AsExportProvider(exportProvider));
        }

        /// <summary>
        /// Visual Studio's own colouring, reduced to what the plug-in reads: identifiers, keywords and
        /// preprocessor directives, outside comments, strings and character literals.
        /// </summary>
        private sealed class IdentifierClassifier
        {
            private static readonly HashSet<string> sKeywords = new HashSet<string>(
                ("alignas alignof asm auto bool break case catch char class const constexpr continue default delete do double else enum explicit " +
                 "extern false float for friend goto if inline int long mutable namespace new noexcept nullptr operator private protected public " +
                 "register return short signed sizeof static struct switch template this throw true try typedef typename union unsigned using " +
                 "virtual void volatile while").Split(' '));
            private static readonly Regex sTokens = new Regex(@"//[^\r\n]*|/\*.*?\*/|""(\\.|[^""\\\r\n])*""|'(\\.|[^'\\\r\n])*'|\#\s*\w+|\b[A-Za-z_]\w*\b|\d\w*", RegexOptions.Singleline);
            private readonly VisualStudioEditor editor;

            public IdentifierClassifier(VisualStudioEditor editor) => this.editor = editor;

            public IEnumerable<IMappingTagSpan<IClassificationTag>> GetTags(NormalizedSnapshotSpanCollection snapshotSpans)
            {
                if (snapshotSpans.Count == 0)
                    yield break;
                ITextSnapshot snapshot = snapshotSpans[0].Snapshot;
                foreach (Match token in sTokens.Matches(snapshot.GetText()))
                {
                    string classification = token.Value[0] == '#' ? "preprocessor keyword"
                        : char.IsLetter(token.Value[0]) || token.Value[0] == '_' ? (sKeywords.Contains(token.Value) ? "keyword" : "identifier")
                        : null;
                    var span = new SnapshotSpan(snapshot, token.Index, token.Length);
                    // Only identifiers, keywords and preprocessor directives are tagged. Comments,
                    // strings, characters and numbers are matched only so that their insides are
                    // not read as identifiers, though Visual Studio's own colouring tags them too.
                    if (classification != null && snapshotSpans.IntersectsWith(new NormalizedSnapshotSpanCollection(span)))
                        yield return new MappingTagSpan<IClassificationTag>(Fake.Of<IMappingSpan>(new MappingSpan(span)),
                            new ClassificationTag(editor.GetClassificationType(classification)));
                }
            }

            public void Dispose()
            {
            }
        }

        private sealed class MappingSpan
        {
            private readonly SnapshotSpan span;

            public MappingSpan(SnapshotSpan span) => this.span = span;

            /// <summary>
            /// The span is moved by offset alone into whatever snapshot is given, whereas Visual
            /// Studio's mapping spans track the text through edits and across buffers.
            /// </summary>
            public NormalizedSnapshotSpanCollection GetSpans(ITextSnapshot targetSnapshot) =>
                new NormalizedSnapshotSpanCollection(new SnapshotSpan(targetSnapshot, span.Span));
        }
    }
}
