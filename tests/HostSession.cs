using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Xunit;

// Runs the console host as a user starts it, with the stand-ins' example files, and reads what it showed.
public class HostSession
{
    // What the screen showed: [0] at the start, [i] after the i-th action.
    public readonly List<string> Shown = new List<string>();

    // The stand-ins' and the scripts' log lines (standard error).
    public readonly string Log;

    public readonly int ExitCode;

    public HostSession(string saveDialogDir, params string[] actions)
    {
        var start = new ProcessStartInfo("dotnet", "Host.dll")
        {
            WorkingDirectory = AppContext.BaseDirectory,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
        start.Environment["MYO_STANDIN_ARMBANDS"] = "armbands.txt";
        start.Environment["MYO_STANDIN_EMG"] = "emg.txt";
        start.Environment["SAVE_DIALOG_DIR"] = saveDialogDir;
        using var host = Process.Start(start);
        // Standard error is read asynchronously while standard output is read to the end, so
        // neither pipe can fill up and stall the host.
        var log = host.StandardError.ReadToEndAsync();
        // All actions go in at once, one per line. Closing input then ends the host's reading.
        host.StandardInput.Write(string.Join("\n", actions) + "\n");
        host.StandardInput.Close();
        Shown.Add("");
        foreach (string line in host.StandardOutput.ReadToEnd().Split('\n'))
        {
            // A line starting with "> " opens the next entry, and that line itself is not kept.
            // Example: "a", "> x", "b" give ["a\n", "b\n"].
            if (line.StartsWith("> ")) Shown.Add("");
            else Shown[Shown.Count - 1] += line + "\n";
        }
        host.WaitForExit();
        Log = log.Result;
        ExitCode = host.ExitCode;
    }

    // The last value the screen showed for this name.
    public string Last(string name)
    {
        string prefix = "  " + name + ": ";
        // Throws InvalidOperationException when no shown line carries the name. Names are matched
        // after two spaces of indent.
        return string.Concat(Shown).Split('\n').Last(l => l.StartsWith(prefix)).Substring(prefix.Length);
    }

    public int Count(string logLine)
    {
        // Counts every line that contains the text, so partial matches count too.
        return Log.Split('\n').Count(l => l.Contains(logLine));
    }

    public void AssertLoggedInOrder(params string[] lines)
    {
        int at = 0;
        foreach (string line in lines)
        {
            // The next search starts where this match starts, so two equal lines in a row can both
            // be met by one log line.
            at = Log.IndexOf(line, at);
            Assert.True(at >= 0, "not logged in order: " + line + "\n" + Log);
        }
    }
}
