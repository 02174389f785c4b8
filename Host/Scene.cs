// The console host's part of the engine: it builds the main scene's objects, sets their serialized fields as
// Unity's scene loader does, and runs Awake, Start and Update on them as Unity's player does.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the scene's objects in code, sets each behaviour's serialized fields by reflection, then
/// calls Awake on every behaviour and afterwards Start on every behaviour, in the order they were
/// added. Buttons and Dropdowns let the host drive widgets by name. Screen maps names to closures
/// that read the widgets' current state each time they are called. Frame sets Time.deltaTime and
/// calls each Update. Wait runs frames until the given real time has passed.
/// </summary>
public class Scene
{
    private const int CHANNELS = 8;

    /// <summary>
    /// Keyed by the names given to NewButton and NewDropdown; a repeated name replaces the earlier
    /// entry here and in Screen.
    /// </summary>
    public readonly Dictionary<string, Button> Buttons = new Dictionary<string, Button>();
    public readonly Dictionary<string, TMP_Dropdown> Dropdowns = new Dictionary<string, TMP_Dropdown>();

    // What the screen shows, by name.
    public readonly Dictionary<string, Func<string>> Screen = new Dictionary<string, Func<string>>();

    public readonly EmgChartController[] Charts = new EmgChartController[CHANNELS];
    public readonly EmgBarController[] Bars = new EmgBarController[CHANNELS];

    /// <summary>
    /// Behaviours are kept in the order Add created them, and Run calls their messages in that
    /// order.
    /// </summary>
    private readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();

    public Scene()
    {
        // One DeviceManager goes into the panels, pickers and recorder below, so they all share
        // its state.
        var deviceManager = Add<DeviceManager>("DeviceManager");
        Add<PanelDeviceScanner>("PanelDeviceScanner",
            "_deviceManager", deviceManager,
            "_btnScan", NewButton("Scan"),
            "_labelScan", NewText("Scan label", "Scan"),
            "_cmbDevices", NewDropdown("Devices"),
            "_btnConnect", NewButton("Connect"),
            "_labelConnect", NewText("Connect label", "Connect"));
        Add<PanelDeviceManager>("PanelDeviceManager",
            "_deviceManager", deviceManager,
            "txtName", NewText("Name", "-"),
            "txtState", NewText("State", "-"),
            "txtBattery", NewText("Battery", "-"),
            "txtMac", NewText("Id", "-"));
        Add<EMGModePicker>("EMGModePicker",
            "_deviceManager", deviceManager,
            "_cmbMode", NewDropdown("Mode", "EMG Processed", "EMG Raw"));
        Add<EMGResolutionPicker>("EMGResolutionPicker",
            "_deviceManager", deviceManager,
            "_cmbResolution", NewDropdown("Resolution", "8 Bit"));

        var recordingImage = new GameObject("Recording image").AddComponent<Image>();
        Screen["Recording image"] = () => recordingImage.gameObject.activeSelf ? "shown" : "hidden";
        // Save and Discard start non-interactable, so the host ignores clicks on them until a
        // script turns them on.
        Add<EMGRecorder>("EMGRecorder",
            "_deviceManager", deviceManager,
            "buttonToggleRecording", NewButton("Record"),
            "labelToggleRecording", NewText("Record label", "Start Recording"),
            "buttonSaveRecording", NewButton("Save", false),
            "buttonDiscardRecording", NewButton("Discard", false),
            "imageRecording", recordingImage,
            "labelRecordingTime", NewText("Time", "00:00 (0)"));

        var lines = new LineRenderer[CHANNELS];
        var innerBars = new RectTransform[CHANNELS];
        for (int i = 0; i < CHANNELS; i++)
        {
            Charts[i] = Add<EmgChartController>("EmgChart" + i);
            lines[i] = Charts[i].gameObject.AddComponent<LineRenderer>();
            Set(Charts[i], "_lineRenderer", lines[i]);
            innerBars[i] = new GameObject("InnerBar" + i).AddComponent<RectTransform>();
            Bars[i] = Add<EmgBarController>("EmgBar" + i, "_innerBar", innerBars[i]);
        }
        // For example, a line with 3 points whose last y is 0.5 shows as "3/0.5", and an empty
        // line shows "0/0".
        Screen["Charts"] = () => string.Join(" ", lines.Select(l => l.positionCount + "/" + Show(l.positionCount > 0 ? l.GetPosition(l.positionCount - 1).y : 0)));
        Screen["Bars"] = () => string.Join(" ", innerBars.Select(b => Show(b.offsetMax.y)));
        // MainController is added last, so its messages run after those of the charts and bars it
        // receives.
        Add<MainController>("MainController",
            "_emgCharts", Charts,
            "_emgBars", Bars,
            "buttonQuit", NewButton("Quit"));

        // Every Awake runs before any Start.
        Run("Awake");
        Run("Start");
    }

    public void Frame(float deltaTime)
    {
        Time.deltaTime = deltaTime;
        Run("Update");
    }

    // Runs frames, about 60 a second, for the given time.
    public void Wait(double seconds)
    {
        var clock = Stopwatch.StartNew();
        double last = 0;
        // Each pass sleeps about 16 ms and gives the real time since the previous frame as
        // deltaTime, so the deltas add up to the elapsed time. For example, 0.05 seconds gives
        // three or four frames. Zero or less runs no frame.
        while (last < seconds)
        {
            Thread.Sleep(16);
            double now = clock.Elapsed.TotalSeconds;
            Frame((float)(now - last));
            last = now;
        }
    }

    private static string Show(float value)
    {
        // Formats with up to two decimals and a dot, so 1.234 gives "1.23" and 2.0 gives "2".
        return value.ToString("0.##", CultureInfo.InvariantCulture);
    }

    private void Run(string message)
    {
        foreach (MonoBehaviour behaviour in _behaviours)
        {
            // A type without the method is skipped. Methods are invoked with no arguments, private
            // ones included.
            behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, null);
        }
    }

    private T Add<T>(string name, params object[] fields) where T : MonoBehaviour, new()
    {
        var behaviour = new GameObject(name).AddComponent<T>();
        // fields alternates field name and value. Every pair is set before the behaviour joins
        // _behaviours, so the values are in place before Awake.
        for (int i = 0; i < fields.Length; i += 2)
        {
            Set(behaviour, (string)fields[i], fields[i + 1]);
        }
        _behaviours.Add(behaviour);
        return behaviour;
    }

    private static void Set(object target, string field, object value)
    {
        // If the field name is not found, GetField returns null and this call throws.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
    }

    private Button NewButton(string name, bool interactable = true)
    {
        var button = new GameObject(name).AddComponent<Button>();
        button.interactable = interactable;
        Buttons[name] = button;
        Screen[name] = () => button.interactable ? "on" : "off";
        return button;
    }

    private TextMeshProUGUI NewText(string name, string text)
    {
        var label = new GameObject(name).AddComponent<TextMeshProUGUI>();
        label.text = text;
        Screen[name] = () => label.text;
        return label;
    }

    private TMP_Dropdown NewDropdown(string name, params string[] options)
    {
        var dropdown = new GameObject(name).AddComponent<TMP_Dropdown>();
        dropdown.options.AddRange(options.Select(o => new TMP_Dropdown.OptionData(o)));
        Dropdowns[name] = dropdown;
        // For example, an interactable Mode dropdown at index 0 shows "[EMG Processed|EMG Raw] #0
        // on".
        Screen[name] = () => "[" + string.Join("|", dropdown.options.Select(o => o.text)) + "] #" + dropdown.value + (dropdown.interactable ? " on" : " off");
        return dropdown;
    }
}
