/*
 * Shows the selected armband's name, connection state, battery level and ID, or dashes when there
 * is none or it is disconnected. Connection and battery events only set a flag, and Update redraws
 * in the frame after one is set. While the armband is connected, Update also requests a battery
 * reading every 30 seconds. The result arrives through OnBatteryLevelUpdated and triggers a
 * redraw.
 */
using SelneTor.MyoArmbandAPI.Armband;
using TMPro;
using UnityEngine;

public class PanelDeviceManager : MonoBehaviour
{
    [SerializeField] private DeviceManager _deviceManager;

    [SerializeField] private TextMeshProUGUI txtName;
    [SerializeField] private TextMeshProUGUI txtState;
    [SerializeField] private TextMeshProUGUI txtBattery;
    [SerializeField] private TextMeshProUGUI txtMac;

    private bool _invalidDisplayState = false;

    private float _updateBatteryLevelCooldown = 0f;

    private void Awake()
    {
        _deviceManager.OnConnectionStateChanged += _deviceManager_OnConnectionStateChanged;
        _deviceManager.OnBatteryLevelUpdated += _deviceManager_OnBatteryLevelUpdated;
    }

    private void _deviceManager_OnBatteryLevelUpdated(int batteryLevel)
    {
        _invalidDisplayState = true;
    }

    private void Start()
    {
        RefreshDisplay();
    }

    private void Update()
    {
        if (_deviceManager.SelectedArmband != null && _deviceManager.SelectedArmband.ConnectionState == EConnectionState.Connected)
        {
            // The cooldown counts down by frame time. At zero a reading is requested and the timer
            // restarts at 30 seconds.
            if (_updateBatteryLevelCooldown <= 0)
            {
                _deviceManager.SelectedArmband.UpdateBatteryLevel();
                _updateBatteryLevelCooldown = 30f;
            } else
            {
                _updateBatteryLevelCooldown -= Time.deltaTime;
            }
        }

        if(_invalidDisplayState)
        {
            RefreshDisplay();
            _invalidDisplayState = false;
        }
    }

    private void _deviceManager_OnConnectionStateChanged(EConnectionState connectionState)
    {
        if(connectionState == EConnectionState.Connecting)
        {
            // Resetting the cooldown while connecting makes the first battery request go out in
            // the first frame the armband reports Connected.
            _updateBatteryLevelCooldown = 0f;
        }

        _invalidDisplayState = true;
    }

    private void RefreshDisplay()
    {
        if(_deviceManager.SelectedArmband == null || _deviceManager.SelectedArmband.ConnectionState == EConnectionState.Disconnected)
        {
            txtName.text = "-";
            txtState.text = "-";
            txtBattery.text = "-";
            txtMac.text = "-";
        } else
        {
            txtName.text = _deviceManager.SelectedArmband.DeviceName;
            txtState.text = _deviceManager.SelectedArmband.ConnectionState.ToString();
            txtBattery.text = _deviceManager.SelectedArmband.BatteryLevel.ToString() + "%";
            txtMac.text = _deviceManager.SelectedArmband.DeviceId;
        }
    }
}
