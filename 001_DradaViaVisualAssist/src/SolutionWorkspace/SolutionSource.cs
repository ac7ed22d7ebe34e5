/*
 * Carries a request number, a solution file path and its project sources.
 */
using System.Collections.Generic;

namespace DradaVia.VisualAssist.SolutionWorkspace
{
    public struct SolutionSource
    {
        public int _requestId;
        public string _solutionFilePath;
        /// <summary>
        /// Copies of this struct share one list instance.
        /// </summary>
        public List<ProjectSource> _projectSource;
    }
}
