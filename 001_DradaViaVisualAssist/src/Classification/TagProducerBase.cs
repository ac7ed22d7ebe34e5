using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text.Tagging;

namespace DradaVia.VisualAssist.Classification
{
    /// <summary>
    /// A word highlight: the tag type a word highlight tagger provider offers.
    /// </summary>
    internal class WordHighlightTag : ClassificationTag
    {
        public WordHighlightTag(IClassificationType type) : base(type)
        {
        }
    }

    /// <summary>
    /// A highlight of a search match, with the marker type and id it stands for.
    /// </summary>
    internal class HighlightTag : WordHighlightTag
    {
        public HighlightTag(IClassificationType type, int markerType, int markerId) : base(type)
        {
            MarkerType = markerType;
            MarkerId = markerId;
        }

        public int MarkerType { get; }

        public int MarkerId { get; }
    }

    /// <summary>
    /// A tagger over a list of tracked tag spans. Changes made inside a BlockTagRefresh block are
    /// reported by one TagsChanged when the outermost block closes, covering every span that
    /// changed; after a refresh delay is set, TagsChanged is raised at most once per delay and
    /// later changes wait for the end of it.
    /// </summary>
    internal abstract class TagProducerBase<T> : ITagger<T> where T : ITag
    {
        private readonly ITextBuffer buffer;
        private readonly List<TrackingTagSpan<T>> tagSpans = new List<TrackingTagSpan<T>>();
        private int blockDepth;
        private SnapshotSpan? changedSpan;
        private int refreshDelay;
        private DateTime lastRefresh = DateTime.MinValue;
        private DispatcherTimer refreshTimer;

        public event EventHandler<SnapshotSpanEventArgs> TagsChanged;

        protected TagProducerBase(ITextBuffer buffer)
        {
            this.buffer = buffer;
        }

        public IEnumerable<ITagSpan<T>> GetTags(NormalizedSnapshotSpanCollection spans)
        {
            if (spans.Count == 0)
                yield break;

            ITextSnapshot snapshot = spans[0].Snapshot;
            List<TrackingTagSpan<T>> current;
            lock (tagSpans)
                current = new List<TrackingTagSpan<T>>(tagSpans);

            foreach (TrackingTagSpan<T> tagSpan in current)
            {
                SnapshotSpan span = tagSpan.Span.GetSpan(snapshot);
                if (spans.IntersectsWith(new NormalizedSnapshotSpanCollection(span)))
                    yield return new TagSpan<T>(span, tagSpan.Tag);
            }
        }

        /// <summary>
        /// Holds TagsChanged back until the returned block is disposed.
        /// </summary>
        protected IDisposable BlockTagRefresh()
        {
            blockDepth++;
            return new RefreshBlock(this);
        }

        protected TrackingTagSpan<T> CreateTagSpan(ITrackingSpan span, T tag)
        {
            var tagSpan = new TrackingTagSpan<T>(span, tag);
            lock (tagSpans)
                tagSpans.Add(tagSpan);
            OnChanged(span.GetSpan(buffer.CurrentSnapshot));
            return tagSpan;
        }

        /// <summary>
        /// Removes the tag spans that match and returns how many there were.
        /// </summary>
        protected int RemoveTagSpans(Predicate<TrackingTagSpan<T>> match)
        {
            List<TrackingTagSpan<T>> removed;
            lock (tagSpans)
            {
                removed = tagSpans.FindAll(match);
                tagSpans.RemoveAll(t => removed.Contains(t));
            }

            foreach (TrackingTagSpan<T> tagSpan in removed)
                OnChanged(tagSpan.Span.GetSpan(buffer.CurrentSnapshot));
            return removed.Count;
        }

        /// <summary>
        /// The least time, in milliseconds, between two TagsChanged events.
        /// </summary>
        protected void SetRefreshDelay(int milliseconds)
        {
            refreshDelay = milliseconds;
        }

        protected int GetTextLength()
        {
            return buffer.CurrentSnapshot.Length;
        }

        private void OnChanged(SnapshotSpan span)
        {
            if (changedSpan.HasValue)
            {
                SnapshotSpan previous = changedSpan.Value.TranslateTo(span.Snapshot, SpanTrackingMode.EdgeInclusive);
                span = new SnapshotSpan(span.Snapshot, Span.FromBounds(Math.Min(previous.Start, span.Start), Math.Max(previous.End, span.End)));
            }

            changedSpan = span;
            if (blockDepth == 0)
                Refresh();
        }

        private void Refresh()
        {
            if (!changedSpan.HasValue)
                return;

            TimeSpan wait = lastRefresh.AddMilliseconds(refreshDelay) - DateTime.UtcNow;
            if (wait > TimeSpan.Zero)
            {
                RefreshLater(wait);
                return;
            }

            SnapshotSpan span = changedSpan.Value.TranslateTo(buffer.CurrentSnapshot, SpanTrackingMode.EdgeInclusive);
            changedSpan = null;
            lastRefresh = DateTime.UtcNow;
            TagsChanged?.Invoke(this, new SnapshotSpanEventArgs(span));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RefreshLater(TimeSpan wait)
        {
            if (refreshTimer == null)
            {
                refreshTimer = new DispatcherTimer();
                refreshTimer.Tick += (sender, e) =>
                {
                    refreshTimer.Stop();
                    Refresh();
                };
            }

            if (!refreshTimer.IsEnabled)
            {
                refreshTimer.Interval = wait;
                refreshTimer.Start();
            }
        }

        private sealed class RefreshBlock : IDisposable
        {
            private TagProducerBase<T> owner;

            public RefreshBlock(TagProducerBase<T> owner)
            {
                this.owner = owner;
            }

            public void Dispose()
            {
                if (owner != null && --owner.blockDepth == 0)
                    owner.Refresh();
                owner = null;
            }
        }
    }
}
