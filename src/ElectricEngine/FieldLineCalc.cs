/*
 * Traces one field line through a point by stepping along the normalized field with a midpoint
 * step, first with the field and then against it. The field and nearest-charge lookups come in as
 * delegates, so the class holds no charge data itself. Forward points are appended and backward
 * points are prepended, so the result runs in order from the backward end to the forward end.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Quadario.Vlab.ElectrofieldEngine
{
    class FieldLineCalc
    {
        public FieldLineCalc(Func<Vector3, Vector3> fGetFieldVector, Func<Vector3, bool> fIsInternalField, Func<Vector3,Vector3> fGetNearestPole)
        {
            funcGetFieldVector = fGetFieldVector;
            funcGetNearestPole = fGetNearestPole;
        }

        public Vector3[] GetFieldLine(Vector3 start_pos,int maxSegmentCount,float stepDistance)
        {
            // A non-positive count gives an empty line.
            if (maxSegmentCount <= 0)
            {
                return new Vector3[0];
            }

            Vector3 pole_pos = funcGetNearestPole(start_pos);
            // The nearest-pole lookup yields an infinite vector when no charged source exists, so
            // there is nothing to trace.
            if (float.IsInfinity(pole_pos.magnitude))
            {
                return new Vector3[0];
            }

            float step_distance = stepDistance;
            // Each direction gets half the budget, so 30 gives 15 steps per side.
            int half_count = maxSegmentCount / 2;
            //起始点到最近的电荷的距离
            float dis = Vector3.Distance(start_pos, pole_pos);

            // The step is widened so that half the steps can reach the nearest charge. For
            // example, a distance of 0.3 over 15 steps gives 0.02, which replaces a step of 0.01.
            if (dis / half_count > step_distance)
            {
                step_distance = dis / half_count;
            }

            List<Vector3> re = new List<Vector3>(maxSegmentCount);
            re.Add(start_pos);

            // dir is 1 and then -1: the first pass follows the field and the second goes against
            // it.
            for (int dir = 1; dir > -2; dir -= 2)
            {
                //开始迭代一条计算线
                Vector3 calc_pos = start_pos;
                bool is_loop = true;
                int point_index = 0;
                while (is_loop && point_index < half_count)
                {
                    Vector3 field_vector = funcGetFieldVector(calc_pos);
                    float fm = field_vector.magnitude;
                    //中值法，解决精度问题
                    float dx = dir * field_vector.x / fm * step_distance / 2;
                    float dy = dir * field_vector.y / fm * step_distance / 2;
                    float dz = dir * field_vector.z / fm * step_distance / 2;

                    Vector3 mid_pos = new Vector3(calc_pos.x + dx, calc_pos.y + dy, calc_pos.z + dz);

                    //isNaN 
                    if (float.IsNaN(mid_pos.x) || float.IsNaN(mid_pos.y) || float.IsNaN(mid_pos.z))
                    {
                        break;
                    }
                    field_vector = funcGetFieldVector(mid_pos);
                    fm = field_vector.magnitude;
                    dx = dir * field_vector.x / fm * step_distance;
                    dy = dir * field_vector.y / fm * step_distance;
                    dz = dir * field_vector.z / fm * step_distance;

                    Vector3 next_pos = new Vector3(calc_pos.x + dx, calc_pos.y + dy, calc_pos.z + dz);
                    if (float.IsNaN(next_pos.x) || float.IsNaN(next_pos.y) || float.IsNaN(next_pos.z))
                    {
                        break;
                    }

                    // Prepending the backward points keeps the whole array ordered along the line.
                    if (dir > 0)
                    {
                        re.Add(next_pos);
                    }
                    else
                    {
                        re.Insert(0, next_pos);
                    }

                    point_index++;
                    Vector3 nearest_pos = funcGetNearestPole(next_pos);
                    // The pass stops once it is within 1.5 steps of a charge, because the line
                    // ends there.
                    if (Vector3.Distance(next_pos, nearest_pos) < step_distance * 1.5f)
                    {
                        is_loop = false;
                    }

                    calc_pos = next_pos;
                }
            }

            // Lines with fewer than 5 points, meaning the start point plus under four steps, are
            // discarded as empty.
            if (re.Count < 5)
            {
                return new Vector3[0];
            }
            return re.ToArray();
        }

        readonly Func<Vector3, Vector3> funcGetFieldVector;
        readonly Func<Vector3, Vector3> funcGetNearestPole;
    }
}
