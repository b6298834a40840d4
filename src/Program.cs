/*
 * Uninstalls a per-user installation after a Yes/No confirmation. Shortcuts and the uninstall
 * registry key are removed in-process. The install folder is then handed to a temporary cmd
 * script, which deletes it once this process has exited. File and registry removals sit inside
 * empty catches, so only errors raised outside them, such as writing or starting the script, reach
 * the error dialog.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;

namespace PrideTix
{
    static class Program
    {
        /// <summary>
        /// This name is used both for the shortcut file names and for the uninstall registry key,
        /// so changing it changes which shortcuts and which key are found.
        /// </summary>
        const string AppName = "ZALTEZA Power Slot";
        const string Publisher = "IxriLor";

        [STAThread]
        static void Main()
        {
            ApplicationConfiguration.Initialize();

            // Trailing separators are trimmed so the script receives the folder path itself, for
            // example C:\Apps\Slot\ becomes C:\Apps\Slot.
            string installDirectory = AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

            DialogResult result = MessageBox.Show(
                AppName + " will be removed from this computer.\n\nYour local save data will be kept unless you remove it manually.",
                "PrideTix",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Warning
            );

            // Answering No returns before anything is touched.
            if (result != DialogResult.Yes)
                return;

            try
            {
                RemoveShortcuts();
                RemoveRegistryEntry();

                // A fresh GUID in the name keeps this script from colliding with leftover or
                // concurrent scripts in the temp folder.
                string cleanupScriptPath = Path.Combine(
                    Path.GetTempPath(),
                    "ZALTEZA_Power_Slot_Remove_" + Guid.NewGuid().ToString("N") + ".cmd"
                );

                // The script runs after this process exits: it waits in two-second steps until the
                // uninstaller has ended and released its own files, and the final line deletes the
                // script itself. The UTF-8 code page lets cmd read a non-ASCII path as written.
                // A percent sign in the path is doubled so cmd does not expand it as a variable.
                int processId = Process.GetCurrentProcess().Id;
                string script =
                    "@echo off\n" +
                    "chcp 65001 >nul\n" +
                    ":wait\n" +
                    "timeout /t 2 /nobreak >nul\n" +
                    "tasklist /fi \"PID eq " + processId + "\" | find \"" + processId + "\" >nul && goto wait\n" +
                    "taskkill /f /im \"ZALTEZA_Power_Slot.exe\" >nul 2>nul\n" +
                    "cd /d \"%TEMP%\"\n" +
                    "rmdir /s /q \"" + installDirectory.Replace("%", "%%") + "\"\n" +
                    "del /f /q \"%~f0\"\n";

                // WriteAllText writes UTF-8 without a byte-order mark, which fits the chcp 65001
                // line in the script.
                File.WriteAllText(cleanupScriptPath, script);

                // start runs the script as a separate process, so this cmd.exe returns at once.
                // The empty quoted title stops start from taking the quoted script path as a
                // window title.
                ProcessStartInfo cleanupInfo = new ProcessStartInfo
                {
                    FileName = "cmd.exe",
                    Arguments = "/c start \"\" /min \"" + cleanupScriptPath + "\"",
                    UseShellExecute = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                };

                Process.Start(cleanupInfo);

                // The wording says scheduled because the folder is only removed after this box is
                // dismissed and the process ends.
                MessageBox.Show(
                    AppName + " has been scheduled for removal.",
                    "PrideTix",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information
                );
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "The uninstall could not be completed.\n\n" + ex.Message,
                    "PrideTix",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error
                );
            }
        }

        static void RemoveShortcuts()
        {
            string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            string programs = Environment.GetFolderPath(Environment.SpecialFolder.Programs);

            TryDelete(Path.Combine(desktop, AppName + ".lnk"));
            TryDelete(Path.Combine(programs, Publisher, AppName + ".lnk"));
            TryDelete(Path.Combine(programs, Publisher, "Uninstall " + AppName + ".lnk"));

            string publisherStart = Path.Combine(programs, Publisher);

            try
            {
                // The publisher Start Menu folder is removed only when it is empty, so other
                // entries placed there survive. A non-recursive Directory.Delete would throw on a
                // non-empty folder.
                if (Directory.Exists(publisherStart) &&
                    !Directory.EnumerateFileSystemEntries(publisherStart).Any())
                {
                    Directory.Delete(publisherStart);
                }
            }
            catch
            {
            }
        }

        static void RemoveRegistryEntry()
        {
            try
            {
                // Passing false makes a missing key a no-op instead of an exception. Access errors
                // are still swallowed by the empty catch.
                Registry.CurrentUser.DeleteSubKeyTree(
                    @"Software\Microsoft\Windows\CurrentVersion\Uninstall\" + AppName,
                    false
                );
            }
            catch
            {
            }
        }

        static void TryDelete(string path)
        {
            try
            {
                // Locked or protected shortcut files are silently skipped, so the uninstall
                // continues without them.
                if (File.Exists(path))
                    File.Delete(path);
            }
            catch
            {
            }
        }
    }
}
