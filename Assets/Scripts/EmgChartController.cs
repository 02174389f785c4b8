/*
 * Draws a scrolling line chart of one EMG channel. AddValue appends scaled values to a queue
 * capped at maxValues and marks it dirty, and Update rebuilds the line renderer's points only when
 * that mark is set.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class EmgChartController : MonoBehaviour
{
    [SerializeField] private LineRenderer _lineRenderer;
    
    public float width = 400;
    public float height = 100;
    public int maxValues = 100;

    private Queue<float> _values;

    private bool _queueInvalidated = false;

    private void Start()
    {
        this._values = new Queue<float>();
        this._lineRenderer.positionCount = 0;
    }

    private void Update()
    {
        if(_queueInvalidated)
        {
            lock (_values)
            {
                Vector3[] positions = new Vector3[_values.Count];
                for (var x = 0; x < _values.Count; x++)
                {
                    // Points are spaced width / maxValues apart, starting at -width / 2. With 400
                    // and 100 that gives x = -200, -196, ..., 196 once the queue is full.
                    positions[x] = new Vector3((width / maxValues) * x - width / 2, _values.ElementAt(x));
                }
                _lineRenderer.positionCount = positions.Length;
                _lineRenderer.SetPositions(positions);
            }

            _queueInvalidated = false;
        }
    }

    public void AddValue(float normalizedValue)
    {
        lock(_values)
        {
            // Maps 0..1 to -height/2..height/2, so 0.5 lands on the centre line.
            _values.Enqueue(normalizedValue * height - height / 2);
            if (_values.Count > maxValues) _values.Dequeue();
        }

        _queueInvalidated = true;
    }
}
