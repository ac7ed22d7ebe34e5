// Stand-in for Visual Studio's text buffers and snapshots, content types and the file extension
// registry: a buffer holds one fixed text and content type; only the members the plug-in calls exist.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Utilities;

namespace Stubs
{
    public sealed class ContentType
    {
        private readonly IContentType[] baseTypes;

        internal ContentType(string name, IContentType[] baseTypes)
        {
            TypeName = name;
            this.baseTypes = baseTypes;
        }

        public string TypeName { get; }

        public bool IsOfType(string type) =>
            string.Equals(type, TypeName, StringComparison.OrdinalIgnoreCase) || baseTypes.Any(b => b.IsOfType(type));
    }

    /// <summary>
    /// The content types the plug-in meets, by name, and the extensions that map to them.
    /// </summary>
    public sealed class ContentTypes
    {
        private readonly Dictionary<string, IContentType> types = new Dictionary<string, IContentType>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, IContentType> extensions = new Dictionary<string, IContentType>(StringComparer.OrdinalIgnoreCase);

        public ContentTypes()
        {
            Add("UNDEFINED");
            Add("any");
            Add("text", "any");
            Add("code", "text");
            Add("quickinfo", "text");
            Add("Output", "text");
            Add("BuildOutput", "Output");
            foreach (string language in new[] { "C/C++", "HLSL", "CSharp", "JavaScript", "CSS" })
                Add(language, "code");
            foreach (string ext in new[] { "c", "cpp", "cc", "cxx", "h", "hpp", "hxx", "inl" })
                extensions[ext] = types["C/C++"];
            extensions["cs"] = types["CSharp"];
            extensions["js"] = types["JavaScript"];
            extensions["css"] = types["CSS"];
            extensions["txt"] = types["text"];
        }

        private void Add(string name, params string[] baseTypes) =>
            types[name] = Fake.Of<IContentType>(new ContentType(name, baseTypes.Select(b => types[b]).ToArray()));

        // IContentTypeRegistryService
        public IContentType GetContentType(string typeName) => types.TryGetValue(typeName, out IContentType type) ? type : null;

        // IFileExtensionRegistryService; an extension is taken with or without its dot.
        public IContentType GetContentTypeForExtension(string extension) =>
            extensions.TryGetValue(extension.TrimStart('.'), out IContentType type) ? type : types["UNDEFINED"];

        public void AddFileExtension(string extension, IContentType contentType)
        {
            if (extensions.TryGetValue(extension.TrimStart('.'), out IContentType existing) && existing != contentType)
                throw new InvalidOperationException($"{extension} is already mapped to {existing.TypeName}");
            extensions[extension.TrimStart('.')] = contentType;
        }

        public void RemoveFileExtension(string extension) => extensions.Remove(extension.TrimStart('.'));
    }

    public sealed class TextBuffer
    {
        public TextBuffer(string text, IContentType contentType)
        {
            Proxy = Fake.Of<ITextBuffer>(this);
            ContentType = contentType;
            CurrentSnapshot = new TextSnapshot(Proxy, text).Proxy;
        }

        public ITextBuffer Proxy { get; }
        public IContentType ContentType { get; private set; }
        public ITextSnapshot CurrentSnapshot { get; }
        public PropertyCollection Properties { get; } = new PropertyCollection();
        public event EventHandler<ContentTypeChangedEventArgs> ContentTypeChanged;

        /// <summary>
        /// This stub keeps CurrentSnapshot and passes that one snapshot as both the before and
        /// after snapshot of the event. Visual Studio's buffer, by contrast, makes a new snapshot
        /// version for a content type change.
        /// </summary>
        public void ChangeContentType(IContentType newContentType, object editTag)
        {
            IContentType before = ContentType;
            ContentType = newContentType;
            ContentTypeChanged?.Invoke(Proxy, new ContentTypeChangedEventArgs(CurrentSnapshot, CurrentSnapshot, before, newContentType, editTag));
        }
    }

    public sealed class TextSnapshot
    {
        private readonly string text;
        private readonly List<ITextSnapshotLine> lines = new List<ITextSnapshotLine>();

        internal TextSnapshot(ITextBuffer buffer, string text)
        {
            TextBuffer = buffer;
            this.text = text;
            Proxy = Fake.Of<ITextSnapshot>(this);
            int start = 0;
            for (int number = 0; ; number++)
            {
                int end = start;
                // Only \r, \n and \r\n end a line here, whereas Visual Studio's snapshots also
                // break lines at U+0085, U+2028 and U+2029.
                while (end < text.Length && text[end] != '\r' && text[end] != '\n')
                    end++;
                int breakLength = end < text.Length ? (text[end] == '\r' && end + 1 < text.Length && text[end + 1] == '\n' ? 2 : 1) : 0;
                lines.Add(Fake.Of<ITextSnapshotLine>(new TextSnapshotLine(Proxy, number, start, end - start, breakLength)));
                if (breakLength == 0)
                    break;
                start = end + breakLength;
            }
        }

        /// <summary>The snapshot as the plug-in sees it.</summary>
        public ITextSnapshot Proxy { get; }

        public ITextBuffer TextBuffer { get; }
        /// <summary>
        /// This reads through the buffer, so a snapshot reports the buffer's current content type.
        /// In Visual Studio, a snapshot keeps the content type it was made with.
        /// </summary>
        public IContentType ContentType => TextBuffer.ContentType;
        public int Length => text.Length;
        public int LineCount => lines.Count;
        public IEnumerable<ITextSnapshotLine> Lines => lines;
        public char get_Item(int position) => text[position];
        public string GetText() => text;
        public string GetText(Span span) => text.Substring(span.Start, span.Length);
        public string GetText(int startIndex, int length) => text.Substring(startIndex, length);
        public ITextSnapshotLine GetLineFromLineNumber(int lineNumber) => lines[lineNumber];
        /// <summary>
        /// This stub has no range check. A position past the end gives the last line, and a
        /// negative one gives -1, so GetLineFromPosition throws from the list. Visual Studio throws
        /// ArgumentOutOfRangeException for any position below zero or above Length.
        /// </summary>
        public int GetLineNumberFromPosition(int position) => lines.FindLastIndex(l => l.Start.Position <= position);
        public ITextSnapshotLine GetLineFromPosition(int position) => lines[GetLineNumberFromPosition(position)];

        public ITrackingSpan CreateTrackingSpan(Span span, SpanTrackingMode trackingMode) => Fake.Of<ITrackingSpan>(new TrackingSpan(span));
        public ITrackingSpan CreateTrackingSpan(int start, int length, SpanTrackingMode trackingMode) => CreateTrackingSpan(new Span(start, length), trackingMode);

        private sealed class TextSnapshotLine
        {
            private readonly ITextSnapshot snapshot;
            private readonly int start;

            public TextSnapshotLine(ITextSnapshot snapshot, int number, int start, int length, int breakLength)
            {
                this.snapshot = snapshot;
                this.start = start;
                LineNumber = number;
                Length = length;
                LineBreakLength = breakLength;
            }

            public ITextSnapshot Snapshot => snapshot;
            public int LineNumber { get; }
            public int Length { get; }
            public int LineBreakLength { get; }
            public int LengthIncludingLineBreak => Length + LineBreakLength;
            public SnapshotPoint Start => new SnapshotPoint(Snapshot, start);
            public SnapshotPoint End => new SnapshotPoint(Snapshot, start + Length);
            public SnapshotPoint EndIncludingLineBreak => new SnapshotPoint(Snapshot, start + LengthIncludingLineBreak);
            public SnapshotSpan Extent => new SnapshotSpan(Snapshot, start, Length);
            public SnapshotSpan ExtentIncludingLineBreak => new SnapshotSpan(Snapshot, start, LengthIncludingLineBreak);
            public string GetText() => Snapshot.GetText(start, Length);
            public string GetTextIncludingLineBreak() => Snapshot.GetText(start, LengthIncludingLineBreak);
            public string GetLineBreakText() => Snapshot.GetText(start + Length, LineBreakLength);
        }
    }

    /// <summary>
    /// A span of a buffer whose text never changes, so it is the same span in every snapshot.
    /// </summary>
    public sealed class TrackingSpan
    {
        private readonly Span span;

        public TrackingSpan(Span span) => this.span = span;

        public SnapshotSpan GetSpan(ITextSnapshot snapshot) => new SnapshotSpan(snapshot, span);
    }
}
