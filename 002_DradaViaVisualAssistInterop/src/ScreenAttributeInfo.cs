/*
 * Records an attributed text span (id, start, length, numeric type, text view), placed either by a
 * line and an offset into it or by a single position.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls.Primitives;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Formatting;
using Microsoft.VisualStudio.TextManager.Interop;

namespace DradaVia.VisualAssist.Interop
{
  public class ScreenAttributeInfo
  {
    public ScreenAttributeInfo(int id, int line, int offsetIntoLine, int length, int type, IVsTextView vsTextView)
    {
      _id = id;
      _pos = offsetIntoLine;
      _length = length;
      _type = type;
      _line = line;
      _vsTextView = vsTextView;
    }

    public ScreenAttributeInfo(int id, int pos, int length, int type, IVsTextView vsTextView)
    {
      _id = id;
      _pos = pos;
      _length = length;
      _type = type;
      // A _line of -1 marks that _pos holds a single position rather than an offset into a given
      // line.
      _line = -1;
      _vsTextView = vsTextView;
    }

    /// <summary>
    /// The result is marshaled as a one-byte value when it crosses into native code.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public bool IsSquiggle()
    {
      // Only types 1 and 2 count; every other value, including zero and negatives, yields false.
      switch (_type)
      {
        case 1:
        case 2:
          return true;
      }
      return false;
    }

    public int _id;
    public int _pos;
    public int _length;
    public int _type;
    public int _line;
    public IVsTextView _vsTextView;
  }
}
