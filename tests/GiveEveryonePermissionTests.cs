/*
 * Runs the GiveEveryonePermission program's non-public static Main through reflection and checks
 * its exit codes. Main returns 1 for no arguments or for two arguments. Given a single folder
 * path, it creates the folder and returns 0 on Windows and 10 elsewhere.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace Tests
{
    public class GiveEveryonePermissionTests
    {
        static int RunMain(params string[] args)
        {
            Type program = Assembly.Load("GiveEveryonePermission").GetType("GiveEveryonePermission.Program");
            MethodInfo main = program.GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
            return (int)main.Invoke(null, new object[] { args });
        }

        [Fact]
        public void MainCreatesTheFolderAndGrantsWhereThePlatformHasAcls()
        {
            Assert.Equal(1, RunMain());
            Assert.Equal(1, RunMain("a", "b"));

            // A fresh GUID parent keeps runs apart, and deleting that parent recursively
            // afterwards also removes the created folder.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "Shared");
            int result = RunMain(folder);

            Assert.True(Directory.Exists(folder));
            Assert.Equal(Environment.OSVersion.Platform == PlatformID.Win32NT ? 0 : 10, result);
            Directory.Delete(Path.GetDirectoryName(folder), true);
        }
    }
}
