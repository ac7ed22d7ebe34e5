using System;
using System.Collections.Generic;

namespace DradaVia.VisualAssist.SolutionWorkspace
{
    /// <summary>
    /// One project of a workspace: its file, its source files (full paths) and a handle of the
    /// project's context that stays valid until the workspace is disposed.
    /// </summary>
    public struct ProjectSource
    {
        public string _projectFilePath;
        public List<string> _sourceFilePaths;
        public IntPtr _projectContext;
    }
}
