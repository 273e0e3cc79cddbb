using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

public static class SetupExe {
    [STAThread]
    public static int Main(string[] args) {
        Assembly app = Assembly.GetExecutingAssembly();
        return Run(args, app.GetManifestResourceStream("PCWatch-Setup.cmd"));
    }

    // Run the setup script contained in the installer data.
    public static int Run(string[] args, Stream installer) {
        string folder = null;
        try {
            if (installer == null) {
                throw new InvalidOperationException("The installer data is missing from this file. Please download it again.");
            }

            // Write the installer script to a new temp folder of its own.
            // Retry until the random name is unused; CreateNew below still fails rather than
            // overwrite.
            do {
                folder = Path.Combine(Path.GetTempPath(), "PCWatchSetup-" + Path.GetRandomFileName());
            } while (Directory.Exists(folder) || File.Exists(folder));
            Directory.CreateDirectory(folder);
            string script = Path.Combine(folder, "PCWatch-Setup.cmd");
            using (installer) {
                using (FileStream output = new FileStream(script, FileMode.CreateNew, FileAccess.Write, FileShare.None)) {
                    installer.CopyTo(output);
                }
            }

            // Quote every argument so paths with spaces survive intact.
            StringBuilder arguments = new StringBuilder();
            // cmd /c strips the first and last quote of the command, so the whole line gets an
            // extra outer pair; this yields /c ""C:\...\PCWatch-Setup.cmd" "a b"" and the inner
            // quoting survives.
            arguments.Append("/c \"\"").Append(script).Append("\"");
            foreach (string arg in args) {
                // cmd has no escape for a quote inside quotes, so quotes are dropped from each
                // argument rather than letting one end the quoting early.
                arguments.Append(" \"").Append(arg.Replace("\"", "")).Append("\"");
            }
            arguments.Append("\"");

            ProcessStartInfo start = new ProcessStartInfo(
                Environment.GetEnvironmentVariable("ComSpec") ?? "cmd.exe",
                arguments.ToString());
            // Shell execute must be off for EnvironmentVariables and CreateNoWindow to take
            // effect.
            start.UseShellExecute = false;
            start.CreateNoWindow = true;
            start.WorkingDirectory = folder;
            // If the launcher's folder cannot be resolved, setup still runs, just without
            // PCW_ORIGIN.
            try {
                start.EnvironmentVariables["PCW_ORIGIN"] = Path.GetDirectoryName(Path.GetFullPath(Assembly.GetExecutingAssembly().Location));
            } catch {
            }

            using (Process process = Process.Start(start)) {
                process.WaitForExit();
                return process.ExitCode;
            }
        } catch (Exception ex) {
            MessageBox.Show("PC Watch Setup could not start.\n\n" + ex.Message, "PC Watch Setup",
                MessageBoxButtons.OK, MessageBoxIcon.Error);
            // Any failure shows the dialog and returns exit code 1.
            return 1;
        } finally {
            // The script is needed only while it runs; a folder that cannot be removed is left.
            if (folder != null) {
                try {
                    Directory.Delete(folder, true);
                } catch {
                }
            }
        }
    }
}
