/*
 * Base type for field sources kept by the engine: each component holds a StaticCharge and derives
 * a Coulomb field from it. Subclasses fill Charge in SetStaticCharges and react to ChangeProperty,
 * while the engine calls OnCreate when it registers a component and OnDestroy before it removes
 * one.
 */
using UnityEngine;

namespace Quadario.Vlab.ElectrofieldEngine
{
    /// <summary>
    /// These values are stored as int in Type.
    /// </summary>
    enum ElectricType
    {
        PointCharge = 1,
        ElectricChargeProbe,
    }

    public abstract class BaseElectricComponent
    {
        /// <summary>
        /// 获取此组件的Id
        /// </summary>
        public string Id { get; internal set; }

        /// <summary>
        /// 电场组件的类型
        /// </summary>
        public int Type { get;internal set; }

        /// <summary>
        /// 创建的时候被调用
        /// </summary>
        /// <param name="id"></param>
        internal virtual void OnCreate(string id)
        {
            Id = id;
        }

        /// <summary>
        /// 当组件即将被销毁时被回调
        /// </summary>
        internal virtual void OnDestroy() { }

        /// <summary>
        /// 更改电场
        /// </summary>
        /// <param name="json_property"></param>
        /// <returns></returns>
        public virtual bool ChangeProperty(string json_property)
        {
            return false;
        }

        internal virtual bool SetStaticCharges() { return false; }

        /// <summary>
        /// 4·π·ε0, the denominator of Coulomb's law.
        /// </summary>
        protected const float PI_E0_4 = 4 * Mathf.PI * 8.85418781762E-12F;
        internal StaticCharge Charge = new StaticCharge();

        /// <summary>
        /// 获取此点电场矢量
        /// </summary>
        internal virtual Vector3 GetElectricField(Vector3 pos)
        {
            // A component with no charge, such as a probe, adds nothing to the summed field.
            if (Mathf.Approximately(Charge.Strength,0))
            {
                return Vector3.zero;
            }

            float sqr_dist = Vector3.SqrMagnitude(pos - Charge.Position);
            // Sources are cut off beyond a squared distance of 10, about 3.16 units.
            if (sqr_dist > 10)
            {
                return Vector3.zero;
            }

            // Sign times absolute value gives back the signed strength, so the magnitude is
            // q/(4πε0·r²). At the charge's own position this is 0/0 and the components are NaN.
            return Mathf.Sign(Charge.Strength) * (pos - Charge.Position).normalized *
                System.Math.Abs (Charge.Strength) / (PI_E0_4 * sqr_dist);
        }
    }
}
