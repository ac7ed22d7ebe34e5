/*
 * Highlights occurrences of a search string around the visible part of a text view by attaching
 * highlight tags to tracked spans in the edit buffer. Buffer edits drop the tags they overlap, and
 * edits or viewport moves restart a 100 ms timer. When the timer fires, RefreshHighlights drops
 * stale tags, searches from the top of the viewport to the end of its last line and tags each
 * match. SetSearch only stores the text and options, so a subclass has to schedule the work, for
 * example through the timer from GetSearchTimer. Detach runs when the view closes; it stops the
 * timer and unhooks the buffer and view handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text.Tagging;
using System.Windows.Threading;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Operations;
using Microsoft.VisualStudio.Utilities;
using DradaVia.VisualAssist.Interop;

namespace DradaVia.VisualAssist.Classification
{
    internal abstract class SearchHighlighterBase : TagProducerBase<HighlightTag>
    {
        /// <summary>
        /// Debounce timer, created stopped: edits and viewport moves stop and restart it, so a
        /// burst of typing or scrolling leads to a single refresh 100 ms after the last event.
        /// </summary>
        private DispatcherTimer _updateTimer;
        private ITextView Host;
        private ITextBuffer _textBuffer;
        private FindOptions _findOptions;
        private IClassificationType _classifyAs;
        private ITextSearchService _searchService;
        /// <summary>
        /// Buffer range covered by the last refresh. It is empty until a refresh finishes and again
        /// after OnUpdateSpans, and the layout handler compares against it only when it is not
        /// empty.
        /// </summary>
        private SnapshotSpan _lastSearchSpan;
        protected bool isEnabled;

        /// <summary>
        /// Start positions of the first and last visible lines at the last handled layout; -1 is
        /// never a real position, so the first layout event always counts as a move.
        /// </summary>
        private int _lastFirstLinePosition = -1;
        private int _lastLastLinePosition = -1;
        /// <summary>
        /// Search text; null or empty makes RefreshHighlights return at once, so nothing is tagged
        /// until SetSearch supplies a value.
        /// </summary>
        private string _findNextWhat = "";

        protected SearchHighlighterBase(ITextView host, ITextBuffer textBuffer, IClassificationType classifyAs, ITextSearchService findService)
            : base(textBuffer)
        {
            Host = host;
            _textBuffer = textBuffer;
            _searchService = findService;
            _classifyAs = classifyAs;
            // Subclasses can clear isEnabled to make the edit and layout handlers ignore events
            // and make RefreshHighlights return early.
            isEnabled = true;

            //Setup event handlers
            _textBuffer.Changed += TextBuffer_Changed;
            Host.Closed += TextView_Closed;
            Host.LayoutChanged += TextView_LayoutChanged;

            _updateTimer = new DispatcherTimer();
            _updateTimer.Interval = TimeSpan.FromMilliseconds(100);
            _updateTimer.Tick += Update_Tick;
        }

        /// <summary>
        /// Releases the timer and the event subscriptions so this object no longer holds the view
        /// or buffer. Afterwards the timer and view are null, so nothing that uses them may run
        /// after this.
        /// </summary>
        protected virtual void Detach()
        {
            _updateTimer.Stop();
            _updateTimer = null;

            if (_textBuffer != null)
            {
                _textBuffer.Changed -= TextBuffer_Changed;
                _textBuffer = null;
            }

            if (Host != null)
            {
                Host.Closed -= TextView_Closed;
                Host.LayoutChanged -= TextView_LayoutChanged;
                Host = null;
            }

            _searchService = null;
            _classifyAs = null;
        }

        /// <summary>
        /// Works out a reparse window around the viewport, removes tags outside that window or on
        /// the visible lines, then walks the matches from the viewport start and tags each one. The
        /// window is kept in _lastSearchSpan for TextView_LayoutChanged.
        /// </summary>
        protected void RefreshHighlights()
        {
            if (String.IsNullOrEmpty(_findNextWhat)) return;
            // A refresh skipped here is not retried by itself, because Update_Tick already stopped
            // the timer; the next edit or viewport move starts it again.
            if (!isEnabled || Host.InLayout) return;

            SnapshotPoint firstLineStartInView = Host.TextViewLines.FirstVisibleLine.Start;
            SnapshotPoint lastLineEndInView = Host.TextViewLines.LastVisibleLine.End;

            SnapshotPoint? viewStart = Host.BufferGraph.MapUpToSnapshot(firstLineStartInView, PointTrackingMode.Negative, PositionAffinity.Predecessor, Host.VisualSnapshot);
            SnapshotPoint? viewEnd = Host.BufferGraph.MapUpToSnapshot(lastLineEndInView, PointTrackingMode.Positive, PositionAffinity.Successor, Host.VisualSnapshot);

            if (!viewStart.HasValue || !viewEnd.HasValue)
            {
                return;
            }

            SnapshotPoint? reparseStartPosition;
            SnapshotPoint? reparseEndPosition;

            if (base.GetTextLength() > 200)
            {
                int viewStartLine = viewStart.Value.GetContainingLine().LineNumber;
                int viewEndLine = viewEnd.Value.GetContainingLine().LineNumber;
                int visibleLines = viewEndLine - viewStartLine + 1;
                int lx = 2 * visibleLines;

                viewStartLine = Math.Max(0, viewStartLine - lx);
                viewEndLine = Math.Min(Host.VisualSnapshot.LineCount - 1, viewEndLine + lx);

                SnapshotPoint bufferViewStart = (Host.VisualSnapshot.GetLineFromLineNumber(viewStartLine)).Start;
                SnapshotPoint bufferViewEnd = (Host.VisualSnapshot.GetLineFromLineNumber(viewEndLine)).End;

                reparseStartPosition = Host.BufferGraph.MapDownToBuffer(bufferViewStart, PointTrackingMode.Negative, _textBuffer, PositionAffinity.Predecessor);
                reparseEndPosition = Host.BufferGraph.MapDownToBuffer(bufferViewEnd, PointTrackingMode.Negative, _textBuffer, PositionAffinity.Predecessor);

                if (!reparseStartPosition.HasValue || !reparseEndPosition.HasValue)
                {
                    return;
                }
            }
            else
            {
                //Just reparse the whole thing as it's small, avoiding strange positional / rendering glitches
                reparseStartPosition = new SnapshotPoint(_textBuffer.CurrentSnapshot, 0);
                reparseEndPosition = new SnapshotPoint(_textBuffer.CurrentSnapshot, _textBuffer.CurrentSnapshot.Length);
            }

            // The search runs over a LineRangeSnapshot that ends after the line holding viewEnd,
            // so FindNext reports no match beyond the viewport and does not scan the rest of the
            // document.
            FindData findData = new FindData(
                _findNextWhat,
                new LineRangeSnapshot(Host.VisualSnapshot, viewEnd.Value) //Only search up to end of expected viewport
            );

            findData.FindOptions = _findOptions;

            using (BlockTagRefresh())
            {
                try
                {
                    Span reparseRegion = new Span(firstLineStartInView.Position, lastLineEndInView.Position - firstLineStartInView.Position);
                    ITextSnapshot currentSnapshot = _textBuffer.CurrentSnapshot;

                    // A tag is removed when it lies wholly before or wholly after the reparse
                    // window, or when it overlaps the visible lines. Tags between the visible
                    // lines and the window edges are kept, and the search below rebuilds the ones
                    // on the visible lines.
                    RemoveTagSpans(t =>
                    {
                        SnapshotSpan tagSpan = t.Span.GetSpan(currentSnapshot);
                        if (reparseStartPosition.HasValue && tagSpan.End.Position < reparseStartPosition.Value.Position)
                            return true;
                        if (reparseEndPosition.HasValue && tagSpan.Start.Position > reparseEndPosition.Value.Position)
                            return true;
                        return tagSpan.Span.IntersectsWith(reparseRegion);
                    });

                    // The search starts at the first visible position, so nothing above the
                    // viewport is searched again.
                    int lastSpanEnd = viewStart.Value.Position;

                    while (true)
                    {
                        // The false argument turns off wraparound, so the loop ends when no match
                        // is left after lastSpanEnd instead of starting over at the top.
                        SnapshotSpan? matchSpan = _searchService.FindNext(lastSpanEnd, false, findData);

                        if (!matchSpan.HasValue)
                            break;

                        SnapshotSpan extentSpan = matchSpan.Value;

                        // Map the match span to the visual snapshot
                        SnapshotSpan matchMappedSpan = new SnapshotSpan(Host.VisualSnapshot, extentSpan.Span);

                        // Map the match span from the visual snapshot
                        // to the edit buffer. This should give us back 1 or more
                        // "non-visual" spans
                        foreach (SnapshotSpan unmappedSpan in Host.BufferGraph.MapDownToBuffer(matchMappedSpan, SpanTrackingMode.EdgeExclusive,
                            _textBuffer))
                        {
                            // Spans that map to zero-length spans are not tagged
                            if (unmappedSpan.Length > 0)
                            {
                                // Now that we have a span in the edit buffer, we need to be able to track it as edits occur.
                                try
                                {
                                    // EdgeExclusive tracking keeps text typed right at either edge
                                    // of a match outside its highlight.
                                    ITrackingSpan tagSpan = _textBuffer.CurrentSnapshot.CreateTrackingSpan(unmappedSpan, SpanTrackingMode.EdgeExclusive);
                                    CreateTagSpan(tagSpan, new HighlightTag(_classifyAs, 9, -1));
                                }
                                catch (Exception ex)
                                {
                                    // A failure on one mapped piece is logged, and the remaining
                                    // pieces and matches are still processed.
                                    string text = "ERROR: VaMef Exception Caught (TVL):\n" + ex.Message + "\nCallstack:\n" + ex.StackTrace + "\n";
                                    VaManagedService.Get().WriteToLog(text);
                                }
                            }
                        }

                        // The next search starts at the end of this match, so overlapping matches
                        // are not reported. Searching "aa" in "aaa" tags 0 to 2, and the search
                        // from position 2 finds nothing more.
                        SnapshotPoint newThis = matchMappedSpan.Start + matchMappedSpan.Length;

                        // A match that does not move the start position, such as a zero-length
                        // match, would be found again forever, so the loop stops instead.
                        if ((int)newThis == lastSpanEnd)
                            break;

                        lastSpanEnd = newThis;
                    }

                    SetRefreshDelay(1000);
                }
                catch (Exception)
                {
                }
            }

            // Stores the window for TextView_LayoutChanged, which clears all tags when newly
            // laid-out text no longer touches it.
            _lastSearchSpan = new SnapshotSpan(reparseStartPosition.Value, reparseEndPosition.Value);
        }

        /// <summary>
        /// Forgets the search and removes every tag at once, without waiting for the timer.
        /// </summary>
        protected void ClearSearch()
        {
            _findNextWhat = null;
            _findOptions = FindOptions.None;
            OnUpdateSpans();
        }

        /// <summary>
        /// Only stores the values. Existing tags stay until the next refresh, which the caller must
        /// trigger.
        /// </summary>
        protected void SetSearch(string findWhat, FindOptions findOptions)
        {
            _findNextWhat = findWhat;
            _findOptions = findOptions;
        }

        /// <summary>
        /// Exposes the debounce timer so a subclass can schedule a refresh, for example after
        /// SetSearch.
        /// </summary>
        protected DispatcherTimer GetSearchTimer()
        {
            return _updateTimer;
        }

        protected ITextView GetView()
        {
            return Host;
        }

        protected ITextBuffer GetBuffer()
        {
            return _textBuffer;
        }

        /// <summary>
        /// Clears the remembered window so later layout changes have nothing to compare against,
        /// and removes every tag.
        /// </summary>
        private void OnUpdateSpans()
        {
            _lastSearchSpan = new SnapshotSpan();
            RemoveTagSpans(t => true);
        }

        /// <summary>
        /// Tags are tested against each change's OldSpan in e.Before, so both sets of positions
        /// come from the same snapshot. For a tag at 10..15, an insertion at 12 (OldSpan 12..12)
        /// gives 12 &lt; 15 and 12 &gt; 10, so the tag is removed. An insertion at 15 fails 15 &lt;
        /// 15, so the tag is kept and its tracking span adjusts.
        /// </summary>
        private void TextBuffer_Changed(object sender, TextContentChangedEventArgs e)
        {
            if (!isEnabled)
                return;

            _updateTimer.Stop();

            using (BlockTagRefresh())
            {
                foreach (ITextChange change in e.Changes)
                {
                    Span changedRegion = change.OldSpan;
                    RemoveTagSpans(t =>
                    {
                        SnapshotSpan tagSpan = t.Span.GetSpan(e.Before);
                        // A tag is removed when the edit overlaps it, including an edit that
                        // starts before the tag and reaches into it.
                        return changedRegion.Start < tagSpan.End.Position
                            && changedRegion.End > tagSpan.Start.Position;
                    });

                }
            }

            // Stopping and then starting again resets the interval, so the refresh comes 100 ms
            // after the last edit of a burst.
            _updateTimer.Start();
        }
        
        /// <summary>
        /// The timer repeats by default, so it is stopped first to give one refresh per burst; it
        /// runs again only when an event restarts it.
        /// </summary>
        private void Update_Tick(object sender, EventArgs e)
        {
            _updateTimer.Stop();
            RefreshHighlights();
        }

        /// <summary>
        /// Acts only when the first or last visible line has moved, so redraws of the same lines do
        /// not schedule a search.
        /// </summary>
        private void TextView_LayoutChanged(object sender, TextViewLayoutChangedEventArgs e)
        {
            if (!isEnabled)
                return;

            int firstPos = Host.TextViewLines.FirstVisibleLine.Start.Position;
            int lastPos = Host.TextViewLines.LastVisibleLine.Start.Position; //.End causes unnecessary re-renders sometimes - and we don't need the character detail
            if (firstPos != _lastFirstLinePosition || lastPos != _lastLastLinePosition)
            {
                _lastFirstLinePosition = firstPos;
                _lastLastLinePosition = lastPos;

                // The old window is compared only when it belongs to the same buffer as the new
                // snapshot, because TranslateTo works within one buffer.
                if (!_lastSearchSpan.IsEmpty && e.NewSnapshot.TextBuffer == _lastSearchSpan.Snapshot.TextBuffer)
                {
                    SnapshotSpan newSpan = _lastSearchSpan.TranslateTo(e.NewSnapshot, SpanTrackingMode.EdgeInclusive);

                    // When the view laid out new text and none of it touches the old window, as
                    // after a jump far away, every old tag is dropped. The refresh the timer then
                    // runs builds highlights for the new position.
                    if (e.NewOrReformattedSpans.Any() && !e.NewOrReformattedSpans.IntersectsWith(new NormalizedSnapshotSpanCollection(newSpan)))
                    {
                        OnUpdateSpans();
                    }
                }
                // The timer is restarted even when no tags were cleared, so each scroll step
                // pushes the refresh back by another 100 ms.
                _updateTimer.Stop();
                _updateTimer.Start();
            }
        }

        private void TextView_Closed(object sender, EventArgs e)
        {
            Detach();
        }

        /// <summary>
        /// Presents a snapshot cut off after a given line. LineCount, Length, Lines and the line
        /// lookups stop at the cut, while text reads, indexing and GetLineNumberFromPosition go
        /// straight to the full snapshot. Creating tracking points or spans throws, so it is suited
        /// only to read-only use such as search input.
        /// </summary>
        private class LineRangeSnapshot : ITextSnapshot
        {
            private readonly ITextSnapshot _underlying;
            private readonly int _lineCount;
            private readonly int _characterCount;

            public LineRangeSnapshot(ITextSnapshot underlying, SnapshotPoint endAtPoint)
            {
                _underlying = underlying;

                ITextSnapshotLine endLine = endAtPoint.GetContainingLine();
                _lineCount = endLine.LineNumber + 1;
                _characterCount = endLine.EndIncludingLineBreak.Position;
            }

            #region ITextSnapshot Members

            public IContentType ContentType
            {
                get { return _underlying.ContentType; }
            }

            public void CopyTo(int sourceIndex, char[] destination, int destinationIndex, int count)
            {
                _underlying.CopyTo(sourceIndex, destination, destinationIndex, count);
            }

            public ITrackingPoint CreateTrackingPoint(int position, PointTrackingMode trackingMode,
                TrackingFidelityMode trackingFidelity)
            {
                throw new NotSupportedException();
            }

            public ITrackingPoint CreateTrackingPoint(int position, PointTrackingMode trackingMode)
            {
                throw new NotSupportedException();
            }

            public ITrackingSpan CreateTrackingSpan(int start, int length, SpanTrackingMode trackingMode,
                TrackingFidelityMode trackingFidelity)
            {
                throw new NotSupportedException();
            }

            public ITrackingSpan CreateTrackingSpan(int start, int length, SpanTrackingMode trackingMode)
            {
                throw new NotSupportedException();
            }

            public ITrackingSpan CreateTrackingSpan(Span span, SpanTrackingMode trackingMode,
                TrackingFidelityMode trackingFidelity)
            {
                throw new NotSupportedException();
            }

            public ITrackingSpan CreateTrackingSpan(Span span, SpanTrackingMode trackingMode)
            {
                throw new NotSupportedException();
            }

            public ITextSnapshotLine GetLineFromLineNumber(int lineNumber)
            {
                if (lineNumber < 0 || lineNumber >= LineCount)
                {
                    throw new ArgumentOutOfRangeException("lineNumber");
                }

                return new WrappedSnapshotLine(this, _underlying.GetLineFromLineNumber(lineNumber));
            }

            public ITextSnapshotLine GetLineFromPosition(int position)
            {
                if (position < 0 || position > _characterCount)
                {
                    throw new ArgumentOutOfRangeException("position");
                }

                // If we're at the very end, back one character.
                if (position == _characterCount)
                {
                    // Position equal to Length is the end of the last kept line's break; in the
                    // full snapshot that position starts the next line, so stepping back one
                    // character returns the last kept line instead.
                    position--;
                }

                return new WrappedSnapshotLine(this, _underlying.GetLineFromPosition(position));
            }

            public int GetLineNumberFromPosition(int position)
            {
                return _underlying.GetLineNumberFromPosition(position);
            }

            public string GetText()
            {
                return _underlying.GetText();
            }

            public string GetText(int startIndex, int length)
            {
                return _underlying.GetText(startIndex, length);
            }

            public string GetText(Span span)
            {
                return _underlying.GetText(span);
            }

            public int Length
            {
                get { return _characterCount; }
            }

            public int LineCount
            {
                get { return _lineCount; }
            }

            public IEnumerable<ITextSnapshotLine> Lines
            {
                get
                {
                    int index = 0;
                    foreach (ITextSnapshotLine underlyingLine in _underlying.Lines)
                    {
                        // Stops after _lineCount lines so enumeration never goes past the cut.
                        if (index == _lineCount)
                            yield break;

                        yield return new WrappedSnapshotLine(this, underlyingLine);
                        index++;

                    }
                }
            }

            public ITextBuffer TextBuffer
            {
                get { return _underlying.TextBuffer; }
            }

            public char[] ToCharArray(int startIndex, int length)
            {
                return _underlying.ToCharArray(startIndex, length);
            }

            public ITextVersion Version
            {
                get { return _underlying.Version; }
            }

            public void Write(System.IO.TextWriter writer)
            {
                _underlying.Write(writer);
            }

            public void Write(System.IO.TextWriter writer, Span span)
            {
                _underlying.Write(writer, span);
            }

            public char this[int position]
            {
                get { return _underlying[position]; }
            }

            #endregion
        }

        /// <summary>
        /// Presents a line of the full snapshot as part of the LineRangeSnapshot. Points and spans
        /// are rebuilt on the wrapper at the same positions, so code that follows them stays on the
        /// truncated snapshot, while text and lengths come from the underlying line.
        /// </summary>
        private class WrappedSnapshotLine : ITextSnapshotLine
        {
            private readonly ITextSnapshotLine _underlying;
            private readonly LineRangeSnapshot _snapshot;

            public WrappedSnapshotLine(LineRangeSnapshot snapshot, ITextSnapshotLine underlying)
            {
                _snapshot = snapshot;
                _underlying = underlying;
            }

            private SnapshotSpan Map(Span span)
            {
                return new SnapshotSpan(_snapshot, span);
            }

            private SnapshotPoint Map(SnapshotPoint point)
            {
                return new SnapshotPoint(_snapshot, point.Position);
            }

            #region ITextSnapshotLine Members

            public SnapshotPoint End
            {
                get { return Map(_underlying.End); }
            }

            public SnapshotPoint EndIncludingLineBreak
            {
                get { return Map(_underlying.EndIncludingLineBreak); }
            }

            public SnapshotSpan Extent
            {
                get { return Map(_underlying.Extent); }
            }

            public SnapshotSpan ExtentIncludingLineBreak
            {
                get { return Map(_underlying.ExtentIncludingLineBreak); }
            }

            public string GetLineBreakText()
            {
                return _underlying.GetLineBreakText();
            }

            public string GetText()
            {
                return _underlying.GetText();
            }

            public string GetTextIncludingLineBreak()
            {
                return _underlying.GetTextIncludingLineBreak();
            }

            public int Length
            {
                get { return _underlying.Length; }
            }

            public int LengthIncludingLineBreak
            {
                get { return _underlying.LengthIncludingLineBreak; }
            }

            public int LineBreakLength
            {
                get { return _underlying.LineBreakLength; }
            }

            public int LineNumber
            {
                get { return _underlying.LineNumber; }
            }

            public ITextSnapshot Snapshot
            {
                get { return _snapshot; }
            }

            public SnapshotPoint Start
            {
                get { return Map(_underlying.Start); }
            }

            #endregion
        }
    }
}
