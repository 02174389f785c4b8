/*
 * Shows one EMG channel as a bar whose height is the root mean square of the channel's recent
 * deviations from the midpoint.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class EmgBarController : MonoBehaviour
{
    [SerializeField] private RectTransform _innerBar;
    
    public int height = 100;
    public int rmsWindowSize = 20;

    private Queue<float> _values = new Queue<float>();

    private float _currentValue = 0;

    public void AddValue(float normalizedValue)
    {
        lock(_values)
        {
            // Maps the 0..1 input to its distance from the midpoint, scaled to 0..1 (0.5 gives 0,
            // 0 or 1 gives 1), and keeps at most rmsWindowSize values. For example, 0.5 and 1.0
            // give sqrt((0+1)/2) ≈ 0.71.
            _values.Enqueue(Mathf.Abs(normalizedValue - 0.5f) * 2);
            if (_values.Count > rmsWindowSize) _values.Dequeue();

            float result = 0;
            if(_values.Count > 0)
            {
                result = Mathf.Sqrt(_values.Sum(x => x * x) / _values.Count);
            }

            _currentValue = result;
        }
    }

    private void Update()
    {
        // Sets the top-edge offset to -(100 - value × height), e.g. 0.71 with height 100 gives
        // -29.
        _innerBar.offsetMax = new Vector2(_innerBar.offsetMax.x, (100 - _currentValue * height) * -1);
    }
}
