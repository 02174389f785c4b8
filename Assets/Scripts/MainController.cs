/*
 * Finds the scene's DeviceManager by object name and sends each EMG sample's eight channel values
 * to one chart and one bar per channel. It also wires the quit button.
 */
using SelneTor.MyoArmbandAPI.Armband;
using UnityEngine;
using UnityEngine.UI;

public class MainController : MonoBehaviour
{
    private DeviceManager _deviceManager;

    [SerializeField] private EmgChartController[] _emgCharts = new EmgChartController[8];
    [SerializeField] private EmgBarController[] _emgBars = new EmgBarController[8];

    [SerializeField] private Button buttonQuit;

    private void Awake()
    {
        _deviceManager = GameObject.Find("DeviceManager").GetComponent<DeviceManager>();
        _deviceManager.OnEmgDataReceived += _deviceManager_OnEmgDataReceived;

        buttonQuit.onClick.AddListener(() =>
        {
            Application.Quit();
        });
    }

    private void _deviceManager_OnEmgDataReceived(EmgDataSample[] dataSamples)
    {
        for(int i = 0; i < dataSamples.Length; i++)
        {
            for(int j = 0; j < 8; j++)
            {
                // Shifts the signed byte range -128..127 into 0..1, so 0 becomes 0.5, -128 becomes
                // 0 and 127 about 0.996. Both arrays need eight entries, one per channel.
                float val = (dataSamples[i].get()[j] + 128f) / 256f;

                _emgCharts[j].AddValue(val);
                _emgBars[j].AddValue(val);
            }
        }
    }
}
