/*
 * Holds the data for one solution workspace event: a request id, a solution file path and a flag
 * for source files. The constructor sets all three, and the class exposes them only through
 * read-only properties.
 */
using System;
using System.Runtime.InteropServices;

namespace DradaVia.VisualAssist.Interop
{
    public class SolutionWorkspaceEventArgs : EventArgs
    {
        private int mRequestId;
        private string mSolutionFilePath;
        private System.Boolean mIncludeSourceFiles;
        /// <summary>
        /// The U1 marshaling on this parameter and on the property getter makes the flag cross
        /// interop as a one-byte value.
        /// </summary>
        public SolutionWorkspaceEventArgs(int reqId, string solutionFile, [MarshalAs(UnmanagedType.U1)] bool includeSourceFiles)
        {
            mRequestId = reqId;
            mSolutionFilePath = solutionFile;
            mIncludeSourceFiles = includeSourceFiles;
        }
        public int RequestId
        {
            get { return mRequestId; }
        }
        public string SolutionFilePath
        {
            get { return mSolutionFilePath; }
        }
        public bool IncludeSourceFiles
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return mIncludeSourceFiles; }
        }
    }
}
