/*
 * Drives the scan and connect controls. Scan results arrive through DeviceManager events, are
 * filtered by device ID, turned into armband objects and listed in a dropdown whose first entry
 * means no selection. Choosing an entry sets DeviceManager.SelectedArmband, and the connect button
 * connects or disconnects that armband depending on its state. Update does the work that events
 * flag: it rebuilds the dropdown, re-enables scanning once the scan has finished, and relabels the
 * connect button when the selected armband's state changes.
 */
using SelneTor.MyoArmbandAPI.Armband;
using SelneTor.MyoArmbandAPI.Manager;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PanelDeviceScanner : MonoBehaviour
{
    [SerializeField] private DeviceManager _deviceManager;

    [SerializeField] private Button _btnScan;
    [SerializeField] private TextMeshProUGUI _labelScan;
    [SerializeField] private TMP_Dropdown _cmbDevices;
    [SerializeField] private Button _btnConnect;
    [SerializeField] private TextMeshProUGUI _labelConnect;

    private bool _invalidatedDeviceOptions = false;

    /// <summary>
    /// Keys run 0, 1, 2... in discovery order. Dropdown option i + 1 shows the device at key i,
    /// because option 0 is the none entry.
    /// </summary>
    private Dictionary<int, MyoArmband> _devices = new Dictionary<int, MyoArmband>();

    private EConnectionState _currentConnectionState;

    private bool _scanning = false;

    private void Awake()
    {
        _deviceManager.OnDeviceFound += DeviceManager_OnDeviceFound;
        _deviceManager.OnDeviceScanFinished += DeviceManager_OnDeviceScanFinished;

        _btnScan.onClick.AddListener(() =>
        {
            // Ignores clicks while a scan runs. Update re-enables the button after
            // OnDeviceScanFinished clears _scanning.
            if (!_btnScan.interactable) return;
            _deviceManager.StartScan();
            _btnScan.interactable = false;
            _scanning = true;
            _labelScan.text = "Scanning...";
        });

        _cmbDevices.onValueChanged.AddListener((int x) => OnDeviceSelectionChanged(_cmbDevices));

        RefreshDeviceOptions();

        _btnConnect.onClick.AddListener(() =>
        {
            // Only Disconnected and Connected act, and in any other state a click does nothing.
            // The button stays disabled until Update sees the state settle on Connected or
            // Disconnected.
            if(_deviceManager.SelectedArmband.ConnectionState == EConnectionState.Disconnected)
            {
                _labelConnect.text = "Connecting...";
                _btnConnect.interactable = false;
                _deviceManager.Connect();
            }
            else if(_deviceManager.SelectedArmband.ConnectionState == EConnectionState.Connected)
            {
                _labelConnect.text = "Disconnecting...";
                _btnConnect.interactable = false;
                _deviceManager.Disconnect();
            }
        });

        _btnConnect.interactable = false;
    }

    private void Update()
    {
        if(_invalidatedDeviceOptions)
        {
            RefreshDeviceOptions();
            _invalidatedDeviceOptions = false;
        }

        if(!_scanning && !_btnScan.interactable)
        {
            _btnScan.interactable = true;
            _labelScan.text = "Scan";
        }

        if(_deviceManager.SelectedArmband != null)
        {
            // Compares against the last state seen, so the label and button are only touched on an
            // actual change. Transitional states leave the button disabled.
            if(_deviceManager.SelectedArmband.ConnectionState != _currentConnectionState)
            {
                this._currentConnectionState = _deviceManager.SelectedArmband.ConnectionState;
                if(_currentConnectionState == EConnectionState.Connected)
                {
                    _labelConnect.text = "Disconnect";
                    _btnConnect.interactable = true;
                }
                else if(_currentConnectionState == EConnectionState.Disconnected)
                {
                    _labelConnect.text = "Connect";
                    _btnConnect.interactable = true;
                }
            }
        }
    }

    private void DeviceManager_OnDeviceScanFinished()
    {
        _scanning = false;
    }

    private void DeviceManager_OnDeviceFound(DeviceScanResult scanResult)
    {
        // Check if armband is already in list
        foreach(MyoArmband armband in _devices.Values)
        {
            if(armband.DeviceId.Equals(scanResult.DeviceId))
            {
                return;
            }
        }

        MyoArmband result = MyoArmbandManager.createArmband(scanResult);
        _devices.Add(_devices.Count, result);

        _invalidatedDeviceOptions = true;
    }

    private void OnDeviceSelectionChanged(TMP_Dropdown change)
    {
        Debug.Log("Change Value: " + change.value);
        // Subtracts one to skip the none entry. Option 0, or any index with no device, clears the
        // selection, and the SelectedArmband setter then also disconnects the previous armband.
        if(_devices.TryGetValue(change.value - 1, out MyoArmband selectedArmband))
        {
            
            _deviceManager.SelectedArmband = selectedArmband;
            _btnConnect.interactable = true;
            Debug.Log("Selected Armband " + selectedArmband.DeviceName);
        } else
        {
            _deviceManager.SelectedArmband = null;
            _btnConnect.interactable = false;
            Debug.Log("Selected nothing");
        }
    }

    private void RefreshDeviceOptions()
    {
        _cmbDevices.ClearOptions();
        _cmbDevices.options.Add(new TMP_Dropdown.OptionData("- None selected -"));
        for(int i = 0; i < _devices.Count; i++)
        {
            _cmbDevices.options.Add(new TMP_Dropdown.OptionData() { text = _devices[i].DeviceName });
        }

        // When nothing is selected and the none entry is showing, this moves the dropdown to the
        // first device. The value change fires onValueChanged, which selects that armband.
        if(_deviceManager.SelectedArmband == null && _cmbDevices.options.Count > 0 && _cmbDevices.value == 0)
        {
            _cmbDevices.value = 1;
        }

        _cmbDevices.RefreshShownValue();
    }
}
