/*
 * Runs each recorder job end to end. Each test starts the console host through HostSession with a
 * list of actions, then checks the screen changes it printed and the adapter calls it logged.
 * Shown[i] holds the changes after the i-th action, so every index is counted along the action
 * list. Parallel runs are turned off for the whole assembly, so sessions run one at a time.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// One test a job of the EMG recorder, each run as the user runs it: the console host with the stand-ins behind it.
public class JobTests
{
    /// <summary>
    /// The lower-case hex id of the first example armband, whose Create is logged with address
    /// C0:FF:EE:00:00:01; the second armband's id ends in 2.
    /// </summary>
    private const string ID = "c0ffee000001";
    /// <summary>
    /// Four actions, so Shown[4] is the screen after the half-second wait that follows Connect, and
    /// an action appended after these lands at Shown[5].
    /// </summary>
    private static readonly string[] ScanAndConnect = { "click Scan", "wait 1", "click Connect", "wait 0.5" };

    /// <summary>
    /// Puts the scan-and-connect steps first, which shifts the given actions' Shown indices up by
    /// four.
    /// </summary>
    private static string[] Then(params string[] actions)
    {
        return ScanAndConnect.Concat(actions).ToArray();
    }

    [Fact]
    public void ScanListsEachArmbandOnceAndSelectsTheFirst()
    {
        // Shown[1] is after the first Scan click and Shown[3] after the second; a second scan must
        // still list each armband once and create the device once.
        var s = new HostSession("", "click Scan", "wait 1", "click Scan", "wait 1");

        Assert.Contains("  Scan: off\n  Scan label: Scanning...\n", s.Shown[1]);
        Assert.Contains("  Scan label: Scanning...\n", s.Shown[3]);
        // A dropdown shows as its options, then # and the selected index, then whether it is
        // interactable.
        Assert.Equal("[- None selected -|Myo Left|Myo Right] #1 on", s.Last("Devices"));
        Assert.Equal("on", s.Last("Connect"));
        Assert.Equal("Scan", s.Last("Scan label"));
        Assert.Equal("on", s.Last("Scan"));
        Assert.Equal(1, s.Count("Create " + ID));
    }

    [Fact]
    public void ChoosingNoneTurnsConnectOffAndChoosingAnArmbandSelectsIt()
    {
        // Choosing index 0 turns Connect off, so the host drops the next click and Shown[4] is
        // empty; Shown[7] follows the first half-second wait.
        var s = new HostSession("", "click Scan", "wait 1", "choose Devices 0", "click Connect", "choose Devices 2", "click Connect", "wait 0.5",
            "choose Devices 1", "wait 0.5", "choose Devices 2", "click Connect", "wait 0.5", "choose Devices 0", "wait 0.5");

        Assert.Contains("  Connect: off\n", s.Shown[3]);
        Assert.Equal("", s.Shown[4]);
        Assert.Contains("  Connect: on\n", s.Shown[5]);
        Assert.Contains("  Name: Myo Right\n", s.Shown[7]);
        // Choosing the first armband while the second is connected must not connect the first.
        Assert.Equal(0, s.Count("Connect " + ID));
        // Another choice while connected: the disconnect, reported later, releases the armband that was connected.
        Assert.Equal(2, s.Count("SetSleepMode c0ffee000002 0"));
        Assert.Equal(0, s.ExitCode);
    }

    [Fact]
    public void ConnectSetsUpTheArmbandAndDisconnectPutsItToSleep()
    {
        var s = new HostSession("", Then("click Connect", "wait 0.5"));

        // Shown[3] follows the Connect click in the prefix, Shown[4] its half-second wait, and
        // Shown[5] the second click.
        Assert.Contains("  Connect: off\n  Connect label: Connecting...\n", s.Shown[3]);
        Assert.Contains("  Connect: on\n  Connect label: Disconnect\n", s.Shown[4]);
        Assert.Contains("  Connect label: Disconnecting...\n", s.Shown[5]);
        Assert.Equal("Connect", s.Last("Connect label"));
        Assert.Equal("on", s.Last("Connect"));
        // Connecting must wake the armband (sleep 0), then set processed EMG and 8-bit resolution,
        // all before the teardown: EMG off, deep sleep (1), then Disconnect.
        s.AssertLoggedInOrder("Connect " + ID, "SetSleepMode " + ID + " 0", "SetModes " + ID + " imu=0 emg=2 classifier=0", "SetEmgResolution " + ID + " 0",
            "SetModes " + ID + " imu=0 emg=0 classifier=0", "SetSleepMode " + ID + " 1", "Disconnect " + ID);
    }

    [Fact]
    public void DevicePanelShowsTheConnectedArmbandAndAsksItsBatteryEvery30Seconds()
    {
        // The 31-second wait passes the 30-second interval once, and the test expects exactly two
        // battery requests in all.
        var s = new HostSession("", "click Scan", "wait 1", "click Connect", "wait 31", "click Connect", "wait 0.5");

        Assert.Contains("  Name: Myo Left\n  State: Connected\n  Battery: 87%\n  Id: " + ID + "\n", s.Shown[4]);
        Assert.Contains("Create " + ID + " C0:FF:EE:00:00:01", s.Log);
        Assert.Equal(2, s.Count("UpdateBatteryLevel " + ID));
        // Shown[6] follows the wait after the disconnect click, when every panel field shows a
        // dash.
        Assert.Contains("  Name: -\n  State: -\n  Battery: -\n  Id: -\n", s.Shown[6]);
    }

    [Fact]
    public void ChartsAndBarsFollowTheEightChannels()
    {
        var s = new HostSession("", "click Scan", "wait 1", "click Connect", "wait 1.5");

        string[] samples = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "emg.txt"));
        string[] charts = s.Last("Charts").Split(' ');
        string[] bars = s.Last("Bars").Split(' ');
        for (int channel = 0; channel < 8; channel++)
        {
            // Maps a sample byte from -128..127 onto -50..49.61, printed with up to two decimals:
            // 0 gives 128/256*100-50 = 0, -128 gives -50, and 127 gives 49.61.
            var chartValues = samples.Select(l => ((sbyte.Parse(l.Split(' ')[channel]) + 128f) / 256f * 100f - 50f).ToString("0.##", CultureInfo.InvariantCulture));
            // Each chart entry must be 100/ followed by a value that some example sample gives for
            // that channel.
            Assert.Contains(charts[channel], chartValues.Select(v => "100/" + v));
            float bar = float.Parse(bars[channel], CultureInfo.InvariantCulture);
            // Bars are checked only for their range, from -99.9 up to 0.
            Assert.InRange(bar, -99.9f, 0f);
        }
    }

    [Fact]
    public void ModeDropdownWorksOnlyWhileConnectedAndSendsTheMode()
    {
        // Mode is not interactable before connecting, so Shown[3] is empty. emg=2 is logged twice,
        // once by the connect setup and once when index 0 is chosen again, with emg=3 in between.
        var s = new HostSession("", "click Scan", "wait 1", "choose Mode 1", "click Connect", "wait 0.5", "choose Mode 1", "choose Mode 0", "click Connect", "wait 0.5");

        Assert.Equal("", s.Shown[3]);
        Assert.Contains("  Mode: [EMG Processed|EMG Raw] #0 on\n", s.Shown[5]);
        Assert.Equal(1, s.Count("SetModes " + ID + " imu=0 emg=3 classifier=0"));
        Assert.Equal(2, s.Count("SetModes " + ID + " imu=0 emg=2 classifier=0"));
        s.AssertLoggedInOrder("emg=2", "emg=3", "emg=2");
        Assert.Equal("[EMG Processed|EMG Raw] #0 off", s.Last("Mode"));
    }

    [Fact]
    public void ResolutionDropdownWorksOnlyWhileConnected()
    {
        // Index 0 is already selected, and the dropdown raises no change for the same value, so
        // the single SetEmgResolution is the one from connecting.
        var s = new HostSession("", Then("choose Resolution 0", "click Connect", "wait 0.5"));

        Assert.Contains("  Resolution: [8 Bit] #0 off\n", s.Shown[0]);
        Assert.Contains("  Resolution: [8 Bit] #0 on\n", s.Shown[4]);
        Assert.Equal(1, s.Count("SetEmgResolution " + ID + " 0"));
        Assert.Equal("[8 Bit] #0 off", s.Last("Resolution"));
    }

    [Fact]
    public void RecordingFlashesAndCountsThenStopTurnsSaveAndDiscardOn()
    {
        // Record is action 5, so Shown[6] and Shown[7] catch the recording image in opposite
        // states across the two waits, and by Shown[7] the bracketed number after the time must be
        // above zero.
        var s = new HostSession("", Then("click Record", "wait 0.2", "wait 0.6", "click Record"));

        Assert.Contains("  Record label: Stop Recording\n", s.Shown[5]);
        Assert.Contains("  Recording image: shown\n", s.Shown[6]);
        Assert.Contains("  Recording image: hidden\n", s.Shown[7]);
        Match time = Regex.Match(s.Shown[7], @"  Time: 00:00 \((\d+)\)\n");
        Assert.True(time.Success && int.Parse(time.Groups[1].Value) > 0, s.Shown[7]);
        Assert.Contains("  Record: off\n  Record label: Start Recording\n  Save: on\n  Discard: on\n", s.Shown[8]);
    }

    [Fact]
    public void SaveWritesTheSamplesAsCsvInTheirOrder()
    {
        // A real folder lets the save go through; the cancelled-save test passes an empty one.
        string folder = Directory.CreateTempSubdirectory().FullName;
        var s = new HostSession(folder, Then("click Record", "wait 0.5", "click Record", "click Save"));

        Assert.Contains("  Record: on\n  Save: off\n  Discard: off\n  Time: 00:00 (0)\n", s.Shown[8]);
        string[] samples = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "emg.txt")).Select(l => l.Replace(' ', ';')).ToArray();
        string[] csv = File.ReadAllLines(Directory.GetFiles(folder, "EMG_Recording_*.csv").Single());
        Assert.True(csv.Length > 10);
        // Each CSV line starts with a 12-character hh:mm:ss.fff time and a separator, so
        // Substring(13) is the eight values. The first line fixes where in the example file the
        // recording began.
        int next = Array.IndexOf(samples, csv[0].Substring(13));
        foreach (string line in csv)
        {
            Assert.Matches(@"^\d\d:\d\d:\d\d\.\d\d\d(;-?\d+){8}$", line);
            Assert.Equal(samples[next], line.Substring(13));
            // The example samples repeat, so the expected index wraps to 0 after the last line.
            next = (next + 1) % samples.Length;
        }
    }

    [Fact]
    public void CancelledSaveKeepsTheRecordingAndDiscardEmptiesIt()
    {
        // A cancelled save changes nothing on screen, so Shown[8] is empty; Discard then resets
        // the buttons and the time in Shown[9].
        var s = new HostSession("", Then("click Record", "wait 0.3", "click Record", "click Save", "click Discard"));

        Assert.Contains("Save EMG Recording: cancelled", s.Log);
        Assert.Equal("", s.Shown[8]);
        Assert.Contains("  Record: on\n  Save: off\n  Discard: off\n  Time: 00:00 (0)\n", s.Shown[9]);
    }

    [Fact]
    public void QuitPutsTheArmbandToSleepShutsTheApiDownAndEnds()
    {
        var s = new HostSession("", Then("click Quit", "wait 1"));

        s.AssertLoggedInOrder("Shutting down...", "SetModes " + ID + " imu=0 emg=0 classifier=0", "SetSleepMode " + ID + " 1", "Disconnect " + ID, "ShutDown");
        // Six screens (the start plus five actions) mean the host stopped once quitting was raised
        // and never read the wait after Quit.
        Assert.Equal(6, s.Shown.Count);
        Assert.Equal(0, s.ExitCode);
    }
}
