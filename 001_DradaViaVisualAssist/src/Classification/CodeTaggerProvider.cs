/*
 * Hands out one shared SyntaxColorTagger per C-family buffer, kept in the buffer's properties. The
 * first request for a buffer creates it, but only when the buffer is its document's own buffer and
 * colouring is enabled for the file path. Shader files are always enabled; for other files the
 * managed service decides. Every request that returns the tagger raises its reference count.
 * Requests get null when an import is missing, when the stored tagger reports it is updating, or
 * when no tagger applies.
 */
using System;
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Utilities;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Editor;
using DradaVia.VisualAssist.Interop;

namespace DradaVia.VisualAssist.Classification
{
    [Export(typeof(ITaggerProvider))]
    [ContentType("code")]
    [TagType(typeof(VaClassificationTag))]
    internal sealed class CodeTaggerProvider : ITaggerProvider
    {
#pragma warning disable 0649
        [Import]
        internal ITextDocumentFactoryService DocumentFactory;

        [Import]
        internal IClassificationTypeRegistryService ClassificationRegistry;

        [Import]
        internal IBufferTagAggregatorFactoryService AggregatorFactory;

        [Import]
        internal IVsEditorAdaptersFactoryService EditorAdaptersFactory;

        [Import]
        internal DradaVia.VisualAssist.MEF.VaExportProvider ExportProvider;
#pragma warning restore 0649
        public ITagger<T> CreateTagger<T>(ITextBuffer buffer) where T : ITag
        {
            // A null buffer or any missing import means no tagger at all.
            if ((null == buffer) || (null == DocumentFactory) || (null == ClassificationRegistry) || (null == AggregatorFactory) || (null == EditorAdaptersFactory))
                return null;

            // Prefer our custom tagger if already assigned
            SyntaxColorTagger ourTagger = null;
            // A stored tagger that reports an update in progress is withheld, and its reference
            // count is left unchanged.
            if (buffer.Properties.ContainsProperty(typeof(SyntaxColorTagger)))
            {
                ourTagger = buffer.Properties.GetProperty(typeof(SyntaxColorTagger)) as SyntaxColorTagger;
                if (ourTagger != null && ourTagger.GetUpdating())
                    return null;
            }

            // A tagger is only created when none is stored and the content is C-family; other
            // buffers without a stored tagger get null.
            if (null == ourTagger && ContentTypeHelper.IsCFamilyContent(buffer.ContentType))
            {
                ITextDocument textDocument;
                DocumentFactory.TryGetTextDocument(buffer, out textDocument);
                if (null != textDocument)
                {
                    // A buffer that is not the document's own text buffer gets no tagger.
                    if (textDocument.TextBuffer != buffer)
                        return null;

                    int enableTags = 0;
                    // Only 1, or 3 with C-family content, leads to creation; any other value
                    // leaves ourTagger null and returns null.
                    if (ShaderContentTypeMapper.IsShaderFile(textDocument.FilePath))
                        enableTags = 1;
                    else
                        enableTags = VaManagedService.Get().ShouldColor(textDocument.FilePath);

                    if (1 == enableTags || (3 == enableTags && null != buffer && ContentTypeHelper.IsCFamilyContent(buffer.ContentType)))
                    {
                        int contentOptions = 0;
                        // Because IndexOf > 0 is used, the extension may appear anywhere except at
                        // position 0, and ".htm" also matches ".html". In such files, CSS buffers
                        // get no tagger, JavaScript buffers pass 30720 as options, and other types
                        // pass 0.
                        if (textDocument.FilePath.IndexOf(".htm", StringComparison.InvariantCultureIgnoreCase) > 0 ||
                            textDocument.FilePath.IndexOf(".asp", StringComparison.InvariantCultureIgnoreCase) > 0)
                        {
                            if (buffer.ContentType.TypeName.Equals("CSS", StringComparison.InvariantCultureIgnoreCase))
                                return null;
                            if (buffer.ContentType.TypeName.Equals("javascript", StringComparison.InvariantCultureIgnoreCase))
                                contentOptions = 30720;
                        }

                        ourTagger = new SyntaxColorTagger(buffer, ClassificationRegistry, EditorAdaptersFactory, contentOptions);
                        // Stored before counting, so later requests for this buffer reuse this
                        // instance instead of building another.
                        buffer.Properties.AddProperty(typeof(SyntaxColorTagger), ourTagger);

                        ourTagger.SetAggregatorFactory(AggregatorFactory);
                    }
                }
            }

            if (ourTagger != null)
            {
                // The creating request is counted as well, so the count equals the number of
                // requests that received this tagger.
                ourTagger.SetRefCount(ourTagger.GetRefCount() + 1);
            }

            // The as-cast yields null when T does not match the tagger's tag type.
            return ourTagger as ITagger<T>;
        }
    }
}
