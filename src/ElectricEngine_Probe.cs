/*
 * A measuring point that registers with the engine on creation and unregisters on destruction.
 * Whenever its position changes, or the engine reports a field change, it samples the total field
 * at its position and raises OnElectricChangedEvent with its Id and the new vector, but only when
 * the field moved noticeably.
 */
using System;
using UnityEngine;

namespace Quadario.Vlab.ElectrofieldEngine
{
    public class ElectricProbeComponent : BaseElectricComponent
    {
        /// <summary>
        /// The handlers receive the probe Id and the field vector.
        /// </summary>
        public event Action<string, Vector3> OnElectricChangedEvent;

        public ElectricProbeComponent()
        {
            Type = (int)ElectricType.ElectricChargeProbe;
        }

        /// <summary>
        /// This holds the last reported field; the first report fires only if the field differs
        /// from zero beyond the threshold.
        /// </summary>
        Vector3 prev_field = Vector3.zero;
        Vector3 position = Vector3.zero;

        internal void UpdateElectricField()
        {
            // The probe's own charge stays zero, so it adds nothing to this sum.
            Vector3 cur_field = ElectricfieldEngine.Instance.GetElectricField(position);
            // A squared threshold of 0.0001 means the change vector must be longer than 0.01
            // before an event fires.
            if ((cur_field - prev_field).sqrMagnitude > 0.0001f)
            {
                prev_field = cur_field;
                OnElectricChangedEvent?.Invoke(Id, cur_field);
            }
        }

        internal override void OnCreate(string id)
        {
            base.OnCreate(id);
            ElectricfieldEngine.Instance.AddProbeComponent(this);
        }

        internal override void OnDestroy()
        {
            base.OnDestroy();
            ElectricfieldEngine.Instance.RemoveProbeComponent(this);
        }

        public void ChangePosition(Vector3 pos)
        {
            position = pos;
            UpdateElectricField();
        }

        /// <summary>
        /// The JSON keys here are lowercase x, y and z.
        /// </summary>
        class ProbeData
        {
            public double x;
            public double y;
            public double z;
        }

        public override bool ChangeProperty(string json_property)
        {
            try
            {
                ProbeData data = LitJson.JsonMapper.ToObject<ProbeData>(json_property);

                if (data != null)
                {
                    position.x = (float)data.x;
                    position.y = (float)data.y;
                    position.z = (float)data.z;
                    UpdateElectricField();
                    return true;
                }
            }
            catch (Exception e)
            {
                // A parse failure is logged with its stack trace, and the method falls through to
                // return false.
                Debug.LogErrorFormat("ElectricProbeComponent ChangeProperty Json Parse Error , trace = {0}", e.StackTrace);
            }

            return false;
        }
    }
}
