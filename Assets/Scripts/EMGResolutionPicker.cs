/*
 * Lets the user set the connected armband's EMG resolution from a dropdown, enabled only while the
 * selected armband is connected. Connection-state events set a flag that Update uses to recompute
 * the dropdown's interactable state.
 */
using SelneTor.MyoArmbandAPI.Armband;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EMGResolutionPicker : MonoBehaviour
{
    [SerializeField] private DeviceManager _deviceManager;
    [SerializeField] private TMP_Dropdown _cmbResolution;

    private bool _invalidInteractableState = false;

    private void Awake()
    {
        _deviceManager.OnConnectionStateChanged += _deviceManager_OnConnectionStateChanged;

        _cmbResolution.onValueChanged.AddListener((int val) =>
        {
            if(_deviceManager.SelectedArmband != null && _deviceManager.SelectedArmband.ConnectionState == EConnectionState.Connected)
            {
                // The option index is cast straight to EEmgResolution, so the dropdown's option
                // order must match the enum's numeric values.
                _deviceManager.SelectedArmband.EmgResolution = (EEmgResolution)val;
            }
        });
    }

    private void Start()
    {
        _cmbResolution.interactable = false;
    }

    private void Update()
    {
        if (_invalidInteractableState)
        {
            _cmbResolution.interactable = _deviceManager.SelectedArmband != null && _deviceManager.SelectedArmband.ConnectionState == EConnectionState.Connected;
            _invalidInteractableState = false;
        }
    }

    private void _deviceManager_OnConnectionStateChanged(EConnectionState connectionState)
    {
        _invalidInteractableState = true;
    }
}
