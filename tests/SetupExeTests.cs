/*
 * Tests call the launcher's Main and Run with scripts executed through the ComSpec path set in the
 * constructor. Each call goes through Launch, whose timer closes open forms and records the last
 * form title in dialog for assertions.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

public class SetupExeTests {
    string dialog;

    public SetupExeTests() {
        // There is no cmd.exe here; run the scripts through its stand-in.
        Environment.SetEnvironmentVariable("ComSpec",
            Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/cmd")));
    }

    // Closes any dialog the launcher shows, so that no test waits on it.
    int Launch(Func<int> launch) {
        // A WinForms timer ticks only while this thread pumps messages, which happens while the
        // launcher shows a modal dialog.
        using (Timer timer = new Timer { Interval = 500 }) {
            timer.Tick += delegate {
                // ToList copies the list first, because closing a form changes OpenForms during
                // the loop.
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList()) {
                    dialog = form.Text;
                    form.Close();
                }
            };
            timer.Start();
            return launch();
        }
    }

    [Fact]
    public void MainRunsTheEmbeddedScript() {
        Assert.Equal(0, Launch(() => SetupExe.Main(new[] { "first", "second" })));
    }

    [Fact]
    public void RunPassesArgumentsAndOriginAndReturnsExitCode() {
        string output = Path.GetTempFileName();
        string script = "@echo off\necho %2 %PCW_ORIGIN%>%1\nexit /b 3\n";
        int code = Launch(() => SetupExe.Run(new[] { output, "x\"y" }, new MemoryStream(Encoding.ASCII.GetBytes(script))));
        Assert.Equal(3, code);
        // The quote in x"y does not reach the output, so the file holds xy and the assembly's
        // directory.
        Assert.Equal("xy " + Path.GetDirectoryName(typeof(SetupExe).Assembly.Location), File.ReadAllText(output).Trim());
    }

    [Fact]
    public void MissingInstallerDataShowsErrorDialogAndReturnsOne() {
        Assert.Equal(1, Launch(() => SetupExe.Run(new string[0], null)));
        Assert.Equal("PC Watch Setup", dialog);
    }
}
