/*
 * Runs the updater end to end. Each test gets a fresh app folder holding copies of the updater and
 * its companion files, writes an update folder with a list.xml, starts the updater under mono,
 * then polls the display until one of two button texts appears, and may click that button. The
 * tests check which files get copied, the error texts for a failing tool, a list that isn't XML
 * and a path leaving the folder, and that the launch button edits config.ini and runs the main
 * program. Dispose kills a still-running updater and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace Security.Tests.Updater
{
    /// <summary>
    /// Runs the updater as its own process in a temporary app folder on the tests' X display, reads
    /// its window texts with xdotool and clicks its button.
    /// </summary>
    public class UpdaterTests : IDisposable
    {
        /// <summary>
        /// A unique folder per test instance, so tests never see each other's files.
        /// </summary>
        private readonly string app = Path.Combine(Path.GetTempPath(), "updater-" + Guid.NewGuid().ToString("N"));
        private Process updater;

        public UpdaterTests()
        {
            Directory.CreateDirectory(Path.Combine(app, "update"));
            foreach (string name in new[] { "JalmeRix.AutoUpdate.exe", "AlSkin.dll", "luckVIP.exe", "icoLogo.ico" })
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name), Path.Combine(app, name));
        }

        public void Dispose()
        {
            // Tests that never click leave the updater waiting on its window, so it is killed here
            // before the folder is deleted.
            if (updater != null && !updater.HasExited) updater.Kill();
            Directory.Delete(app, true);
        }

        private void Update(string file, string text)
        {
            File.WriteAllText(Path.Combine(app, "update", file), text);
        }

        private static string Run(string file, string args)
        {
            // Output is read to the end before WaitForExit so the child can't block on a full
            // pipe.
            var p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true });
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return output;
        }

        /// <summary>Window id by window text, for every window on the display.</summary>
        private static Dictionary<string, string> Windows()
        {
            var windows = new Dictionary<string, string>();
            // Prints one 'id text' line per named window; splitting at the first space keeps
            // spaces inside the text, and a later window with the same text overwrites the earlier
            // id.
            string lines = Run("sh", "-c 'for w in $(xdotool search --name .); do echo \"$w $(xdotool getwindowname $w)\"; done'");
            foreach (string line in lines.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = line.Split(new[] { ' ' }, 2);
                if (parts.Length == 2) windows[parts[1]] = parts[0];
            }
            return windows;
        }

        /// <summary>Starts the updater and waits until its button offers a way out.</summary>
        private Dictionary<string, string> Start()
        {
            var start = new ProcessStartInfo("mono", "JalmeRix.AutoUpdate.exe") { WorkingDirectory = app, UseShellExecute = false, RedirectStandardOutput = true };
            // MONO_IOMAP=all has Mono ignore path case and map '\' separators, so Windows-style
            // paths work.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            updater = Process.Start(start);
            // Polls every half second for up to 30 seconds; either of the two button texts means
            // the updater has finished its work.
            for (int i = 0; i < 60; i++)
            {
                Thread.Sleep(500);
                var windows = Windows();
                if (windows.ContainsKey("启动软件") || windows.ContainsKey("退出更新")) return windows;
            }
            throw new TimeoutException("the updater did not finish");
        }

        private string Click(string windowId)
        {
            // Clicks 10 pixels in from the window's corner, waits up to 15 seconds for the updater
            // to exit, then reads its standard output.
            Run("xdotool", "mousemove --window " + windowId + " 10 10 click 1");
            Assert.True(updater.WaitForExit(15000));
            return updater.StandardOutput.ReadToEnd();
        }

        [Fact]
        public void CopiesTheListedFilesAndClearsTheUpdateFolder()
        {
            Update("a.txt", "A");
            Update("b.dll", "B");
            Update("c.dll", "C");
            Update("d.dll", "D");
            // The Local targets mix '\' and '/' separators and nest up to three folders deep; each
            // file must land in the matching subfolder of the app.
            Update("list.xml", "<list><item File=\"a.txt\" Local=\"a.txt\" /><item File=\"b.dll\" Local=\"lib\\b.dll\" />" +
                "<item File=\"c.dll\" Local=\"plugins\\x\\c.dll\" /><item File=\"d.dll\" Local=\"plugins/y/z/d.dll\" /></list>");
            var windows = Start();
            Assert.Contains("恭喜，您的软件已经升级到最新版本！", windows.Keys);
            Assert.Contains("启动软件", windows.Keys);
            Assert.Equal("A", File.ReadAllText(Path.Combine(app, "a.txt")));
            Assert.Equal("B", File.ReadAllText(Path.Combine(app, "lib", "b.dll")));
            Assert.Equal("C", File.ReadAllText(Path.Combine(app, "plugins", "x", "c.dll")));
            Assert.Equal("D", File.ReadAllText(Path.Combine(app, "plugins", "y", "z", "d.dll")));
            // The update folder is checked only after a pause, which gives the clearing time to
            // finish after the window shows.
            Thread.Sleep(1500);
            Assert.Empty(Directory.GetFiles(Path.Combine(app, "update")));
        }

        [Fact]
        public void AToolWhoseOutputLacksTheDoneMarkShowsTheError()
        {
            Update("tool.sh", "#!/bin/sh\necho ran > ran.txt\necho failed\n");
            Run("chmod", "+x " + Path.Combine(app, "update", "tool.sh"));
            // IsUpdate="1" marks the entry as one to run; it runs, as ran.txt proves, but its
            // output lacks the done mark, so the failure text appears.
            Update("list.xml", "<list><item File=\"tool.sh\" Local=\"tool.sh\" IsUpdate=\"1\" /></list>");
            var windows = Start();
            Assert.Contains("退出更新", windows.Keys);
            Assert.Contains(windows.Keys, text => text.StartsWith("自动更新文件执行失败"));
            Assert.True(File.Exists(Path.Combine(app, "ran.txt")));
        }

        [Fact]
        public void AListThatIsNotXmlCopiesNothingAndTheButtonJustExits()
        {
            Update("a.txt", "A");
            Update("list.xml", "not xml");
            var windows = Start();
            Assert.Contains("退出更新", windows.Keys);
            Assert.False(File.Exists(Path.Combine(app, "a.txt")));
            // The exit button must neither start the main program nor create config.ini.
            Assert.DoesNotContain("luckVIP started", Click(windows["退出更新"]));
            Assert.False(File.Exists(Path.Combine(app, "config.ini")));
        }

        [Fact]
        public void AnEntryLeavingTheAppFolderIsRefused()
        {
            string outside = Path.Combine(Path.GetDirectoryName(app), Path.GetFileName(app) + "-x.dll");
            Update("x.dll", "X");
            // A backslash '..' step points the target beside the app folder; the updater must show
            // its invalid-path error and write nothing there.
            Update("list.xml", "<list><item File=\"x.dll\" Local=\"..\\" + Path.GetFileName(outside) + "\" /></list>");
            var windows = Start();
            Assert.Contains(windows.Keys, text => text.StartsWith("更新列表中的文件路径无效"));
            Assert.False(File.Exists(outside));
        }

        [Fact]
        public void StartingTheSoftwareMarksConfigAndRunsTheMainProgram()
        {
            // Only up in the config section becomes 1 and upInfo=1 is added at the end of that
            // section; the other section and keep stay as they are, and the main program prints
            // upInfo=1 too.
            File.WriteAllText(Path.Combine(app, "config.ini"), "[other]\nx=1\n[config]\nup=0\nkeep=2\n");
            Update("list.xml", "<list />");
            var windows = Start();
            string output = Click(windows["启动软件"]);
            Assert.Contains("luckVIP started", output);
            Assert.Contains("upInfo=1", output);
            Assert.Equal(new[] { "[other]", "x=1", "[config]", "up=1", "keep=2", "upInfo=1" }, File.ReadAllLines(Path.Combine(app, "config.ini")));
        }
    }
}
