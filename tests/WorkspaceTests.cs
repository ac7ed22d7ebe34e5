/*
 * Writes a temporary solution to disk with one native and one managed project, then checks the
 * engine's workspace replies and project context handles. Each test resets and attaches the
 * engine. Request sends a numbered workspace request and blocks until the reply for that number
 * arrives, and handles are looked up by the same number.
 */
using System;
using System.IO;
using DradaVia.VisualAssist.Interop;
using Stubs;
using Xunit;

namespace VaTests
{
    public class WorkspaceTests
    {
        private static readonly VAManagedComInterop ComInterop;
        /// <summary>
        /// The folder name contains a ';' so the tests cover paths that hold the record separator;
        /// the Guid keeps separate runs apart.
        /// </summary>
        private static readonly string Folder = Path.Combine(Path.GetTempPath(), "va;workspace-" + Guid.NewGuid().ToString("N"));
        private static readonly string Solution = Path.Combine(Folder, "Shapes.sln");
        private static readonly string Native = Path.Combine(Folder, "Native", "Native.vcxproj");
        private static readonly string Managed = Path.Combine(Folder, "Managed", "Managed.csproj");
        /// <summary>
        /// This counter is static and shared across tests, so each request gets a number no earlier
        /// request used, starting at 100.
        /// </summary>
        private static int nextRequest = 100;

        static WorkspaceTests()
        {
            _ = Plugin.Exports;
            ComInterop = new VAManagedComInterop(null);
            Directory.CreateDirectory(Path.GetDirectoryName(Native));
            Directory.CreateDirectory(Path.GetDirectoryName(Managed));
            // The project entries use relative paths, and the expected replies show them resolved
            // to full paths under Folder.
            File.WriteAllText(Solution,
                "Microsoft Visual Studio Solution File, Format Version 12.00\n# Visual Studio Version 17\n" +
                "Project(\"{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}\") = \"Native\", \"Native\\Native.vcxproj\", \"{11111111-1111-1111-1111-111111111111}\"\nEndProject\n" +
                "Project(\"{9A19103F-16F7-4668-BE54-9A1E7A4F7556}\") = \"Managed\", \"Managed\\Managed.csproj\", \"{22222222-2222-2222-2222-222222222222}\"\nEndProject\n" +
                "Global\nEndGlobal\n");
            File.WriteAllText(Native, "<Project><ItemGroup><ClCompile Include=\"shapes.cpp\" /><ClInclude Include=\"shapes.h\" /></ItemGroup></Project>");
            // readme.txt is a None item, and the expected reply lists only Program.cs for this
            // project.
            File.WriteAllText(Managed, "<Project><ItemGroup><Compile Include=\"Program.cs\" /><None Include=\"readme.txt\" /></ItemGroup></Project>");
        }

        public WorkspaceTests()
        {
            // xUnit constructs a fresh instance for each test, so each test starts with default
            // settings and an attached engine.
            NativeEngine.ResetSettings();
            NativeEngine.Attach();
        }

        /// <summary>
        /// Returns the request number along with the reply so later calls can refer to the same
        /// request.
        /// </summary>
        private static (int RequestId, string Reply) Request(string solution, bool includeSourceFiles)
        {
            int requestId = nextRequest++;
            NativeEngine.RequestWorkspace(requestId, solution, includeSourceFiles);
            return (requestId, NativeEngine.WaitForWorkspaceReply(requestId));
        }

        [Fact]
        public void TheEngineGetsTheSolutionsProjectsAndSources()
        {
            // The folder's ';' is sent as ":::", so that it does not split a record.
            string Wire(params string[] path) => Path.Combine(path).Replace(";", ":::");
            // With sources requested, each project is a ";PROJ:" record followed by one ";SRC:"
            // record for each ClCompile, ClInclude or Compile item.
            Assert.Equal($";PROJ:{Wire(Native)};SRC:{Wire(Folder, "Native", "shapes.cpp")};SRC:{Wire(Folder, "Native", "shapes.h")}" +
                $";PROJ:{Wire(Managed)};SRC:{Wire(Folder, "Managed", "Program.cs")}", Request(Solution, true).Reply);
            // Without sources, only the project records remain.
            Assert.Equal($";PROJ:{Wire(Native)};PROJ:{Wire(Managed)}", Request(Solution, false).Reply);
            // A solution path that does not exist is answered with "-".
            Assert.Equal("-", Request(Path.Combine(Folder, "Missing.sln"), true).Reply);
        }

        [Fact]
        public void ProjectContextHandlesBelongToTheCurrentRequest()
        {
            int requestId = Request(Solution, false).RequestId;
            // The upper-cased path still finds the native project, so the lookup ignores case.
            long native = ComInterop.GetProjectContextHandle(requestId, Native.ToUpperInvariant());
            long managed = ComInterop.GetProjectContextHandle(requestId, Managed);
            Assert.NotEqual(0, native);
            Assert.NotEqual(0, managed);
            Assert.NotEqual(native, managed);
            // A project that is not in the solution has no handle and returns 0.
            Assert.Equal(0, ComInterop.GetProjectContextHandle(requestId, Path.Combine(Folder, "Other.vcxproj")));
            // The previous request's number returns 0 because handles belong to the request that
            // listed them.
            Assert.Equal(0, ComInterop.GetProjectContextHandle(requestId - 1, Native));
        }
    }
}
