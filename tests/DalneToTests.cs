/*
 * End-to-end tests that copy DalneTo.exe into a fresh folder, start it under mono, and poll until
 * its effect shows up: a window title listed by xwininfo, or a file written by an updater script.
 * The process is then killed. Install sets up the app folder and "KDK Support" side by side.
 * Product checks the .ini that the start writes and returns the product name taken from that
 * file's name.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;
using static Security.Tests.Helpers;

namespace Security.Tests
{
    public class DalneToTests
    {
        /// <summary>The program in an app folder, with "KDK Support" beside it.</summary>
        static string Install(out string support)
        {
            // Each test gets its own folder under the temp directory, so an .ini or updater file
            // left by one test is never seen by another.
            string dir = TempDir();
            string app = Path.Combine(dir, "app");
            support = Path.Combine(dir, "KDK Support");
            Directory.CreateDirectory(app);
            Directory.CreateDirectory(support);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DalneTo.exe"), Path.Combine(app, "DalneTo.exe"));
            return app;
        }

        /// <summary>Starts the program as its user does and waits until what it should do is seen.</summary>
        static T RunUntil<T>(string app, Func<T> seen) where T : class
        {
            // The path is quoted so that a temp path containing spaces still reaches mono as one
            // argument.
            using (Process program = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(app, "DalneTo.exe") + "\"") { UseShellExecute = false }))
            {
                try
                {
                    // The check runs at most 100 times, 200 ms apart, which is about 20 seconds.
                    // Thread.Sleep sits in the increment, so it runs only after a check that found
                    // nothing.
                    for (int wait = 0; wait < 100; wait++, Thread.Sleep(200))
                        if (seen() is T found)
                            return found;
                    return null;
                }
                finally
                {
                    // The program keeps running after it does its work, so it is killed whether or
                    // not the effect was seen.
                    program.Kill();
                }
            }
        }

        /// <summary>The product that the start wrote in its .ini file, whose name is the product's.</summary>
        static string Product(string app)
        {
            // Assert.Single fails if the start wrote no .ini or more than one.
            string ini = Assert.Single(Directory.GetFiles(app, "*.ini"));
            string product = Path.GetFileNameWithoutExtension(ini);
            // The whole file must match exactly, with CRLF line endings and version 1.0.0.
            Assert.Equal("[Product]\r\n" + product + "\r\n[Version]\r\n1.0.0", File.ReadAllText(ini));
            return product;
        }

        [Fact]
        public void StartWritesTheIniAndOpensTheMainWindowAsDemoVersion()
        {
            string app = Install(out _);
            // xwininfo prints window names in quotes, so the match ends with a quote. frmMain
            // builds its title from PName, Ver and the registration text.
            string window = RunUntil(app, () => Run("xwininfo", "-root -tree").Split('\n').FirstOrDefault(line => line.Contains(" 1.0.0 - Demo Version\"")));

            Assert.NotNull(window);
            Product(app);
        }

        [Fact]
        public void StartRunsTheUpdaterAfterUpdateTmpReplacesIt()
        {
            string app = Install(out string support);
            string ran = Path.Combine(support, "ran");
            string exe = Path.Combine(support, "update.Exe"), tmp = Path.Combine(support, "update.TMP");
            // Both scripts write to "ran". The old update.Exe writes "old" and update.TMP writes
            // its arguments, so seeing arguments shows the TMP replaced the exe before it ran.
            File.WriteAllText(exe, "#!/bin/sh\necho old > '" + ran + "'\n");
            File.WriteAllText(tmp, "#!/bin/sh\necho \"$@\" > '" + ran + "'\n");
            Run("chmod", "+x \"" + exe + "\" \"" + tmp + "\"");

            // The file is read only once it ends in a newline, so a half-written line is never
            // returned.
            string arguments = RunUntil(app, () => File.Exists(ran) && File.ReadAllText(ran).EndsWith("\n") ? File.ReadAllText(ran) : null);

            // The updater receives the app folder, the product, an empty field and "Unregister",
            // joined by "|".
            Assert.Equal(app + "|" + Product(app) + "||Unregister\n", arguments);
            Assert.False(File.Exists(tmp));
        }
    }
}
