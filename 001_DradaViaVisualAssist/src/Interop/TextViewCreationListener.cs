using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Formatting;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.Utilities;


namespace DradaVia.VisualAssist.Interop
{
  [Export(typeof(IWpfTextViewCreationListener))]
  [ContentType("text")]
  [TextViewRole(PredefinedTextViewRoles.EmbeddedPeekTextView)]
  [TextViewRole(PredefinedTextViewRoles.PrimaryDocument)]
  sealed class TextViewCreationListener : IWpfTextViewCreationListener
  {
    static VAManagedComInterop comInterop = null;
    [Import]
    internal IVsEditorAdaptersFactoryService editorAdaptersFactory = null;

    public void TextViewCreated(IWpfTextView textView)
    {
      if (textView == null || this.editorAdaptersFactory == null)
      {
	return;
      }

      // Only one interop object is ever registered per process; once registration succeeds, later
      // views are ignored.
      if(comInterop != null)   // there can be only one
      {
	return;
      }

      VAManagedComInterop com = new VAManagedComInterop(this.editorAdaptersFactory);
      // GetIUnknownForObject adds a reference. The native side is expected to AddRef in
      // SetVAManagedComInterop, so this local reference is released below whether or not
      // registration succeeded.
      IntPtr ptr = Marshal.GetIUnknownForObject(com);
      if (ptr == IntPtr.Zero)
      {
	return;
      }

      // ToInt32 truncates the pointer, so this assumes a 32-bit process.
      bool registered = VaManagedService.Get().SetVAManagedComInterop(ptr.ToInt32());  // this holds on to the pointer in the Native code

      if(registered)
      {
	comInterop = com;
      }

      Marshal.Release(ptr);
    }
  }


  public class VAManagedTextViewComInterop : VaManagedComLib.IVaManagedComTextView
  {
    IWpfTextView textView = null;
    IWpfTextViewHost textViewHost = null;
    IVsTextView vsTextView = null;
    SpaceReservationAgent spaceReservationAgent = new SpaceReservationAgent();

    public VAManagedTextViewComInterop(IVsEditorAdaptersFactoryService editorSvc, IVsTextView ivsView)
    {
      this.vsTextView = ivsView;
      if (editorSvc != null)
      {
	textView = editorSvc.GetWpfTextView(ivsView);
	textViewHost = editorSvc.GetWpfTextViewHost(ivsView);  // wants to know the view that is came from (should be a good clue as to what we need)
	if (textView != null)
	{
	  textView.Closed += new EventHandler(this.OnTextViewClosed);
	}
      }
    }

    /// <summary>
    /// All view references are dropped once the view closes, so each member method from then on
    /// takes its null path and returns its default value.
    /// </summary>
    void OnTextViewClosed(object sender, EventArgs e)
    {
      if (textView != null)
      {
	textView.Closed -= new EventHandler(this.OnTextViewClosed);
	textView = null;
      }

      textViewHost = null;
      this.vsTextView = null;
    }

    public int GetMarginWidth(string marginName)
    {
      if (textViewHost != null && textView != null)
      {
	IWpfTextViewMargin margin = textViewHost.GetTextViewMargin(marginName);
	if (margin != null && margin.MarginSize > 0)
	{
	  // ZoomLevel is a percentage, so at 150 a 20-unit margin reports 30.
	  return (int)(margin.MarginSize * (textView.ZoomLevel / 100));  // this seems right
	}
      }

      return 0;
    }

    public double GetViewZoomFactor()
    {
      if (textView != null)
      {
	return textView.ZoomLevel;
      }

      return 100.0;
    }

    public void SetViewZoomFactor(double factor)
    {
      // set the current zoom / factor level for a text view.
      // default value passed in is 100.

      if (textView != null)
      {
	textView.ZoomLevel = factor;
      }
    }

    public void ResetZoomFactor()
    {
      if (textView != null)
      {
	textView.ZoomLevel = 100;

	// Resetting the global option as well as the view keeps new views from reopening at the
	// previous zoom.
	if (VaManagedService.Get().Settings.IdeVersion >= 14)  // reset the options too
	{
	  textView.Options.GlobalOptions.SetOptionValue(DefaultWpfViewOptions.ZoomLevelId, 100.0);
	}
      }
    }

    public int GetCaretTextLineHeight()
    {
      if (textView == null)
      {
	return 0;
      }

      if (textView.Caret == null)
      {
	return 0;
      }

      ITextViewLine line = null;
      try
      {
	line = textView.Caret.ContainingTextViewLine;
      }
      catch
      {
      }

      if (line == null)
      {
	return 0;
      }

      // Line height is scaled by the zoom percentage. For example, a 16-unit line at zoom 150
      // gives 2400 / 100 = 24.
      return (int)(line.Height * textView.ZoomLevel) / 100;
    }

    public void CaretScreenPos(out int top, out int left)
    {
      Point point = new Point(0.0, 0.0);
      try
      {
	if (textView != null && textView.VisualElement != null && textView.Caret != null)
	{
	  point = textView.VisualElement.PointToScreen(new Point(textView.Caret.Left, textView.Caret.Top));
	}
      }
      catch (Exception)
      {
      }

      top = (int)point.Y;
      left = (int)point.X;
    }

    public void GetWindowRect(out int top, out int left, out int bottom, out int right)
    {
      if (textView == null || textView.VisualElement == null)
      {
	top = 0;
	left = 0;
	bottom = 0;
	right = 0;
	return;
      }

      Point origin = new Point(0.0, 0.0);
      // PointToScreen throws for an element that is not connected to a presentation source, so an
      // unloaded view reports its origin as 0,0.
      if (textView.VisualElement.IsLoaded)
      {
	try
	{
	  origin = textView.VisualElement.PointToScreen(new Point(0.0, 0.0));
	}
	catch (Exception)
	{
	}
      }

      top = (int)origin.Y;
      left = (int)origin.X;

      // now apply the effects of ZOOM
      double zoom = textView.ZoomLevel;
      // The viewport size is in unzoomed units, so it is scaled by zoom / 100. For example, a
      // 400-high viewport at zoom 50 gives bottom = top + 200.
      bottom = top + (int)(textView.ViewportHeight * zoom) / 100;
      right = left + (int)(textView.ViewportWidth * zoom) / 100;
    }

    public int GetPointOfLineColumn(int iLine, int iCol, out int top, out int left)
    {
      int retVal;
      try
      {
	POINT[] point = new POINT[1]{ new POINT() };

	// This is a bit bassackwards, but ok, call the view manager with the line and col
	// it will return the POINT relative to the WPF hosted Window/Control

	retVal = vsTextView.GetPointOfLineColumn(iLine, iCol, point);

	IWpfTextViewHost host = textViewHost;
	if (host != null
	    && textView.VisualElement != null
	    && host.HostControl != null)
	{
	  Point hostOrigin = host.HostControl.PointToScreen(new Point(0.0, 0.0));
	  Point viewOrigin = textView.VisualElement.PointToScreen(new Point(0.0, 0.0) );   // this is only right if the view zoom ratio = 100

	  // The point from the legacy view is relative to the host control; subtracting the offset of
	  // the text view element within the host makes it relative to the text view.
	  point[0].y -= (int)(viewOrigin.Y - hostOrigin.Y);

	  point[0].x -= (int)(viewOrigin.X - hostOrigin.X);
	}

	top = point[0].y;
	left = point[0].x;
      }
      catch (Exception)
      {
	retVal = -1;
	top = left = 0;
      }

      return retVal;
    }

    public int DisplayLineOnTop(int line, double vertical_distance)
    {
      try
      {
	if (textView != null && textView.TextBuffer != null && textView.TextBuffer.CurrentSnapshot != null)
	{
	  if (line >= textView.TextSnapshot.LineCount)
	  {
	    line = textView.TextSnapshot.LineCount - 1;  // Bound the line number to be set
	  }

	  ITextSnapshotLine spanLine = textView.TextBuffer.CurrentSnapshot.GetLineFromLineNumber(line);
	  if (spanLine != null)
	  {
	    // Display the line we are looking for somewhere below the top of the view
	    textView.DisplayTextLineContainingBufferPosition(spanLine.Start, vertical_distance, ViewRelativePosition.Top);
	    return 1;  // success
	  }
	}
      }
      catch
      {
      }

      return 0;
    }


    public int DisplayLineOnBottom(int line, double vertical_distance)
    {
      try
      {
	if (textView != null && textView.TextBuffer != null && textView.TextBuffer.CurrentSnapshot != null)
	{
	  if (line >= textView.TextSnapshot.LineCount)
	  {
	    line = textView.TextSnapshot.LineCount - 1;  // Bound the line number to be set
	  }

	  ITextSnapshotLine spanLine = textView.TextBuffer.CurrentSnapshot.GetLineFromLineNumber(line);
	  if (spanLine != null)
	  {
	    // Display the line we are looking for somewhere above the bottom of the view
	    textView.DisplayTextLineContainingBufferPosition(spanLine.Start, vertical_distance, ViewRelativePosition.Bottom);
	    return 1;  // success
	  }
	}
      }
      catch
      {
      }

      return 0;
    }


    public int LineNumberFromBufferPosition(int pos)  // line is 0 based
    {
      try
      {
	if (textView != null && textView.TextSnapshot != null)
	{
	  if (pos < 0)
	  {
	    return 0;
	  }
	  else if (pos >= textView.TextSnapshot.Length)
	  {
	    // A position at or past the end returns the last 0-based line number.
	    return textView.TextSnapshot.LineCount - 1;
	  }

	  SnapshotPoint point = new SnapshotPoint(textView.TextSnapshot, pos);
	  ITextSnapshotLine line = point.GetContainingLine();
	  if (line != null)
	  {
	    return line.LineNumber;
	  }
	}
      }
      catch
      {
      }

      return -1; //error
    }


    public int ScrollToEnsureLinesVisible(int first, int last)  // first and last are inclusive
    {
      try
      {
	if (textView != null && !textView.InLayout && textView.TextSnapshot != null)
	{
	  if (first >= textView.TextSnapshot.LineCount)
	  {
	    first = textView.TextSnapshot.LineCount - 1;  // Bound the line number to be set
	  }

	  if (last >= textView.TextSnapshot.LineCount)
	  {
	    last = textView.TextSnapshot.LineCount - 1;  // Bound the line number to be set
	  }

	  ITextSnapshotLine firstLine = textView.TextSnapshot.GetLineFromLineNumber(first);
	  ITextSnapshotLine lastLine = textView.TextSnapshot.GetLineFromLineNumber(last);

	  ITextSnapshotLine firstVisibleLine = textView.TextViewLines.FirstVisibleLine.Start.GetContainingLine();
	  ITextSnapshotLine lastVisibleLine = textView.TextViewLines.LastVisibleLine.Start.GetContainingLine();

	  // No scroll is done when the requested range already covers the whole visible range.
	  if (firstLine.LineNumber <= firstVisibleLine.LineNumber && lastLine.LineNumber >= lastVisibleLine.LineNumber)
	  {
	    return 1; // no need to scroll
	  }

	  // determine the least amount of scrolling to display the span
	  int hitHeight = lastLine.LineNumber - firstLine.LineNumber + 1;
	  int visibleHeight = lastVisibleLine.LineNumber - firstVisibleLine.LineNumber + 1;

	  // A range taller than the view, or one starting above the view, is pinned to the top edge;
	  // otherwise one ending at or below the view bottom is pinned to the bottom edge.
	  if (hitHeight > visibleHeight || firstLine.LineNumber <= firstVisibleLine.LineNumber)  // firstLine may be partially hidden at the bottom of the screen (from below)
	  {
	    // display from the top
	    textView.DisplayTextLineContainingBufferPosition(firstLine.Start, 0.0, ViewRelativePosition.Top);  // pass 0.0 for now because we don't want whitespace padding
	  }
	  else if (lastLine.LineNumber >= lastVisibleLine.LineNumber)  // lastLine may be partially hiddent at the top of the screen (from above)
	  {
	    // display from the bottom
	    textView.DisplayTextLineContainingBufferPosition(lastLine.Start, 0.0, ViewRelativePosition.Bottom);  // pass 0.0 for now because we don't want whitespace padding
	  }

	  return 1;
	}
      }
      catch
      {
      }

      return 0;  // fail
    }


    public int ZoomToEnsureLinesVisible(int first, int last)  // first and last are inclusive
    {
      try
      {
	if (textView != null && !textView.InLayout)
	{
	  if (first >= textView.TextSnapshot.LineCount)
	  {
	    first = textView.TextSnapshot.LineCount - 1;  // Bound the line number to be set
	  }

	  if (last >= textView.TextSnapshot.LineCount)
	  {
	    last = textView.TextSnapshot.LineCount - 1;  // Bound the line number to be set
	  }

	  bool done = false;

	  // At most two passes are made, because zooming and then re-pinning the top line can shift
	  // which lines are visible.
	  for (var iter = 0; iter < 2 && false == done; ++iter)
	  {

	    {     // scope for class
	      int vp_top_line;


	      // The line capacity is recomputed on each pass because ViewportHeight changes with the
	      // zoom.
	      double height = textView.ViewportHeight / textView.LineHeight;  // we compute this here because it changes as we zoom

	      // determine how much we should zoom to show this much text
	      double numLines = last - first + 1;

	      // New zoom = current zoom times capacity over the needed line count. For example, zoom
	      // 100 with a capacity of 30 lines and 60 needed lines gives 50.
	      double scale = textView.ZoomLevel * (height / numLines);

	      // The zoom is clamped to the range 20 to 100; hitting either limit ends the loop after
	      // this pass.
	      if (scale < 20.0)  // MIN ZOOM
	      {
		done = true;  // stop at the end of this loop
		scale = 20.0;
	      }
	      else if (scale > 100)   // MAX ZOOM
	      {
		done = true;  // stop at the end of this loop
		scale = 100.0;
	      }

	      // Determine the scaling factor necessary to display all hit lines on the view
	      // NOTE: Changing the View size property zeroes the zoom level
	      // NOTE: CHanging the zoom level keeps he viewport top intact, so we will lose the visibility of any of the lines. Need to handle this.

	      if (textView.ZoomLevel != scale)   // only display when it changes
	      {
		double viewPortHitHeight = textView.ViewportHeight;
		textView.ZoomLevel = scale;

		// The zoom change is applied by asynchronous layout, so this waits up to 200 ms for the
		// viewport height to change.
		WaitUntil(200, delegate  // if we zoom we have to wait for the layout to complete
		{
		  return !(viewPortHitHeight == textView.ViewportHeight);
		});
	      }

	      // force the top line back where is probably was
	      {
		vp_top_line = textView.TextSnapshot.GetLineNumberFromPosition(textView.TextViewLines.FirstVisibleLine.Start.Position);

		if (vp_top_line != first)
		{
		  // Zooming keeps the viewport top position, so the first requested line is moved back to
		  // the top.
		  DisplayLineOnTop(first, 0.0);  // Display the line we are looking for at the very top without any wasted space
		  WaitUntil(200, delegate
		  {
		    return !(vp_top_line == textView.TextSnapshot.GetLineNumberFromPosition(textView.TextViewLines.FirstVisibleLine.Start.Position));
		  });   // after resizing we have to wait for the layout to complete
		}
	      }

	      vp_top_line = textView.TextSnapshot.GetLineNumberFromPosition(textView.TextViewLines.FirstVisibleLine.Start.Position);
	      int end_line = textView.TextSnapshot.GetLineNumberFromPosition(textView.TextViewLines.LastVisibleLine.Start.Position);

	      if (vp_top_line == first && end_line == last)
	      {
		return 1; // success
	      }

	      //
	      // if the hit lines were to far from the current viewport we will have **character** of the last lines due to the top line change, so we have to scroll back and try again
	      // using a smaller zoom value (maybe).
	      //
	    }


	  }

	  return 0; // failed to fit
	}
      }
      catch
      {
      }

      return 0;  // fail
    }

    public int GetVisibleLines(out int first, out int last)
    {
      if (textView != null && !textView.InLayout && textView.TextSnapshot != null)
      {
	first = textView.TextSnapshot.GetLineNumberFromPosition(textView.TextViewLines.FirstVisibleLine.Start.Position);
	last = textView.TextSnapshot.GetLineNumberFromPosition(textView.TextViewLines.LastVisibleLine.Start.Position);
      }
      else
      {
	first = 0;
	last = 0;
      }

      return 0;
    }

    public int MoveCaretToScreenPos(int top, int left)  // top and left are really x and y coord
    {
      if (textView != null && !textView.InLayout)
      {
	if (textView.TextViewLines == null)
	{
	  return 0;
	}

	if (textView.VisualElement == null)
	{
	  return 0;
	}

	if (textView.Caret == null)
	{
	  return 0;
	}

	//
	// translate the screen coords to a Text View Line
	//
	{
	  Point point = textView.VisualElement.PointFromScreen(new Point(left, top));

	  //
	  // Now we have the view local coords, but we still need to know the precise character location. There is no way to do this
	  // besides Hit Testing each individual glyph. We can do the Y axis here, but not the X axis.
	  //
	  ITextViewLine line = textView.TextViewLines.GetTextViewLineContainingYCoordinate(point.Y + textView.ViewportTop);
	  if (line == null)
	  {
	    return 0;
	  }

	  //
	  // init point out side of selection
	  //
	  if (textView.Selection != null && false == textView.Selection.IsEmpty)
	  {
	    // The selection is cleared so that moving the caret leaves a plain insertion point rather
	    // than an extended selection.
	    textView.Selection.Clear();
	  }

	  textView.Caret.MoveTo(line, point.X + textView.ViewportLeft);
	  return 1;

	}
      }

      return 0; // failure
    }

    public int IsMouseOver()
    {
      if (textView != null
	  && textView.VisualElement != null
	  && textView.VisualElement.IsMouseOver)
      {
	return 1;
      }

      return 0;
    }

    public int IsKeyboardFocusWithin()
    {
      if (textView != null
	  && textView.VisualElement != null
	  && textView.VisualElement.IsKeyboardFocusWithin)
      {
	if (Keyboard.FocusedElement is IWpfTextView)
	{
	  return 1;
	}
      }

      return 0;
    }

    public void ReserveSpace(int top, int left, int height, int width)
    {
      // This function uses a feature of the V IDE that allows us to reserve screen space by using dummy margins on the top, left, right or bottom
      // of the IDE. The space will only be reserved when the text view has focus.

      if (textView != null)
      {
	ISpaceReservationManager manager = textView.GetSpaceReservationManager("smarttag"); // maybe this affects us too
	if (manager != null)
	{
	  spaceReservationAgent.SetBounds(top, left, height, width);  // tell this agent (typically the view adornment) how much space it has to reserve in the view

	  // A height of zero removes the agent, and any nonzero height adds it once. The bounds are
	  // updated before either step.
	  if (height != 0)
	  {
	    if (false == manager.Agents.Contains(spaceReservationAgent))  // only add it if it doesn't already exist
	    {
	      manager.AddAgent(spaceReservationAgent);
	    }
	  }
	  else
	  {
	    manager.RemoveAgent(spaceReservationAgent);
	  }
	}
      }
    }


    public int IsQuickInfoActive()
    {
      if(VaQuickInfoProvider.gQuickInfoBroker == null)
      {
	return 0;
      }

      if (textView == null)
      {
	return 0;
      }

      return VaQuickInfoProvider.gQuickInfoBroker.GetSessions(textView).Count;
    }

    public int HasBlockOrMultiSelection()
    {
      // does not yet work and might not be possible (to know when a block selection / virtual space insertion point exists)
      return -1;
    }

    /// <summary>
    /// This pumps the dispatcher at Background priority so pending layout can run while the caller
    /// stays on the UI thread. It returns false once the timeout has elapsed.
    /// </summary>
    bool WaitUntil(int timeoutMs, Func<bool> condition)
    {
      Stopwatch stopwatch = new Stopwatch();
      stopwatch.Start();
      while (!condition())
      {
	if (stopwatch.ElapsedMilliseconds > timeoutMs)
	{
	  return false;
	}

	// let the dispatcher process pending layout work
	textView.VisualElement.Dispatcher.Invoke(new Action(delegate { }), DispatcherPriority.Background, new object[0]);
      }

      return true;
    }

  }
}
