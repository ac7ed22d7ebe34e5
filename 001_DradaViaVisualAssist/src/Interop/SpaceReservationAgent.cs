/*
 * Reserves a fixed rectangle in an editor space-reservation area. SetBounds stores the area, and
 * PositionAndDisplay returns it as the reserved geometry whatever space is offered. The agent
 * never reports focus or mouse-over, and Hide does nothing, so it only claims space.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Media;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Operations;
using Microsoft.VisualStudio.Text.Tagging;
using DradaVia.VisualAssist.Classification;
using Microsoft;

namespace DradaVia.VisualAssist.Interop
{
    internal class SpaceReservationAgent : ISpaceReservationAgent
    {
        private Rect _size;

        /// <summary>
        /// Arguments come as top, left, height, width, but Rect takes x, y, width, height, so left
        /// becomes X and top becomes Y.
        /// </summary>
        public void SetBounds(int top, int left, int height, int width)
        {
            // +---> X axis
            // |
            // |
            // v
            // Y axis
            this._size = new Rect(left, top, width, height);
        }

#pragma warning disable CS0067 // Not used, but must be present
        public event EventHandler GotFocus;
#pragma warning restore CS0067

        public bool HasFocus
        {
            get
            {
                return false;
            }
        }

        public void Hide()
        {
        }

        public bool IsMouseOver
        {
            get
            {
                return false;
            }
        }

#pragma warning disable CS0067 // Not used, but must be present
        public event EventHandler LostFocus;
#pragma warning restore CS0067

        public Geometry PositionAndDisplay(Geometry reservedSpace)
        {
            return new RectangleGeometry(this._size);
        }
    }

}
