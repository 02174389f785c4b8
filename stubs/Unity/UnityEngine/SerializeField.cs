// Stand-in for Unity's SerializeField: marks the fields that the scene sets.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }
}
