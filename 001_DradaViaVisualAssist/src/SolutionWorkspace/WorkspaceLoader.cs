using System;
using System.Threading.Tasks;
using System.Reflection;
using DradaVia.VisualAssist.Interop;


namespace DradaVia.VisualAssist.SolutionWorkspace
{
  class WorkspaceLoader : IDisposable
  {
    bool assemblyLoadAttempted = false;
    Assembly workspaceAssembly = null;
    Type workspaceType = null;
    ISolutionWorkspace currentWorkspace;
    object syncRoot = new object();  // lock obj
    Task<WorkspaceSource> workspaceTask;

    internal bool StartWorkspaceLoad(IServiceProvider serviceProvider, int requestId, string workspacePath, bool includeSourceFiles)
    {
        lock (syncRoot)
        {
            // Clearing the task first means a GetProjectContextHandle call made while this load
            // starts sees no result instead of the previous request's data.
            workspaceTask = null;
        }

        // locate the assembly
        if (!LoadAssembly())             
        {
            return false;
        }


        // try to create and initialize the instance
        try
        {
            // The instance is created fresh on every load request; only the Type is cached by
            // LoadAssembly.
            ISolutionWorkspace workspace = Activator.CreateInstance(workspaceType) as ISolutionWorkspace;
            if (workspace != null)
            {
                workspace.Init(serviceProvider);

                lock (syncRoot)
                {
                    // The old workspace is disposed under the lock so Dispose and a concurrent
                    // load never both hold a live reference to it.
                    if (currentWorkspace != null)  // wipe out the old one
                    {
                        currentWorkspace.Dispose();
                        currentWorkspace = null;
                    }

                    currentWorkspace = workspace;
                }

                // create a task object that can ask for the information to be filled in
                Task<WorkspaceSource> projectsTask = workspace.GetWorkspaceProjectsAsync(requestId, workspacePath, includeSourceFiles);  // start the task

                // Hold on to the task information so the initializer can know about this async task too when
                // it initializes and inserts according to its reply with the proper data.
                lock (syncRoot)
                {
                    workspaceTask = projectsTask;
                }

                // When the task is ready, add the finishing touches
                // to the insertion.
                projectsTask.ContinueWith(task =>
                {
                    // Package the information for the insertion complete
                    string str = "";
                    // A failed, faulted or cancelled collection is reported to the native side as
                    // the single string "-", while a successful one with no projects is reported as
                    // an empty string.
                    if (task.Status != TaskStatus.RanToCompletion || task.Result._failed)
                    {
                        str = "-";
                    }
                    else
                    {
                        try
                        {
                            // normalize the strings when sending over the wire to the unmanaged code side
                            foreach (ProjectSource proj in task.Result._projectSource)
                            {
                                // Semicolons separate records in the reply string, so any ";"
                                // inside a project or source file path is sent as ":::" to keep
                                // the record boundaries intact.
                                string projectPath = proj._projectFilePath.Replace(";", ":::");
                                str += ";PROJ:" + projectPath;

                                if (includeSourceFiles && proj._sourceFilePaths != null)
                                {
                                    foreach (string srcs in proj._sourceFilePaths)
                                    {
                                        str += ";SRC:" + srcs.Replace(";", ":::");
                                    }
                                }
                            }
                        }
                        catch (Exception ex) // eat all exceptions
                        {
                            // Any exception while building the string is only logged; the partial
                            // string built so far is still sent below.
                            string errMsg = "ERROR: VaMef Exception Caught (SW.Ga):\n" + ex.Message + "\nCallstack:\n" + ex.StackTrace + "\n";
                            if (VaManagedService.Get() != null)
                            {
                                VaManagedService.Get().WriteToLog(errMsg);
                            }
                        }
                    }

                    // tell native code to insert this data
                    if (VaManagedService.Get() != null)
                    {
                        // The request id is passed back so the native side can match this reply to
                        // the request that started it.
                        VaManagedService.Get().AyncWorkspaceCollectionComplete(requestId, task.Status == TaskStatus.RanToCompletion ? task.Result._workspaceFileOrPath : workspacePath, str);
                    }
                }, TaskScheduler.Default );

                return true;
            }
        }
        catch (Exception ex) // eat all exceptions
        {
            string errMsg = "ERROR: VaMef Exception Caught (SW.G):\n" + ex.Message + "\nCallstack:\n" + ex.StackTrace + "\n";
            if (VaManagedService.Get() != null)
            {
                VaManagedService.Get().WriteToLog(errMsg);
            }
        }

        return false;
    }


    bool LoadAssembly()
    {
        // if it's already loaded return true
        if (workspaceType != null)
        {
            return true;
        }

        VaManagedService vaMgr = VaManagedService.Get();
        if (vaMgr == null) { return false; }
        if (vaMgr.Settings == null) { return false; }
        if (vaMgr.Settings.IdeVersion < 15) { return false; }

        // If it's not loaded we have to discover it
        try
        {
            // The assembly load is tried at most once per loader; after a failed attempt every
            // later call returns false without retrying.
            if (false == assemblyLoadAttempted)
            {
                assemblyLoadAttempted = true;
                if (vaMgr.Settings.IdeVersion > 15)  // this is very crude
                {
                    // Version 15 loads VaMef15 and every later version loads VaMef16, for example
                    // 15 loads VaMef15 and 17 loads VaMef16.
                    workspaceAssembly = AppDomain.CurrentDomain.Load("VaMef16");
                }
                else
                {
                    workspaceAssembly = AppDomain.CurrentDomain.Load("VaMef15");
                }

                if (workspaceAssembly != null)
                {
                    // The first type in the assembly that directly lists ISolutionWorkspace among
                    // its interfaces is cached as the type to instantiate.
                    foreach (Type type in workspaceAssembly.GetTypes())
                    {
                        foreach (Type interfaceType in type.GetInterfaces() )
                        {
                            if (interfaceType == typeof(ISolutionWorkspace))
                            {
                                workspaceType = type;
                                return true;
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex) // eat all exceptions
        {
            string errMsg = "ERROR: VaMef Exception Caught (SW.L):\n" + ex.Message + "\nCallstack:\n" + ex.StackTrace + "\n";
            VaManagedService.Get().WriteToLog(errMsg);
        }

        return false;
    }


    public long GetProjectContextHandle(int requestId, string projectFilePath)  // This we do synch from the main thread, but we should be done already
    {
        WorkspaceSource workspaceSource;
        lock (syncRoot)
        {
            // Reading Result blocks the calling thread until the collection task finishes, and it
            // throws if StartWorkspaceLoad has never set a task.
            workspaceSource = workspaceTask.Result;
        }

        // Check the request ID. if a new one has been issued while we're gathering the data, just return zero
        // because we're done with this request.
        if(workspaceSource._requestId != requestId)
        {
            return 0;
        }

        // find the project in the list of projects
        foreach (ProjectSource projectSource in workspaceSource._projectSource)
        {
            // The project path is matched ignoring case. The first match wins, and zero means no
            // match or a stale request.
            if (String.Compare(projectSource._projectFilePath, projectFilePath, true) == 0)  // match the project to the proper cache (ignore case)
            {
                return projectSource._projectContext.ToInt64();
            }
        }

        return 0;
    }


    public void Dispose()
    {
        if (currentWorkspace != null)
        {
            currentWorkspace.Dispose();
            currentWorkspace = null;
        }
    }
  }
}
