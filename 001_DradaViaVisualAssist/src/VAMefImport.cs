/*
 * Builds Visual Assist quick-info tooltips for editor sessions. TextViewAdornmentHost turns a
 * tooltip object into a WPF element through imported factories and caps its width by DPI. For each
 * augmentation, VAQuickInfoSource asks the managed service whether to proceed, hooks the session's
 * dismissal so the service hears when it opens and closes, and finds the trigger point. It then
 * debounces repeated triggers at the same point and fetches either a fresh definition or extra
 * info, depending on what the session already shows. Surrounding comments may be appended before a
 * tooltip buffer, or a view element on major version 16, is added. Each full pass records the
 * trigger point, content count and text length that the next call's repeat check compares against.
 */
using System;
using System.ComponentModel.Composition;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;
using System.Collections.Generic;
using System.Windows;
using System.Linq;
using DradaVia.VisualAssist.MEF;
using DradaVia.VisualAssist.Interop;

namespace DradaVia.VisualAssist
{
    /// <summary>
    /// Imports are filled in by VaExportProvider in the constructor, and CreateViewElement produces
    /// nothing unless both imports were satisfied.
    /// </summary>
    internal sealed class TextViewAdornmentHost
    {
        [Import]
        internal IVaTextAdornmentElementFactory _elementFactory = null;
        [Import]
        internal IVaDpiHelper _dpiHelper = null;

        public TextViewAdornmentHost()
        {
            VaExportProvider.SatisfyImports(this);
        }

        /// <summary>
        /// Any exception is swallowed. If it is thrown after the element was created, for example
        /// while sizing, uiElement stays set and the method still returns true.
        /// </summary>
        public bool CreateViewElement(ITextView textView, object tooltip, out System.Windows.UIElement uiElement)
        {
            uiElement = null;

            try
            {
                if (_elementFactory != null && _dpiHelper != null && textView != null && tooltip != null)
                {
                    uiElement = _elementFactory.CreateViewElement<UIElement>(textView, tooltip);

                    // Check if we created a WPF view element.
                    if (uiElement is IWpfTextView view)
                    {
                        // The scale comes from the host view's visual element; a host that is not
                        // an IWpfTextView passes null to the DPI helper.
                        var viewScaleY = _dpiHelper.GetDpiScaleY((textView as IWpfTextView)?.VisualElement);
                        SetQuickInfoMaxWidthHeight(view, viewScaleY);
                    }
                }
            }
            catch { }

            return uiElement != null;
        }

        private static void SetQuickInfoMaxWidthHeight(IWpfTextView view, double viewScaleY)
        {
            // Try to limit quickinfo overgrowth when textview is not initialized yet.
            if (view != null)
                if (!view.InLayout
                    && !view.IsClosed
                    && view.VisualElement != null)
                {
                    // At a scale of 1.5 the cap is 600, clamped again by the text's right edge:
                    // with MaxTextRightCoordinate 450 the max width becomes 450.
                    double maxWidthAdjusted = Math.Min(viewScaleY * 400, view.MaxTextRightCoordinate);

                    view.VisualElement.MaxWidth = maxWidthAdjusted;
                    // A NaN width lets WPF size the element to its content, bounded by the
                    // MaxWidth set above.
                    view.VisualElement.Width = double.NaN;
                }
        }
    }
}

namespace DradaVia.VisualAssist
{
    /// <summary>
    /// One instance serves many sessions on a buffer, and its fields carry the result of the
    /// previous augmentation into the next call's repeat check.
    /// </summary>
    internal sealed class VAQuickInfoSource : IQuickInfoSource
    {
        SnapshotPoint? _triggerPoint = null;
        /// <summary>
        /// Content count recorded after the last full pass.
        /// </summary>
        int trigger_count_ = 0;
        /// <summary>
        /// Total text length of the content after the last full pass, as measured by GetDefLength.
        /// </summary>
        int def_len = 0;

        /// <summary>
        /// Time of the last full pass or the last suppressed trigger, which is the base for the 400
        /// ms and 250 ms windows.
        /// </summary>
        DateTime _lastTrigg;

        /// <summary>
        /// Start of a burst of quick re-triggers. MinValue means no burst is running, and every
        /// full pass resets it to that.
        /// </summary>
        DateTime _quickTrigg = DateTime.Now;


        readonly ITextBuffer _sourceBuffer;
        VaQuickInfoProvider _provider;
        readonly IContentType _quickInfoContentType;

        /// <summary>
        /// Initializes a new instance of the VAQuickInfoSource class.
        /// </summary>
        /// <param name="sourceBuffer">Text buffer the quick info is shown for.</param>
        /// <param name="provider">Provider that created this source.</param>
        internal VAQuickInfoSource(ITextBuffer sourceBuffer, VaQuickInfoProvider provider)
        {
            _sourceBuffer = sourceBuffer;
            _provider = provider;
            // Looked up once. If the registry yields null, every augmentation returns early with
            // the session's own span.
            _quickInfoContentType = provider.ContentTypeRegistryService.GetContentType("quickinfo");
        }

        public void Dispose()
        {
            // Clearing the provider atomically makes later augmentations skip adding a tooltip,
            // because of the _provider null check before the buffer is built.
            System.Threading.Interlocked.Exchange(ref _provider, null);
        }

        private void InvokeCompletionHandler(System.Action completionHandler)
        {
            if (null != completionHandler)
                completionHandler.Invoke();
        }

        /// <summary>
        /// Interface entry point; the null semaphore is not used by the worker method.
        /// </summary>
        public void AugmentQuickInfoSession(IQuickInfoSession session, IList<object> quickInfoContent, out ITrackingSpan applicableToSpan)
        {
            applicableToSpan = AugmentQuickInfoSession_do(session, quickInfoContent, null);
        }

        /// <summary>
        /// AugmentQuickInfoSession creates the Visual Assist tooltip Visual Studio popup.
        /// </summary>
        /// <param name="__session">https://docs.microsoft.com/en-us/dotnet/api/microsoft.visualstudio.language.intellisense.iquickinfosession?view=visualstudiosdk-2017#Microsoft_VisualStudio_Language_Intellisense_IQuickInfoSession_SessionState_ </param>
        /// <param name="__quickInfoContent">https://docs.microsoft.com/en-us/dotnet/api/microsoft.visualstudio.language.intellisense.iquickinfosession.quickinfocontent?view=visualstudiosdk-2017#Microsoft_VisualStudio_Language_Intellisense_IQuickInfoSession_QuickInfoContent</param>
        public ITrackingSpan AugmentQuickInfoSession_do(IQuickInfoSession __session, IList<object> __quickInfoContent, QuickInfoWaitSemaphore waitSem)
        {
            ITrackingSpan ap = null;

            var wrapper = VaManagedService.Get();
            // When the service declines, null is returned before dismissal is hooked or the
            // session is reported open.
            if (!wrapper.ShouldAttemptQuickInfoAugmentation()) 
            {
                return null;
            }

            // Reported open before any of the early returns below; the Dismissed handler reports
            // it closed again.
            wrapper.HasVSNetQuickInfo(true);

            __session.Dismissed += OnSessionDismissed;

            BulkObservableCollection<object> quickInfoContent = __session.QuickInfoContent;
            // Every early return below hands back the session's existing span unless it clears it
            // explicitly.
            ap = __session.ApplicableToSpan;

            if (quickInfoContent == null)
                return ap;

            if (_quickInfoContentType == null)
                return ap;

            // If the current position is on a different snapshot, The trigger position will be null. We 
            // cannot show accurate quick info.
            SnapshotPoint? triggerPoint = __session.GetTriggerPoint(_sourceBuffer.CurrentSnapshot);

            if (!triggerPoint.HasValue)
                return ap;

            // Debouncing applies only when VaEditorUtils.Is(15, 16) holds and the trigger point
            // equals the one from the previous call. A repeat within 400 ms whose content count
            // and text length match the last pass returns a null span and refreshes _lastTrigg, so
            // a steady stream of identical triggers keeps being suppressed.
            if (VaEditorUtils.Is(15, 16) && triggerPoint.HasValue && _triggerPoint.HasValue)
            {
                if (_triggerPoint == triggerPoint)
                {
                    TimeSpan elapsed = DateTime.Now - _lastTrigg;
                    if (elapsed.TotalMilliseconds < 400
                        && __quickInfoContent.Count == trigger_count_
                        && GetDefLength(__quickInfoContent) == def_len)
                    {
                        _lastTrigg = DateTime.Now;

                        ap = null;
                        return ap;
                    }

                    // Quick repeats within 250 ms whose content changed: the first one starts a
                    // burst (_quickTrigg was MinValue) and is suppressed. Later ones are
                    // suppressed until more than 1000 ms have passed since the burst began, and
                    // then one goes through and restarts the burst. For example, with triggers 200
                    // ms apart after a pass at 0, those at 200 through 1200 are suppressed and the
                    // one at 1400 proceeds.
                    if (elapsed.TotalMilliseconds < 250)
                    {
                        bool suppress = true;
                        if (_quickTrigg == DateTime.MinValue)
                        {
                            _quickTrigg = DateTime.Now;
                        }
                        else
                        {
                            elapsed = DateTime.Now - _quickTrigg;
                            if (elapsed.TotalMilliseconds > 1000)
                            {
                                suppress = false;
                                _quickTrigg = DateTime.Now;
                            }
                        }

                        if (suppress)
                        {
                            _lastTrigg = DateTime.Now;
                            return ap;
                        }
                    }
                }
            }

            string def_data = "";

            bool has_VA_def = false;
            bool has_VA_extension = false;
            bool is_error = false;

            // Empty content fetches a fresh VA definition. A single item fetches one only if it
            // reads as an error and has no existing context, and takes extra info otherwise. Two
            // or more items always take extra info.
            if (__quickInfoContent.Count == 0)
            {
                // get new content from VA
                has_VA_def = true;
            }
            else if (__quickInfoContent.Count == 1) // is just our quickinfo tip available?
            {
                is_error = HasErrorContext(__quickInfoContent);

                if (is_error && !HasExistingContext(__quickInfoContent))
                {
                    has_VA_def = true;
                }
                else
                {
                    has_VA_extension = true;
                }
            }
            else
            {
                has_VA_extension = true;
            }

            bool trackingMouse = __session.TrackMouse;

            // The word under the mouse is used only to cancel tooltips whose text does not contain
            // it.
            string caretWord = trackingMouse ? VaEditorUtils.GetWord(triggerPoint.Value) : null;

            string macroExpansion = null;
            bool filteredAsContext = false;

            if (has_VA_def)
            {
                string defData = GetTriggerData(triggerPoint.Value, ref macroExpansion);

                // Returning null cancels the session when the editor lacks focus and the
                // definition does not mention the hovered word.
                if (trackingMouse
                    && !__session.TextView.HasAggregateFocus
                    && !String.IsNullOrEmpty(defData)
                    && !String.IsNullOrEmpty(caretWord)
                    && !defData.Contains(caretWord))
                {
                    // Cancel session, because tooltip mismatches widget contents (documentation popups can lag behind).
                    return null;
                }

                if (!String.IsNullOrWhiteSpace(defData))
                {
                    def_data += defData;
                    if (__quickInfoContent.Count == 0)
                    {
                        // A definition starting with "// Context:" marks the text as context and
                        // skips the surrounding-comment lookup below.
                        filteredAsContext = defData.IndexOf("// Context:") == 0;

                        try
                        {
                            // The span starts as one character at the trigger and is widened to
                            // the comment name's span when one is found. If the name lookup
                            // throws, the one-character span remains and the error is logged.
                            ap = triggerPoint.Value.Snapshot.CreateTrackingSpan(triggerPoint.Value.Position, 1, SpanTrackingMode.EdgeExclusive);
                            int s = 0;
                            int l = 0;
                            String name = VaEditorUtils.GetCommentNameFromPos(triggerPoint.Value, out s, out l);
                            if(!string.IsNullOrEmpty(name))
                                ap = triggerPoint.Value.Snapshot.CreateTrackingSpan(s, l, SpanTrackingMode.EdgeExclusive);
                        }
                        catch (Exception ex)
                        {
                            string strError = $"ERROR: VaMef Exception Caught (AQIS):\n{ex.Message}\nCallstack:\n{ex.StackTrace}\n";
                            wrapper.WriteToLog(strError);
                        }
                    }
                }
            }
            else if (has_VA_extension)
            {
                string extraDataString = GetExtraDefInfoFromCaretPos(triggerPoint.Value);

                if (trackingMouse
                    && !__session.TextView.HasAggregateFocus
                    && !String.IsNullOrEmpty(extraDataString)
                    && !String.IsNullOrEmpty(caretWord)
                    && !extraDataString.Contains(caretWord))
                {
                    // Cancel session, because tooltip mismatches widget contents (documentation popups can lag behind).
                    return null;
                }

                if (!String.IsNullOrWhiteSpace(extraDataString))
                {
                    filteredAsContext = extraDataString.IndexOf("// Context:") == 0;
                    def_data += extraDataString;
                }
            }

            // add our context help if needed
            int defLen = 0;
            bool has_doc_comment = false;
            string moreDefData = "";

            if (!filteredAsContext)
            {
                // When the existing content already has context and is not an error, comments are
                // fetched in add mode, and only when VaEditorUtils.Is(0, 15) holds.
                bool newContext = !is_error && HasExistingContext(__quickInfoContent);

                if (!newContext || VaEditorUtils.Is(0, 15))
                {
                    moreDefData = GetCommentsFromSurroundingCode(triggerPoint.Value, newContext, ref defLen);
                }

                // A doc comment counts only if it has a "///<" or "/// <" opener and also a ">"
                // somewhere in the text.
                has_doc_comment = moreDefData.Contains("///<") || moreDefData.Contains("/// <");
                if (has_doc_comment)
                {
                    has_doc_comment = moreDefData.Contains(">"); // containse closing bracket
                }

                if (VaEditorUtils.GetVsVersion().Major >= 11) // with 2012 and up. ourt text is appended to the one from msft - filter duplicate references otherwise then you get some pretty ugly dual help
                {
                    if (has_doc_comment)
                    {
                        // comments below reference get a higher priority since they  are just short notations. 
                        // but we have to backtrace and find out if our user comments really parse out of the backtracking...
                        // sometimes we prefer the references, sometimes the comments
                        if (this._sourceBuffer.ContentType.TypeName.ToLower() == "c/c++")
                        {
                            // For c/c++ buffers, a defLen of 1 is treated as 0, so the comments
                            // get appended below.
                            if (has_doc_comment && 1 == defLen)
                                defLen = 0;
                        }
                    }
                }
            }

            // With exactly one content item that is a single-line text buffer, defLen is zeroed so
            // the comments are appended rather than dropped.
            if (has_doc_comment && __quickInfoContent.Count == 1 && defLen != 0)
            {
                try
                {
                    IEnumerator<object> lastmember = __quickInfoContent.GetEnumerator();
                    lastmember.MoveNext();
                    ITextBuffer tb = lastmember.Current as ITextBuffer;
                    if (null != tb)
                    {
                        if (!tb.CurrentSnapshot.GetText().Contains("\n"))
                            defLen = 0;
                    }
                }
                catch (Exception)
                {
                }
            }

            // Comments are skipped only when a doc comment exists, content is non-empty and defLen
            // is nonzero. For example, a doc comment with one multi-line item and defLen 2 is not
            // appended.
            if (!has_doc_comment || __quickInfoContent.Count == 0 || defLen == 0)
                def_data += moreDefData;

            // The tooltip buffer is tagged "VA_Tip", plus "VA_Tip_MacroExpansion" when the
            // definition lookup returned a macro expansion.
            if (!string.IsNullOrWhiteSpace(def_data) && this._provider != null)
            {
                var tooltipTextBuffer = _provider.TextBufferFactoryService.CreateTextBuffer(def_data, _quickInfoContentType);
                tooltipTextBuffer.Properties.AddProperty("VA_Tip", true);
                if (!string.IsNullOrWhiteSpace(macroExpansion))
                {
                    tooltipTextBuffer.Properties.AddProperty("VA_Tip_MacroExpansion", true);
                }

                // In VS2019, a custom view element is created for the tooltip buffer. 
                if (VaEditorUtils.GetVsVersion().Major == 16 && _provider.ContentFactory.CreateViewElement(__session.TextView, tooltipTextBuffer, out UIElement uiElement))
                {
                    __quickInfoContent.Add(uiElement);
                }
                else
                {
                    // other VS versions, or no view element created: add the Text Buffer
                    __quickInfoContent.Add(tooltipTextBuffer);
                }
            }

            // The state recorded here is what the next call compares against. _quickTrigg returns
            // to MinValue so the next quick repeat starts a new burst.
            def_len = GetDefLength(__quickInfoContent);
            trigger_count_ = __quickInfoContent.Count;

            _triggerPoint = triggerPoint;

            _quickTrigg = DateTime.MinValue;

            _lastTrigg = DateTime.Now;

            return ap;
        }

        /// <summary>
        /// Under VaEditorUtils.Is(16, int.MaxValue) the length is summed over lines from
        /// AdornmentFactory.EnumerateText; otherwise only text-buffer items count. An exception
        /// yields the partial sum gathered so far.
        /// </summary>
        private int GetDefLength(IList<object> __quickInfoContent)
        {
            int l = 0;
            try
            {
                if (VaEditorUtils.Is(16, int.MaxValue))
                {
                    foreach (string line in AdornmentFactory.EnumerateText(__quickInfoContent, true, true))
                    {
                        l += line.Length;
                    }

                    return l;
                }

                foreach (object o in __quickInfoContent)
                {
                    if (o is ITextBuffer tb)
                    {
                        string l_str = tb.CurrentSnapshot.GetText();
                        l += l_str.Length;
                    }
                }
            }
            catch (Exception)
            {
            }

            return l;
        }

        /// <summary>
        /// The service is told the quick info closed even when the sender is not a quick-info
        /// session.
        /// </summary>
        private void OnSessionDismissed(object sender, EventArgs e)
        {
            if (sender is IQuickInfoSession session)
                session.Dismissed -= OnSessionDismissed;

            VaManagedService.Get().HasVSNetQuickInfo(false);
        }

        private string GetCommentsFromSurroundingCode(SnapshotPoint _pos, bool _is_add, ref int defLen)
        {
            try
            {
                // _is_add is passed to the service as 1 or 0, and the service may rewrite defLen.
                // On an exception the error is logged and an empty string is returned.
                return VaManagedService.Get().GetCommentFromPos(_pos.Position, _is_add ? 1 : 0, ref defLen);
            }
            catch (Exception ex)
            {
                string strError = $"ERROR: VaMef Exception Caught (GetCommentsFromSurroundingCode):\n{ex.Message}\nCallstack:\n{ex.StackTrace}\n";
                VaManagedService.Get().WriteToLog(strError);
            }

            return "";
        }


        private string GetTriggerData(SnapshotPoint _trigger, ref string macroExpansion)
        {
            // Reset first so that a value from an earlier call is never taken for this
            // definition's expansion.
            macroExpansion = null;
            return VaManagedService.Get().GetDefFromPos(_trigger.Position, ref macroExpansion);
        }

        private string GetExtraDefInfoFromCaretPos(SnapshotPoint _trigger)
        {
            return VaManagedService.Get().GetExtraDefInfoFromPos(_trigger.Position);
        }

        /// <summary>
        /// True when any non-empty line starts with "Error: " or contains " invalid ". An exception
        /// during enumeration yields false unless a match was already found.
        /// </summary>
        private bool HasErrorContext(IList<object> __quickInfoContent)
        {
                try
            {
                foreach (string line in AdornmentFactory.EnumerateText(__quickInfoContent, true, true))
                {
                    if (!String.IsNullOrEmpty(line))
                    {
                        if (line.IndexOf("Error: ") == 0)
                        {
                            return true;
                        }

                        // invalid conversion from..
                        if (-1 != line.IndexOf(" invalid "))
                            return true;
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Under VaEditorUtils.Is(16, int.MaxValue) context means at least one comment line.
        /// Otherwise it means more than one item, or a string or text buffer with a line break
        /// after its first character. For example, "\nfoo" does not count because the break is at
        /// index 0.
        /// </summary>
        private bool HasExistingContext(IList<object> __quickInfoContent)
        {
            if (__quickInfoContent.Count == 0)
            {
                return false;
            }

            if (VaEditorUtils.Is(16, int.MaxValue))
            {
                return (AdornmentFactory.CountCommentLines(__quickInfoContent) > 0);
            }
            else
            {
                if (__quickInfoContent.Count > 1)
                {
                    return true;
                }

                foreach (object o in __quickInfoContent)
                {
                    try
                    {
                        string pStr = o as string;
                        if (null != pStr)
                        {
                            if (pStr.IndexOfAny(new char[] { '\r', '\n' }) > 0)
                                return true;

                            continue;
                        }
                    }
                    catch (Exception)
                    {
                    }

                    try
                    {
                        ITextBuffer tb = o as ITextBuffer;
                        if (null != tb)
                        {
                            if (tb.CurrentSnapshot.GetText().IndexOfAny(new char[] { '\r', '\n' }) > 0)
                                return true;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return false;
        }
    }
}
