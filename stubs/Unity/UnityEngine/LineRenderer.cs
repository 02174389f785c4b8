// Stand-in for Unity's LineRenderer: keeps the line's points for the host to show.
using System;

namespace UnityEngine
{
    public class LineRenderer : Component
    {
        private Vector3[] _positions = new Vector3[0];

        public int positionCount
        {
            get { return _positions.Length; }
            set { Array.Resize(ref _positions, value); }
        }

        public void SetPositions(Vector3[] positions)
        {
            Array.Copy(positions, _positions, Math.Min(positions.Length, _positions.Length));
        }

        public Vector3 GetPosition(int index)
        {
            return _positions[index];
        }
    }
}
