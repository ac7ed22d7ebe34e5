using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.TextManager.Interop;
using DradaVia.VisualAssist.SolutionWorkspace;

namespace VaManagedComLib
{
    /// <summary>
    /// The services of one text view that the native engine calls.
    /// </summary>
    [ComVisible(true)]
    [Guid("6B0E53C4-2F0C-4E63-9D7B-3A1E8C5D0F21")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVaManagedComTextView
    {
        int GetMarginWidth([MarshalAs(UnmanagedType.BStr)] string marginName);
        double GetViewZoomFactor();
        void SetViewZoomFactor(double factor);
        void ResetZoomFactor();
        int GetCaretTextLineHeight();
        void CaretScreenPos(out int top, out int left);
        void GetWindowRect(out int top, out int left, out int bottom, out int right);
        int GetPointOfLineColumn(int iLine, int iCol, out int top, out int left);
        int DisplayLineOnTop(int line, double vertical_distance);
        int DisplayLineOnBottom(int line, double vertical_distance);
        int LineNumberFromBufferPosition(int pos);
        int ScrollToEnsureLinesVisible(int first, int last);
        int ZoomToEnsureLinesVisible(int first, int last);
        int GetVisibleLines(out int first, out int last);
        int MoveCaretToScreenPos(int top, int left);
        int IsMouseOver();
        int IsKeyboardFocusWithin();
        void ReserveSpace(int top, int left, int height, int width);
        int IsQuickInfoActive();
        int HasBlockOrMultiSelection();
    }

    /// <summary>
    /// The object the plug-in registers with the native engine.
    /// </summary>
    [ComVisible(true)]
    [Guid("0D7F2A9B-8C41-4B6E-A5D3-71E9F4C2B8A6")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVaManagedComInterop
    {
        /// <summary>
        /// Hands the engine the services of a text view.
        /// </summary>
        IVaManagedComTextView GetTextView(IVsTextView vsTextView);

        /// <summary>
        /// The context handle of a project of the workspace collected for a request; 0 for a
        /// project that is not listed or a request that is no longer the current one.
        /// </summary>
        long GetProjectContextHandle(int requestId, [MarshalAs(UnmanagedType.BStr)] string projectFilePath);
    }
}

namespace DradaVia.VisualAssist.Interop
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class VAManagedComInterop : VaManagedComLib.IVaManagedComInterop
    {
        private readonly IVsEditorAdaptersFactoryService editorAdaptersFactory;
        private readonly WorkspaceLoader workspaceLoader = new WorkspaceLoader();

        /// <summary>
        /// Also answers the engine's workspace requests for as long as it lives.
        /// </summary>
        public VAManagedComInterop(IVsEditorAdaptersFactoryService editorAdaptersFactory)
        {
            this.editorAdaptersFactory = editorAdaptersFactory;
            VaManagedService.Get().WorkspaceRequested += OnWorkspaceRequested;
        }

        /// <summary>
        /// Starts collecting the workspace; the reply reaches the engine when it is done.
        /// </summary>
        private void OnWorkspaceRequested(object sender, SolutionWorkspaceEventArgs e)
        {
            workspaceLoader.StartWorkspaceLoad(null, e.RequestId, e.SolutionFilePath, e.IncludeSourceFiles);
        }

        public long GetProjectContextHandle(int requestId, string projectFilePath)
        {
            return workspaceLoader.GetProjectContextHandle(requestId, projectFilePath);
        }

        public VaManagedComLib.IVaManagedComTextView GetTextView(IVsTextView vsTextView)
        {
            return new VAManagedTextViewComInterop(editorAdaptersFactory, vsTextView);
        }
    }
}
