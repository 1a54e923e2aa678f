/*
 * Holds a source's position and signed strength for the field calculations.
 */
using UnityEngine;

namespace Quadario.Vlab.ElectrofieldEngine
{
    class StaticCharge
    {
        public Vector3 Position { get; set; }

        public float Strength { get; set; }
    }
}
