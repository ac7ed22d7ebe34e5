using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Utilities;
using DradaVia.VisualAssist.MEF;

#pragma warning disable 618 // the legacy quick info API is the one VAQuickInfoSource implements

namespace DradaVia.VisualAssist
{
    /// <summary>
    /// Creates the quick info source of each code buffer and keeps the broker, which the engine asks
    /// through IsQuickInfoActive.
    /// </summary>
    [Export(typeof(IQuickInfoSourceProvider))]
    [Name("VaQuickInfoProvider")]
    [ContentType("code")]
    internal sealed class VaQuickInfoProvider : IQuickInfoSourceProvider
    {
        internal static IQuickInfoBroker gQuickInfoBroker;

        [Import]
        internal IContentTypeRegistryService ContentTypeRegistryService = null;

        [Import]
        internal ITextBufferFactoryService TextBufferFactoryService = null;

        [Import]
        internal VaExportProvider ExportProvider = null;

        private TextViewAdornmentHost contentFactory;

        [ImportingConstructor]
        public VaQuickInfoProvider(IQuickInfoBroker quickInfoBroker)
        {
            gQuickInfoBroker = quickInfoBroker;
        }

        /// <summary>
        /// Made on first use, after the composition has created the export provider it needs.
        /// </summary>
        internal TextViewAdornmentHost ContentFactory
        {
            get { return contentFactory ?? (contentFactory = new TextViewAdornmentHost()); }
        }

        public IQuickInfoSource TryCreateQuickInfoSource(ITextBuffer textBuffer)
        {
            return textBuffer == null ? null : new VAQuickInfoSource(textBuffer, this);
        }
    }

    /// <summary>
    /// Handed to AugmentQuickInfoSession_do by a caller that waits for the augmentation; the
    /// session calls pass none.
    /// </summary>
    internal sealed class QuickInfoWaitSemaphore
    {
    }
}
