/*
 * Serializable FMOD event reference paired with a prewarm count of at least one.
 */
using System;
using FMODUnity;
using UnityEngine;

namespace Mirarix
{
    [Serializable]
    public struct AudioEventPool
    {
        public EventReference Event;
        [InspectorName("Prewarm Count"), Min(1)] public int Capacity;
    }
}
