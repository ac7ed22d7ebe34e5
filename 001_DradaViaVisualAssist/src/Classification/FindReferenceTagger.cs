/*
 * Highlights, with a whole-word and case-sensitive match, every occurrence of the word at the
 * caret in C-family documents. The provider attaches one tagger per view, stored in the view's
 * properties. It does so only for primary or peek views whose top buffer is the requested buffer,
 * whose document has a path, and which the managed service accepts. The tagger follows caret
 * moves, settings changes and find-state clears. On each caret move it finds the word extent,
 * hands the text to the base class's search and starts the base class's timer. Detach removes the
 * subscriptions made in the constructor.
 */
using System;
using System.Linq;
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;
using Microsoft.VisualStudio.Text.Operations;
using Microsoft.VisualStudio.Text.Outlining;
using Microsoft.VisualStudio.Shell.Interop;
using System.Windows.Input;
using DradaVia.VisualAssist.Interop;

namespace DradaVia.VisualAssist.Classification
{
    [Export(typeof(IViewTaggerProvider))]
    [ContentType("any")]
    [TagType(typeof(WordHighlightTag))]
    internal sealed class WordHighlightTaggerProvider : IViewTaggerProvider
    {
#pragma warning disable 0649
        [Import]
        internal ITextSearchService SearchService;

        [Import]
        internal IClassificationTypeRegistryService ClassificationRegistry;

        [Import]
        internal ITextStructureNavigatorSelectorService NavigatorSelector;

        [Import]
        internal ITextDocumentFactoryService DocumentFactory;
#pragma warning restore 0649

        public ITagger<T> CreateTagger<T>(ITextView textView, ITextBuffer buffer) where T : ITag
        {
            if ((null == textView) || (null == buffer) || (null == ClassificationRegistry) || (null == SearchService) ||
                (null == NavigatorSelector) || (null == DocumentFactory))
                return null;

            // Only views with one of these two roles qualify, and only for the view's own top
            // buffer; other buffers shown in the same view get no tagger.
            if ((!textView.Roles.Contains("PRIMARYDOCUMENT") && !textView.Roles.Contains("EMBEDDED_PEEK_TEXT_VIEW"))
                || textView.TextBuffer != buffer)
                return null;

            // The content type is checked on the view's document buffer, not on the buffer passed
            // in.
            if (!ContentTypeHelper.IsCFamilyContent(textView.TextDataModel.DocumentBuffer.ContentType))
                return null;

            ITextDocument textDocument;
            DocumentFactory.TryGetTextDocument(textView.TextDataModel.DocumentBuffer, out textDocument);
            if (null == textDocument)
                return null;

            string fileName = textDocument.FilePath;
            if (String.IsNullOrWhiteSpace(fileName))
                return null;

            if (!VaManagedService.Get().ShouldFileBeAttachedToForSimpleHighlights(fileName))
                return null;

            ITextStructureNavigator textStructureNavigator = NavigatorSelector.GetTextStructureNavigator(buffer);
            if (null == textStructureNavigator)
                return null;

            // The first qualifying call creates the view's tagger with the "vax_type_find_ref"
            // classification, and later calls return that same instance.
            return textView.Properties.GetOrCreateSingletonProperty<WordHighlightTagger>(delegate { return new WordHighlightTagger(textView, buffer, fileName, ClassificationRegistry.GetClassificationType("vax_type_find_ref"), SearchService, textStructureNavigator); }) as ITagger<T>;
        }
    }

    /////////////////////////////////////////////////////////////////////////////
    /////////////////////////////////////////////////////////////////////////////
    internal class WordHighlightTagger : SearchHighlighterBase
    {
        private ITextStructureNavigator _TextStructureNavigator;
        /// <summary>
        /// Text of the word last searched; moving to a different word clears the old highlights
        /// first.
        /// </summary>
        private string _lastSelection;
        private string _fileName;

        /////////////////////////////////////////////////////////////////////////////
        public WordHighlightTagger(ITextView view, ITextBuffer sourceBuffer, string fileName, IClassificationType type, ITextSearchService search, ITextStructureNavigator textStructureNavigator)
            : base(view, sourceBuffer, type, search)
        {
            _TextStructureNavigator = textStructureNavigator;
            _fileName = fileName;

            // Worked out once here and recomputed on every settings change; while false, caret
            // moves are ignored.
            if (!VaManagedService.Get().Settings.VaEnabled || !VaManagedService.Get().Settings.SimpleWordHighlights || !VaManagedService.Get().ShouldFileBeAttachedToForBasicServices(_fileName))
                isEnabled = false;
            else
                isEnabled = true;

            if (null != GetView())
                GetView().Caret.PositionChanged += view_CaretPositionChanged;

            // The service's events keep a reference to this tagger until Detach unsubscribes these
            // same handlers.
            VaManagedService.Get().Settings.OnSettingsChanged += new EventHandler<EventArgs>(Settings_OnSettingsChanged);
            VaManagedService.Get().FindStateCleared += new EventHandler<FindStateClearedEventArgs>(FindReferenceClassifier_FindStateCleared);
        }

        /////////////////////////////////////////////////////////////////////////////
        protected override void Detach()
        {
            if (null != GetView())
                GetView().Caret.PositionChanged -= view_CaretPositionChanged;

            _TextStructureNavigator = null;

            VaManagedService.Get().Settings.OnSettingsChanged -= new EventHandler<EventArgs>(Settings_OnSettingsChanged);
            VaManagedService.Get().FindStateCleared -= new EventHandler<FindStateClearedEventArgs>(FindReferenceClassifier_FindStateCleared);

            // Local handlers are removed before the base class finishes detaching.
            base.Detach();
        }

        /////////////////////////////////////////////////////////////////////////////
        private void FindReferenceClassifier_FindStateCleared(object sender, FindStateClearedEventArgs e)
        {
            // A cleared find state elsewhere also removes these highlights.
            ClearSearch();
        }

        /////////////////////////////////////////////////////////////////////////////
        private void Settings_OnSettingsChanged(object sender, EventArgs e)
        {
            // Disabling stops any pending search and clears current highlights. Enabling only sets
            // the flag, so nothing is highlighted until the caret moves again.
            VaSettings settings = (VaSettings)sender;
            if (!settings.VaEnabled || !settings.SimpleWordHighlights || !VaManagedService.Get().ShouldFileBeAttachedToForBasicServices(_fileName))
            {
                isEnabled = false;
                GetSearchTimer().Stop();
                ClearSearch();
            }
            else
                isEnabled = true;
        }

        /////////////////////////////////////////////////////////////////////////////
        private void view_CaretPositionChanged(object sender, CaretPositionChangedEventArgs e)
        {
            if (!isEnabled)
                return;

            // Stopped before any early return, so a caret move that is ignored still cancels a
            // pending search, while existing highlights stay.
            GetSearchTimer().Stop();

            if (GetView().Caret.IsHidden)
                return;

            // Don't color the tag while clicking to define a rectangular selection, or double/triple clicking to select a word/line, or actively dragging to select
            if (Mouse.LeftButton == MouseButtonState.Pressed)
                if (GetView().Selection.StreamSelectionSpan.Length > 0)
                    return;

            CaretPosition caretPosition = e.NewPosition;
            // A caret at buffer offset 0 never triggers a highlight.
            if (caretPosition.BufferPosition == 0)
                return;

            // Maps the caret into this tagger's buffer; if it does not map there, nothing happens.
            SnapshotPoint? position = caretPosition.Point.GetPoint(GetBuffer(), caretPosition.Affinity);
            if (!position.HasValue)
                return;

            SnapshotPoint caret = position.Value;
            TextExtent wordExtent;
            try
            {
                // An ArgumentException from the navigator is taken to mean there is nothing to
                // highlight.
                wordExtent = _TextStructureNavigator.GetExtentOfWord(caret);
            }
            catch (ArgumentException)
            {
                return;
            }

            bool doUpdate = true;
            // Fallback for a caret just after a word. When the extent at the caret starts at the
            // caret, the caret is not at the line start, and the previous character is not
            // whitespace, the previous position is tried. With "foo;" and the caret before ';',
            // the first extent has no letter, so "foo" is used instead.
            if (!ExtentIsValid(caret, wordExtent))
            {
                if (wordExtent.Span.Start == caret && caret != caret.GetContainingLine().Start && !Char.IsWhiteSpace((caret - 1).GetChar()))
                {
                    wordExtent = _TextStructureNavigator.GetExtentOfWord(caret - 1);
                    if (!ExtentIsValid(caret, wordExtent))
                        doUpdate = false;
                }
                else
                    doUpdate = false;
            }

            if (doUpdate)
            {
                SnapshotSpan searchSpan = wordExtent.Span;
                string selectedText = searchSpan.GetText();
                // Staying on the same word keeps the current highlights and only re-arms the
                // search.
                if (_lastSelection != selectedText)
                {
                    ClearSearch();
                    _lastSelection = selectedText;
                }

                // "Foo" then matches neither "foo" nor the start of "FooBar".
                SetSearch(selectedText, FindOptions.WholeWord | FindOptions.MatchCase);
                // The search itself runs through the base class's timer, not here.
                GetSearchTimer().Start();
            }
        }

        /////////////////////////////////////////////////////////////////////////////
        private static bool ExtentIsValid(SnapshotPoint currentRequest, TextExtent extent)
        {
            // Valid only if the navigator marks the extent significant and its text has a letter:
            // "_1" passes, while "123" and "==" do not.
            if ((true == extent.IsSignificant) && currentRequest.Snapshot.GetText(extent.Span).Any(c => Char.IsLetter(c)))
                return true;

            return (false);
        }

    }
}
