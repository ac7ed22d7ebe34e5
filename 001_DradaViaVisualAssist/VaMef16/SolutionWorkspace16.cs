/*
 * Loads a solution file and turns each listed project into a ProjectSource holding its full path,
 * optionally its source items, and a handle to its project model. GetWorkspaceProjectsAsync picks
 * a serializer from the file name, opens the solution, and resolves each project path against the
 * solution's directory. On any exception it sets _failed instead of throwing, so projects added
 * before the failure stay in the result. Every handle is a GCHandle recorded in projectContexts,
 * and Dispose frees them all, after which handed-out IntPtr values must not be used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.VisualStudio.SolutionPersistence;
using Microsoft.VisualStudio.SolutionPersistence.Model;
using Microsoft.VisualStudio.SolutionPersistence.Serializer;

namespace DradaVia.VisualAssist.SolutionWorkspace
{
    /// <summary>
    /// Reads a solution file's projects and, when asked, each project's source files. Each project's
    /// context is handed out as a handle that stays valid until the workspace is disposed.
    /// </summary>
    public sealed class SolutionWorkspace16 : ISolutionWorkspace
    {
        /// <summary>
        /// Matched by the element's local name, so the MSBuild namespace of the project file does
        /// not affect the match.
        /// </summary>
        private static readonly string[] SourceItems = { "ClCompile", "ClInclude", "Compile" };
        private readonly List<GCHandle> projectContexts = new List<GCHandle>();

        /// <summary>
        /// The solution is read from its file, so no service is needed.
        /// </summary>
        public void Init(IServiceProvider serviceProvider)
        {
        }

        public async Task<WorkspaceSource> GetWorkspaceProjectsAsync(int requestId, string workspaceFileOrPath, bool includeSourceFiles)
        {
            var workspace = new WorkspaceSource
            {
                _requestId = requestId,
                _workspaceFileOrPath = workspaceFileOrPath,
                _projectSource = new List<ProjectSource>(),
            };

            try
            {
                ISolutionSerializer serializer = SolutionSerializers.GetSerializerByMoniker(workspaceFileOrPath);
                // ConfigureAwait(false) lets the rest run on a thread-pool thread, so HandleOf may
                // be reached off the caller's thread.
                SolutionModel solution = await serializer.OpenAsync(workspaceFileOrPath, CancellationToken.None).ConfigureAwait(false);
                string solutionDirectory = Path.GetDirectoryName(Path.GetFullPath(workspaceFileOrPath));
                foreach (SolutionProjectModel project in solution.SolutionProjects)
                {
                    string projectPath = FullPath(solutionDirectory, project.FilePath);
                    workspace._projectSource.Add(new ProjectSource
                    {
                        _projectFilePath = projectPath,
                        _sourceFilePaths = includeSourceFiles ? ReadSourceFiles(projectPath) : null,
                        _projectContext = HandleOf(project),
                    });
                }
            }
            catch (Exception)
            {
                // A solution that cannot be found or read.
                workspace._failed = true;
            }

            return workspace;
        }

        private static string FullPath(string directory, string path)
        {
            // Solution and project files store backslash paths; these are swapped for the platform
            // separator before combining. For example, directory C:\s and "app\app.vcxproj" give
            // C:\s\app\app.vcxproj.
            return Path.GetFullPath(Path.Combine(directory, path.Replace('\\', Path.DirectorySeparatorChar)));
        }

        /// <summary>
        /// The full paths of a project's compiled and included items; none when the project file
        /// cannot be read.
        /// </summary>
        private static List<string> ReadSourceFiles(string projectPath)
        {
            try
            {
                string projectDirectory = Path.GetDirectoryName(projectPath);
                // Takes elements at any depth, not only those under ItemGroup, and resolves each
                // Include value against the project's own directory.
                return XDocument.Load(projectPath).Descendants()
                    .Where(item => SourceItems.Contains(item.Name.LocalName) && item.Attribute("Include") != null)
                    .Select(item => FullPath(projectDirectory, item.Attribute("Include").Value))
                    .ToList();
            }
            catch (Exception)
            {
                // An unreadable project yields an empty list, while includeSourceFiles false
                // yields null.
                return new List<string>();
            }
        }

        private IntPtr HandleOf(SolutionProjectModel project)
        {
            // The handle keeps the model alive until it is freed, so the IntPtr can be turned back
            // into the object with GCHandle.FromIntPtr.
            GCHandle handle = GCHandle.Alloc(project);
            lock (projectContexts)
                projectContexts.Add(handle);
            return GCHandle.ToIntPtr(handle);
        }

        public void Dispose()
        {
            lock (projectContexts)
            {
                foreach (GCHandle handle in projectContexts)
                    handle.Free();
                // Clearing after freeing means a second Dispose finds nothing to free again.
                projectContexts.Clear();
            }
        }
    }
}
