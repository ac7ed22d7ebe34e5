/*
 * Declares a disposable workspace service, set up through Init with a service provider, that
 * asynchronously returns a workspace file or path's projects, optionally with source files, as a
 * WorkspaceSource struct.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DradaVia.VisualAssist.SolutionWorkspace
{
    public interface ISolutionWorkspace : IDisposable
    {
        void Init(IServiceProvider serviceProvider);
        Task<WorkspaceSource> GetWorkspaceProjectsAsync(int requestId, string workspaceFileOrPath, bool includeSourceFiles);
    }

    public struct WorkspaceSource
    {
        public int _requestId;

        public string _workspaceFileOrPath;

        public List<ProjectSource> _projectSource;

        public bool _failed;
    }
}
