using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace PrideTix.Tests
{
    // Runs the built uninstaller as a user would, under the X display that xvfb-run gives, with
    // its dialogs answered by xdotool. One class, so that no two tests send keys at once.
    public class UninstallTests
    {
        const string Key = "home/.mono/registry/CurrentUser/software/microsoft/windows/currentversion/uninstall/zalteza power slot";
        const string Desktop = "home/Desktop/ZALTEZA Power Slot.lnk";
        const string StartMenu = "work/IxriLor/ZALTEZA Power Slot.lnk";
        const string UninstallLink = "work/IxriLor/Uninstall ZALTEZA Power Slot.lnk";

        // An install folder holding the exe, the shortcuts, the registry key and an empty temp folder;
        // Mono looks up the Start menu's publisher folder in the working directory, work/.
        static string Layout()
        {
            string root = Directory.CreateTempSubdirectory().FullName;
            foreach (string dir in new[] { "install", "home/Desktop", "work/IxriLor", "tmp", Key })
                Directory.CreateDirectory(Path.Combine(root, dir));
            foreach (string link in new[] { Desktop, StartMenu, UninstallLink })
                File.WriteAllText(Path.Combine(root, link), "");
            File.Copy(Path.Combine(AppContext.BaseDirectory, "PrideTix.exe"), Path.Combine(root, "install/PrideTix.exe"));
            return root;
        }

        static string Xdotool(string arguments)
        {
            using Process xdotool = Process.Start(new ProcessStartInfo("xdotool", arguments) { RedirectStandardOutput = true });
            string output = xdotool.StandardOutput.ReadToEnd().Trim();
            xdotool.WaitForExit();
            return output;
        }

        static void Run(string root, params string[] answers) => Run(root, () => { }, answers);

        // Starts the uninstaller from its install folder and answers each dialog, once it is shown,
        // with the given keys, calling lastShown before the last answer; asserts that the program
        // then ends.
        static void Run(string root, Action lastShown, params string[] answers)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", Path.Combine(root, "install/PrideTix.exe")) { WorkingDirectory = Path.Combine(root, "work") };
            info.Environment["HOME"] = Path.Combine(root, "home");
            info.Environment["TMPDIR"] = Path.Combine(root, "tmp");
            info.Environment["PATH"] = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../stubs")) + ":" + info.Environment["PATH"];
            using Process uninstaller = Process.Start(info);
            string dialog = "";
            for (int n = 0; n < answers.Length; n++)
            {
                string shown = "";
                for (int i = 0; i < 150 && (shown == "" || shown == dialog); i++)
                {
                    Thread.Sleep(200);
                    shown = Xdotool("search --onlyvisible --name ^PrideTix$");
                }
                Assert.NotEqual(dialog, shown);
                dialog = shown;
                if (n == answers.Length - 1)
                    lastShown();
                Xdotool("key " + answers[n]);
            }
            Assert.True(uninstaller.WaitForExit(30000));
        }

        static bool Exists(string root, string path) => Path.Exists(Path.Combine(root, path));

        [Fact]
        public void NoLeavesEverythingInPlace()
        {
            string root = Layout();
            Run(root, "Tab Return");
            foreach (string path in new[] { Desktop, StartMenu, UninstallLink, Key, "install/PrideTix.exe" })
                Assert.True(Exists(root, path), path);
            Assert.Empty(Directory.EnumerateFileSystemEntries(Path.Combine(root, "tmp")));
        }

        [Fact]
        public void YesWithoutTempFolderRemovesShortcutsAndKeyButKeepsInstallFolder()
        {
            string root = Layout();
            File.WriteAllText(Path.Combine(root, "work/IxriLor/Other.lnk"), "");
            Directory.Delete(Path.Combine(root, "tmp"));
            Run(root, "Return", "Return");
            foreach (string path in new[] { Desktop, StartMenu, UninstallLink, Key })
                Assert.False(Exists(root, path), path);
            Assert.True(Exists(root, "work/IxriLor/Other.lnk"));
            Assert.True(Exists(root, "install/PrideTix.exe"));
        }

        // The desktop shortcut and the registry key are already gone, which is no error. The install
        // folder outlasts the uninstaller, whose last dialog is read for longer than the script's wait.
        [Fact]
        public void YesSchedulesInstallFolderRemoval()
        {
            string root = Layout();
            File.Delete(Path.Combine(root, Desktop));
            Directory.Delete(Path.Combine(root, Key));
            bool keptWhileShown = false;
            Run(root, () => { Thread.Sleep(3000); keptWhileShown = Exists(root, "install"); }, "Return", "Return");
            Assert.True(keptWhileShown);
            Assert.False(Exists(root, "work/IxriLor"));
            for (int i = 0; i < 50 && Exists(root, "install"); i++)
                Thread.Sleep(200);
            Assert.False(Exists(root, "install"));
            Assert.Empty(Directory.EnumerateFileSystemEntries(Path.Combine(root, "tmp")));
        }
    }
}
