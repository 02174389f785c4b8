/*
 * Wraps the armband library for the scene. It starts the library, runs device scans and relays
 * their results, and owns which armband is selected and which one is connected. UI components call
 * StartScan, set SelectedArmband and call Connect or Disconnect. They then listen to this class's
 * events, which forward the connected armband's battery, connection-state and EMG callbacks.
 * Changing the selection or quitting the application first disconnects the current armband.
 */
using SelneTor.MyoArmbandAPI.Armband;
using SelneTor.MyoArmbandAPI.Manager;
using SelneTor.MyoArmbandAPI.MacOS;
using System;
using UnityEngine;

public class DeviceManager : MonoBehaviour
{
    private MyoArmband _selectedArmband;
    /// <summary>
    /// Kept apart from the selection so the Disconnected callback unsubscribes from the armband
    /// that was actually connected, even if SelectArmband has already replaced _selectedArmband by
    /// the time that callback arrives.
    /// </summary>
    private MyoArmband _connectedArmband;

    public event Action<DeviceScanResult> OnDeviceFound;
    public event Action OnDeviceScanFinished;

    public event Action<EConnectionState> OnConnectionStateChanged;
    public event Action<int> OnBatteryLevelUpdated;
    public event Action<EmgDataSample[]> OnEmgDataReceived;

    public MyoArmband SelectedArmband
    {
        get
        {
            return this._selectedArmband;
        }
        set
        {
            SelectArmband(value);
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        // The manager must be initialized before StartScan or any armband is created. Hooking
        // quitting makes ShutDown disconnect the armband and shut the library down when the
        // application closes.
        MyoArmbandManager.initialize(new MacOSAdapter());

        Application.quitting += ShutDown;
    }

    public void StartScan()
    {
        MyoArmbandManager.scanForDevices(
            10,
            (scanResult) =>
            {
                OnDeviceFound?.Invoke(scanResult);
            },
            () =>
            {
                OnDeviceScanFinished?.Invoke();
            });
    }

    public void Connect()
    {
        // With nothing selected this does nothing. The handlers subscribed here are removed again
        // in connectionStateChangedCallback once the armband reports Disconnected.
        if (_selectedArmband != null)
        {
            _connectedArmband = _selectedArmband;
            _selectedArmband.OnBatteryLevelUpdated += _selectedArmband_OnBatteryLevelUpdated;
            _selectedArmband.OnConnectionStateChanged += connectionStateChangedCallback;
            _selectedArmband.OnEmgDataReceived += emgDataReceived;
            _selectedArmband.OnClassifierEventReceived += classifierEventReceived;

            _selectedArmband.Connect();
        }
    }
    private void _selectedArmband_OnBatteryLevelUpdated(int batteryLevel)
    {
        OnBatteryLevelUpdated?.Invoke(batteryLevel);
    }

    public void Disconnect()
    {
        // Streaming is turned off and deep sleep requested before Disconnect so both settings are
        // issued while the armband is still linked.
        if (_selectedArmband != null)
        {
            // Disable streams
            _selectedArmband.EmgMode = EEmgMode.Off;

            // Set back to deep sleep mode
            _selectedArmband.SetSleepMode(ESleepMode.Deep);

            _selectedArmband.Disconnect();
        }
    }

    private void ShutDown()
    {
        Debug.Log("Shutting down...");

        Disconnect();

        MyoArmbandManager.shutDown();
    }

    private void SelectArmband(MyoArmband armband)
    {
        // Disconnecting first means switching the dropdown to another device, or to none, drops
        // the previous armband's connection.
        Disconnect();
        _selectedArmband = armband;
    }

    private void connectionStateChangedCallback(EConnectionState connectionState)
    {
        Debug.Log("Connection State: " + connectionState.ToString());

        // On Disconnected every handler added in Connect is removed. On Connected the armband is
        // set to normal sleep, processed EMG and 8-bit resolution, which the mode and resolution
        // dropdowns can change later. Other states are only forwarded.
        if(connectionState == EConnectionState.Disconnected)
        {
            _connectedArmband.OnBatteryLevelUpdated -= _selectedArmband_OnBatteryLevelUpdated;
            _connectedArmband.OnConnectionStateChanged -= connectionStateChangedCallback;
            _connectedArmband.OnEmgDataReceived -= emgDataReceived;
            _connectedArmband.OnClassifierEventReceived -= classifierEventReceived;
        } else if(connectionState == EConnectionState.Connected)
        {
            // Set to normal sleep mode
            _connectedArmband.SetSleepMode(ESleepMode.Normal);

            // EMG-processed signal filtered + rectified + envelope (fastest rate: 200 Hz)
            _connectedArmband.EmgMode = EEmgMode.EmgProcessed;

            // 8-Bit resolution
            _connectedArmband.EmgResolution = EEmgResolution.Bit8;
        }

        Debug.Log("Notify on connection state changed listeners...");

        OnConnectionStateChanged?.Invoke(connectionState);
    }

    private void emgDataReceived(EmgDataSample[] samples)
    {
        OnEmgDataReceived?.Invoke(samples);
    }

    private void classifierEventReceived(ClassifierEvent evt)
    {
        var type = evt.EventType;
    }
}
