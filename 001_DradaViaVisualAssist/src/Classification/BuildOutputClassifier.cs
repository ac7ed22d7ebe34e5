/*
 * Colours lines in the build output window. For each line, the managed service supplies a column
 * range, and a single span is returned tagged with one of three classification types. A
 * non-default background setting selects the custom type. Otherwise the Output window's "Plain
 * Text" background is read from the font and colour storage, cached for up to 5 seconds, and a
 * dark background selects the alternate type. When a "LogCustom1" type is registered and the
 * service reports version 10, the constructor turns the classifier off. The provider keeps one
 * classifier per buffer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Utilities;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Editor;
using System.Drawing;
using Microsoft.VisualStudio.TextManager.Interop;
using DradaVia.VisualAssist.Interop;

namespace DradaVia.VisualAssist.Classification
{
    internal sealed class BuildOutputClassifier : IClassifier
    {
        /// <summary>
        /// Last background read from the font and colour storage; stays null until a read succeeds.
        /// </summary>
        private uint? _backgroundColourCache;
        /// <summary>
        /// Environment.TickCount of the last read attempt; 0 means never attempted, which forces a
        /// read on first use.
        /// </summary>
        private int _backgroundColourCacheTickCount;

        private IClassificationType _BuildOutputClassificationType;
        private IClassificationType _BuildOutputAltClassificationType;
        private IClassificationType _BuildOutputCustomClassificationType; // for custom background colour
        private bool _isIdeVersion10;

        internal BuildOutputClassifier(IClassificationTypeRegistryService registry)
        {
            _BuildOutputClassificationType = registry.GetClassificationType("vax_type_build_output");
            _BuildOutputAltClassificationType = registry.GetClassificationType("vax_type_build_output_alt");
            _BuildOutputCustomClassificationType = registry.GetClassificationType("vax_type_build_output_custom");

            // Both conditions must hold to switch classification off; after that, every call
            // returns an empty list.
            if (null != registry.GetClassificationType("LogCustom1"))
            {
                VaManagedService vaManagedService = VaManagedService.Get();
                if (null != vaManagedService && 10 == vaManagedService.Settings.IdeVersion)
                    _isIdeVersion10 = true;
            }
        }

        public IList<ClassificationSpan> GetClassificationSpans(SnapshotSpan lineSpan)
        {
            List<ClassificationSpan> classifications = new List<ClassificationSpan>();

            if (_isIdeVersion10)
                return classifications;

            VaManagedService vam = VaManagedService.Get();
            if (null == vam)
                return classifications;

            VaSettings settings = vam.Settings;
            if (!settings.VaEnabled || !settings.ColorBuildOutput)
                return classifications;

            int startColumn = 0;
            int endColumn = 0;
            bool coloured = false;

            // Columns are offsets from the line start, so a line starting at 100 with columns 5
            // and 12 gives the span 100+5 to 100+12. A span is added only when the call returns
            // true and also sets coloured, so a line gets at most one span.
            if (vam.ColourBuildOutputLine(lineSpan.GetText(), ref startColumn, ref endColumn, ref coloured))
            {
                if (coloured)
                {
                    classifications.Add(new ClassificationSpan(new SnapshotSpan(lineSpan.Start + startColumn, lineSpan.Start + endColumn), GetColorizingColorTag()));
                }
            }

            return classifications;
        }

        /////////////////////////////////////////////////////////////////////////////
        private IClassificationType GetColorizingColorTag()
        {
            // Any value other than -1 picks the custom type without touching the colour storage.
            if (VaManagedService.Get().Settings.ColorBuildOutputBg != -1)
                return _BuildOutputCustomClassificationType;

            uint? background = null;

            // The cache is reused within 5000 ms. For example, a last attempt at 20000 and a
            // current tick of 24000 gives 4000, so the cached value is used.
            if (_backgroundColourCacheTickCount != 0 && Environment.TickCount - _backgroundColourCacheTickCount <= 5000)
            {
                background = _backgroundColourCache;
            }
            else
            {
                // On an exception, background stays null and the cache keeps its earlier value,
                // which later calls inside the 5 second window return.
                try
                {
                    IVsFontAndColorStorage fontAndColor = (IVsFontAndColorStorage)Package.GetGlobalService(typeof(SVsFontAndColorStorage));
                    Guid guid = DefGuidList.guidOutputWindowFontCategory;
                    fontAndColor.OpenCategory(ref guid, (uint)(__FCSTORAGEFLAGS.FCSF_READONLY | __FCSTORAGEFLAGS.FCSF_LOADDEFAULTS | __FCSTORAGEFLAGS.FCSF_NOAUTOCOLORS));

                    ColorableItemInfo[] item = new ColorableItemInfo[1];
                    fontAndColor.GetItem("Plain Text", item);
                    background = item[0].crBackground;


                    fontAndColor.CloseCategory();
                    _backgroundColourCache = background;
                }
                catch (Exception)
                {
                }

                // Set after failed attempts too, so a failing read is retried at most once per 5
                // seconds.
                _backgroundColourCacheTickCount = Environment.TickCount;
            }

            // A null background, from a failed read or an empty cache, falls through to the normal
            // type.
            if (background != null && IsBackgroundDark((uint)background))
                return _BuildOutputAltClassificationType;

            return _BuildOutputClassificationType;
        }

        /////////////////////////////////////////////////////////////////////////////
        private static bool IsBackgroundDark(uint color)
        {
            // Only the low 24 bits are kept, so alpha is 0. The storage returns a COLORREF with
            // red in the low byte, which this reads as blue, but the test below compares all three
            // channels to the same bound, so the swap does not matter.
            Color c = Color.FromArgb((int)(color & 0xFFFFFF));
            // Dark only if every channel is under 64: (30,30,30) is dark, while (30,30,80) is not.
            return c.R < 64 && c.G < 64 && c.B < 64;
        }
#pragma warning disable 67
        /// <summary>
        /// Never raised here, so editors only see new colours when they ask for spans again.
        /// </summary>
        public event EventHandler<ClassificationChangedEventArgs> ClassificationChanged;
#pragma warning restore 67
    }
}

namespace DradaVia.VisualAssist.Classification
{
    /// <summary>
    /// Gives each build output buffer its BuildOutputClassifier.
    /// </summary>
    [Export(typeof(IClassifierProvider))]
    [ContentType("BuildOutput")]
    internal sealed class BuildOutputClassifierProvider : IClassifierProvider
    {
        [Import]
        internal IClassificationTypeRegistryService ClassificationRegistry = null;

        public IClassifier GetClassifier(ITextBuffer textBuffer)
        {
            // The first request for a buffer creates its classifier, and later requests for the
            // same buffer get that instance back.
            return textBuffer.Properties.GetOrCreateSingletonProperty(() => new BuildOutputClassifier(ClassificationRegistry));
        }
    }
}
