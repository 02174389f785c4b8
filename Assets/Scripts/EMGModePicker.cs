/*
 * Lets the user switch the connected armband between processed and raw EMG through a dropdown,
 * which is enabled only while the selected armband is connected. Connection-state events only set
 * a flag, and Update then recomputes the interactable state from the current selection.
 */
using SelneTor.MyoArmbandAPI.Armband;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EMGModePicker : MonoBehaviour
{
    [SerializeField] private DeviceManager _deviceManager;
    [SerializeField] private TMP_Dropdown _cmbMode;

    private bool _invalidInteractableState = false;

    private void Awake()
    {
        _deviceManager.OnConnectionStateChanged += _deviceManager_OnConnectionStateChanged;

        // 0: Emg Processed
        // 1: Emg Raw
        _cmbMode.onValueChanged.AddListener((int val) =>
        {
            // Changes are ignored unless the selected armband is connected. Any index other than 0
            // or 1 leaves the mode unchanged.
            if(_deviceManager.SelectedArmband != null && _deviceManager.SelectedArmband.ConnectionState == EConnectionState.Connected)
            {
                switch (val) {
                    case 0: _deviceManager.SelectedArmband.EmgMode = EEmgMode.EmgProcessed; break;
                    case 1: _deviceManager.SelectedArmband.EmgMode = EEmgMode.EmgRaw; break;
                }
            }
        });
    }

    private void Start()
    {
        // Starts disabled until a connection-state event lets Update enable it.
        _cmbMode.interactable = false;
    }

    private void Update()
    {
        if(_invalidInteractableState)
        {
            _cmbMode.interactable = _deviceManager.SelectedArmband != null && _deviceManager.SelectedArmband.ConnectionState == EConnectionState.Connected;
            _invalidInteractableState = false;
        }
    }

    private void _deviceManager_OnConnectionStateChanged(EConnectionState connectionState)
    {
        _invalidInteractableState = true;
    }
}
