/*
 * Records incoming EMG samples in memory and writes them to a CSV file chosen through the save
 * picker. It moves through three states. While idle, nothing is stored. While recording, samples
 * are appended and the timer label and indicator update each frame. Once recorded, the toggle
 * stays disabled until the data is saved or discarded, and either action clears the buffer and
 * returns to idle. The sample list is only read or changed inside a lock on itself.
 */
using System.Collections.Generic;
using System;
using SelneTor.MyoArmbandAPI.Armband;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.IO;

public class EMGRecorder : MonoBehaviour
{
    [SerializeField] private DeviceManager _deviceManager;

    [SerializeField] private Button buttonToggleRecording;
    [SerializeField] private TextMeshProUGUI labelToggleRecording;
    [SerializeField] private Button buttonSaveRecording;
    [SerializeField] private Button buttonDiscardRecording;

    [SerializeField] private Image imageRecording;
    [SerializeField] private TextMeshProUGUI labelRecordingTime;

    private bool _recording = false;
    private bool _recorded = false; // Prevent accidentally overwriting recording

    private readonly List<EMGRecord> _recordedData = new List<EMGRecord>();

    private float _flashCooldown = 0f;

    private void Awake()
    {
        buttonToggleRecording.onClick.AddListener(() =>
        {
            if(!_recording)
            {
                StartRecording();
                labelToggleRecording.text = "Stop Recording";
            } else
            {
                StopRecording();
                labelToggleRecording.text = "Start Recording";
                // Stopping disables the toggle and enables save and discard, so this recording
                // must be resolved before StartRecording will accept a new one.
                buttonToggleRecording.interactable = false;
                buttonSaveRecording.interactable = true;
                buttonDiscardRecording.interactable = true;
            }
        });

        buttonSaveRecording.onClick.AddListener(() =>
        {
            string fileName = "EMG_Recording_" + DateTime.Now.ToString("yyyyMMdd_HHmmss");
            CrossPlatformSavePicker.SaveFile(
                "Save EMG Recording",
                fileName,
                "csv",
                (stream) =>
                {
                    // A cancelled dialog yields null and leaves the buttons unchanged, so the user
                    // can try saving again or discard instead.
                    if (stream == null) return;
                    using (stream)
                    {
                        SaveRecording(stream);
                    }

                    buttonToggleRecording.interactable = true;
                    labelRecordingTime.text = getLabelText();
                    buttonDiscardRecording.interactable = false;
                    buttonSaveRecording.interactable = false;
                });
        });

        buttonDiscardRecording.onClick.AddListener(() =>
        {
            ResetRecording();
            buttonToggleRecording.interactable = true;
            labelRecordingTime.text = getLabelText();
            buttonDiscardRecording.interactable = false;
            buttonSaveRecording.interactable = false;
        });

        _deviceManager.OnEmgDataReceived += _deviceManager_OnEmgDataReceived;
        imageRecording.gameObject.SetActive(false);
    }

    private void Update()
    {
        if(_recording)
        {
            labelRecordingTime.text = getLabelText();

            // Toggles the indicator each time the 0.5-second cooldown runs out, so it blinks on
            // and off every half second while recording.
            if(_flashCooldown <= 0)
            {
                imageRecording.gameObject.SetActive(!imageRecording.gameObject.activeSelf);
                _flashCooldown = 0.5f;
            } else
            {
                _flashCooldown -= Time.deltaTime;
            }
        }
    }

    private void _deviceManager_OnEmgDataReceived(EmgDataSample[] dataSamples)
    {
        if (_recording)
        {
            AddSamples(dataSamples);
        }
    }

    private void StartRecording()
    {
        if (_recording || _recorded) return;
        _recording = true;
    }

    private void StopRecording()
    {
        if (!_recording) return;
        _recording = false;
        _recorded = true;
        imageRecording.gameObject.SetActive(false);
    }

    private void ResetRecording()
    {
        lock(_recordedData)
        {
            _recordedData.Clear();
            _recorded = false;
        }
    }

    private void SaveRecording(Stream os)
    {
        // Writes only from the recorded state. Each line holds the timestamp as hours, minutes,
        // seconds and milliseconds, followed by every channel value, separated by semicolons, e.g.
        // 14:02:07.125;-3;12;0;5;-1;7;2;-8.
        if (_recording || !_recorded) return;
        lock(_recordedData)
        {
            // Disposing the writer flushes the lines to the stream before the buffer is cleared
            // below.
            using (var sw = new StreamWriter(os))
            {
                foreach(EMGRecord record in _recordedData)
                {
                    string line = record.getTimestamp().ToString("HH:mm:ss.fff");
                    foreach(sbyte b in record.getData())
                    {
                        line += ";" + b;
                    }
                    sw.WriteLine(line);
                }
            }

            _recordedData.Clear();
            _recorded = false;
        }
    }

    public void AddSamples(EmgDataSample[] samples)
    {
        if (!_recording) return;

        // Every sample in one batch gets the same timestamp, taken when the batch arrives.
        DateTime now = DateTime.Now;

        lock(_recordedData)
        {
            foreach (EmgDataSample sample in samples)
            {
                EMGRecord record = new EMGRecord(now, sample.get());
                _recordedData.Add(record);
            }
        }
    }

    public string getLabelText()
    {
        lock(_recordedData)
        {
            if(_recording && _recordedData.Count > 0)
            {
                DateTime startTime = _recordedData[0].getTimestamp();
                DateTime lastTime = _recordedData[_recordedData.Count - 1].getTimestamp();

                // Elapsed time is the last timestamp minus the first, shown by its minutes and
                // seconds components, e.g. first 10:00:00.000 and last 10:01:05.500 with 900
                // records gives 01:05 (900).
                int minutes = (lastTime - startTime).Minutes;
                int seconds = (lastTime - startTime).Seconds;

                return minutes.ToString("00") + ":" + seconds.ToString("00") + " (" + _recordedData.Count.ToString() + ")";
            } else
            {
                return "00:00 (0)";
            }
        }
    }

    public class EMGRecord
    {
        private DateTime timestamp;
        private sbyte[] data;

        public EMGRecord(DateTime timestamp, sbyte[] data)
        {
            this.timestamp = timestamp;
            this.data = data;
        }

        public DateTime getTimestamp()
        {
            return this.timestamp;
        }

        public sbyte[] getData()
        {
            return this.data;
        }
    }
}
