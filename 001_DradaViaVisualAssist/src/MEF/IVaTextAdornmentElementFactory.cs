using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Media;
using Microsoft.VisualStudio.Text.Editor;

namespace DradaVia.VisualAssist.MEF
{
    /// <summary>
    /// Builds tooltip elements without referencing the editor's adornment types; each element is
    /// returned as the editor's own object.
    /// </summary>
    public interface IVaTextAdornmentElementFactory
    {
        object CreateThematicBreakElement();
        object CreateContainerElement(bool stacked, bool verticalPadding, IEnumerable<object> elements);
        object CreateClassifiedTextElement(IEnumerable<object> runs);
        object CreateClassifiedTextRun(string classificationTypeName, string text, Action navigationAction, string tooltip, bool bold, bool italic, bool underline, bool useClassificationFont, bool useClassificationStyle);
        object CreateHyperlinkElement(string text, string tooltip, Action navigationAction);
        object CreatePlainTextElement(string text);
        TView CreateViewElement<TView>(ITextView textView, object model) where TView : class;
        object CreateImageElement(Guid guid, int id);
    }

    /// <summary>
    /// Tells the DPI scale a visual is drawn at.
    /// </summary>
    public interface IVaDpiHelper
    {
        double GetDpiScaleY(Visual visual);
    }

    [Export(typeof(IVaDpiHelper))]
    internal sealed class VaDpiHelper : IVaDpiHelper
    {
        /// <summary>
        /// A visual that is missing or not yet shown counts as unscaled.
        /// </summary>
        public double GetDpiScaleY(Visual visual)
        {
            return visual == null ? 1.0 : VisualTreeHelper.GetDpi(visual).DpiScaleY;
        }
    }
}
