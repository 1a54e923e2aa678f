/*
 * A point-charge source whose position and strength come from JSON. After parsing, it copies them
 * into the base Charge and then asks the engine to refresh its probes.
 */
using System;
using UnityEngine;

namespace Quadario.Vlab.ElectrofieldEngine
{
    public class PointChargeComponent : BaseElectricComponent
    {
        public PointChargeComponent()
        {
            Type = (int)ElectricType.PointCharge;
        }

        /// <summary>
        /// The field names must match the JSON keys X, Y, Z and Strength.
        /// </summary>
        class MetalBallProperty
        {
            public double X;
            public double Y;
            public double Z;
            public double Strength;
        }

        public override bool ChangeProperty(string json_property)
        {
            MetalBallProperty property = LitJson.JsonMapper.ToObject<MetalBallProperty>(json_property);
            if (property != null)
            {
                center.x = (float)property.X;
                center.y = (float)property.Y;
                center.z = (float)property.Z;
                // The input is scaled by 1e-12, so a value of 5 becomes a charge of 5e-12.
                strength = (float)property.Strength*0.000000000001f;

                // Charge is updated before the notification so that probes sample the new values.
                SetStaticCharges();

                //This Component Changed. Rrecalculate the Electro's magnitude.
                ElectricfieldEngine.Instance.NotifyElectricFieldChange();
                return true;
            }

            Debug.LogErrorFormat("PointChargeComponent <<<=== JsonProperty Format Error {0}", json_property);
            return false;
        }

        internal override bool SetStaticCharges()
        {
            Charge.Position = center;
            Charge.Strength = strength;
            return true;
        }

        Vector3 center;
        float strength;
    }
}
