/*
 * Central registry of field components, keyed by GUID, with probes also kept in their own list.
 * The field at a point is the sum of every component's field. Field lines are traced for each
 * start point on the thread pool and collected within a 500 ms wait. Hair points are then
 * projected onto the nearest line in a background job that reports in batches. A change to any
 * source (a property change or a destroy) triggers NotifyElectricFieldChange, which makes each
 * probe sample the field again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Quadario.Vlab.ElectrofieldEngine
{
    /// <summary>
    /// 兼容类
    /// </summary>
    public class ElectrofieldEngine : ElectricfieldEngine
    {
    }

    /// <summary>
    /// 电场管理器
    /// 用于集中计算
    /// </summary>
    public class ElectricfieldEngine : Singleton<ElectricfieldEngine>
    {
        /// <summary>
        /// 建立电场组件
        /// </summary>
        public T CreateComponent<T>() where T : BaseElectricComponent, new()
        {
            T comp = new T();
            string id = Guid.NewGuid().ToString();
            // For a probe, OnCreate adds it to the probes list before it enters components.
            comp.OnCreate(id);

            // Creation sends no notification; a new point charge has zero strength until
            // ChangeProperty, which does notify.
            components.Add(id, comp);
            return comp;
        }

        /// <summary>
        /// 摧毁电场组件
        /// </summary>
        public bool DestroyComponent(string id)
        {
            if (components.ContainsKey(id))
            {
                // OnDestroy runs first so that a probe unregisters itself. The notification comes
                // after removal, so the remaining probes drop the removed source's contribution.
                components[id].OnDestroy();
                components.Remove(id);
                NotifyElectricFieldChange();
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 通过Id查找组件
        /// </summary>
        public BaseElectricComponent GetComponentById(string id)
        {
            if (components.ContainsKey(id))
            {
                return components[id];
            }
            else
            {
                // An unknown id gives null.
                return null;
            }

        }

        /// <summary>
        /// 获取点的电场矢量
        /// </summary>
        public Vector3 GetElectricField(Vector3 pos)
        {
            return GetElectricField(pos, "");
        }

        /// <summary>
        /// 获取点的电场矢量，忽略Id= ignoreId 的场源
        /// </summary>
        public Vector3 GetElectricField(Vector3 pos, string ignoreId = "")
        {
            Vector3 re = Vector3.zero;

            // A null or empty ignoreId disables filtering, so every component counts.
            bool pass_check = string.IsNullOrEmpty(ignoreId);

            foreach (var i in components)
            {
                if (pass_check || i.Key != ignoreId)
                {
                    re += i.Value.GetElectricField(pos);
                }
            }

            return re;
        }

        /// <summary>
        /// 获取 多个起始点 对应的 多条场强线的顶点数据
        /// </summary>
        /// <param name="startPos">多个起始点</param>
        /// <param name="maxPoints">场强线最大点数</param>
        /// <param name="stepDistance">每次迭代距离</param>
        public List<Vector3[]> GetElectroFieldLine(List<Vector3> startPos,
            int maxPoints = 30, float stepDistance = 0.01f)
        {
            if (startPos.Count == 0)
            {
                // Empty input gives an empty list.
                return new List<Vector3[]>();
            }

            //存放计算结果
            List<Vector3[]> line_array = new List<Vector3[]>(startPos.Count);

            // A single calculator is shared by every concurrent trace, and its delegates read
            // components from worker threads.
            FieldLineCalc calc = new FieldLineCalc(
                GetElectricField, IsInternalElectricField, GetNearestPole);

            //存放回调
            List<Func<Vector3, int, float, Vector3[]>> callBackList = new List<Func<Vector3, int, float, Vector3[]>>(startPos.Count);
            //存放异步应答
            List<IAsyncResult> AsyncResults = new List<IAsyncResult>(startPos.Count);
            //存放Wait的句柄
            System.Threading.WaitHandle[] waitHandles = new System.Threading.WaitHandle[startPos.Count];

            for (int i = 0; i < startPos.Count; i++)
            {
                //遍历每一个起始点，并保存回调，Wait句柄
                Func<Vector3, int, float, Vector3[]> func = calc.GetFieldLine;
                callBackList.Add(func);
                
                // BeginInvoke queues each trace on the thread pool.
                IAsyncResult ar = func.BeginInvoke(startPos[i], maxPoints, stepDistance, null, null);
                AsyncResults.Add(ar);
                waitHandles[i] = ar.AsyncWaitHandle;
            }

            // If any trace is unfinished after 500 ms, no line is collected and the returned list
            // stays empty.
            if (System.Threading.WaitHandle.WaitAll(waitHandles, 500))
            {
                for (int i = 0; i < AsyncResults.Count; i++)
                {
                    // Results keep the order of startPos. Empty arrays from short or failed traces
                    // are kept, so index i still matches start point i.
                    line_array.Add(callBackList[i].EndInvoke(AsyncResults[i]));
                }
            }

            return line_array;
        }

        /// <summary>
        /// The lines are returned at once, while the hair projection runs in the background and
        /// calls callback from that job.
        /// </summary>
        public List<Vector3[]> GetElectricFieldLineWithHair(List<Vector3> startPos, int maxPoints, float stepDistance,List<Vector3> hair,
            Action<int, int, List<Vector3>, List<Vector3>> callback)
        {
            List<Vector3[]> line_array = GetElectroFieldLine(startPos, maxPoints, stepDistance);

            Action<List<Vector3[]>, List<Vector3>, Action<int, int, List<Vector3>, List<Vector3>>> AsyncFunc = HairJob;
            AsyncFunc.BeginInvoke(line_array, hair, callback, null, null);

            return line_array;
        }

        void HairJob(List<Vector3[]> lines, List<Vector3> hair,
            Action<int, int, List<Vector3>, List<Vector3>> callback)
        {
            //每50个点，计算一次，并回调
            int step = 50;
            int start = 0;
            int end;
            while (start < hair.Count)
            {
                end = start;
                List<Vector3> pos = new List<Vector3>(step);
                List<Vector3> dir = new List<Vector3>(step);

                while (end < start + step && end < hair.Count)
                {
                    Vector3 cur_pos = hair[end];
                    FindNearest(lines, cur_pos, out int line_index, out int point_index);

                    // When no line has any point, the hair point is skipped, so pos and dir can
                    // hold fewer entries than end minus start.
                    if (line_index >= 0 && point_index >= 0)
                    {
                        Vector3[] the_line = lines[line_index];
                        // The neighbours are clamped at the line ends, and the direction runs from
                        // the previous point to the next one.
                        int pre_index = point_index - 1 >= 0 ? point_index - 1 : point_index;
                        int next_index = point_index + 1 < the_line.Length ? point_index + 1 : point_index;

                        Vector3 p0 = the_line[pre_index];
                        Vector3 dir_v = (the_line[next_index] - p0).normalized;
                        // This projects the hair point onto the straight line through p0 along
                        // dir_v.
                        float d = Vector3.Dot(dir_v, cur_pos - p0);
                        pos.Add(p0 + dir_v * d);
                        dir.Add(dir_v);
                    }

                    end++;
                }
                callback(start, end, pos, dir);
                start = end;
            }
        }

        void FindNearest(List<Vector3[]> line_array, Vector3 position,
            out int line_index, out int point_index)
        {
            float distance = float.PositiveInfinity;
            line_index = -1;
            point_index = -1;

            for (int lineIndex = 0; lineIndex < line_array.Count; lineIndex++)
            {
                Vector3[] the_line = line_array[lineIndex];
                for (int pointIndex = 0; pointIndex < the_line.Length; pointIndex++)
                {
                    float dist = Vector3.Distance(the_line[pointIndex], position);
                    // The strict comparison keeps the first of several equally near points.
                    if (dist < distance)
                    {
                        distance = dist;
                        line_index = lineIndex;
                        point_index = pointIndex;
                    }
                }
            }
        }

        /// <summary>
        /// 判断点pos是否位于某个电荷处
        /// </summary>
        internal bool IsInternalElectricField(Vector3 pos)
        {
            foreach (var i in components)
            {
                // Rounding to 12 decimals treats strengths below 5e-13 as zero. With the point
                // charge's 1e-12 scale, an input of 0.4 therefore counts as uncharged.
                if (Math.Round(i.Value.Charge.Strength,12) != 0
                    &&
                    Vector3.Distance(i.Value.Charge.Position,pos)<0.01f)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 获取某点的最近电荷位置
        /// </summary>
        internal Vector3 GetNearestPole(Vector3 pos)
        {
            // The result stays positiveInfinity when no component is charged; FieldLineCalc relies
            // on this to give up.
            Vector3 nearest_pos = Vector3.positiveInfinity;
            float nearest_distance = float.MaxValue;

            foreach (var i in components)
            {
                if (Math.Round(i.Value.Charge.Strength, 12) != 0)
                {
                    Vector3 center = i.Value.Charge.Position;
                    float cur_distance = Vector3.Distance(center, pos);
                    if (cur_distance < nearest_distance)
                    {
                        nearest_distance = cur_distance;
                        nearest_pos = center;
                    }
                }
            }

            return nearest_pos;
        }

        internal void AddProbeComponent  (ElectricProbeComponent probe)
        {
            probes.Add(probe);
        }

        internal void RemoveProbeComponent(ElectricProbeComponent probe)
        {
            probes.Remove(probe);
        }

        internal void NotifyElectricFieldChange()
        {
            // Each probe samples the field again but raises its event only if its field moved.
            foreach (var i in probes)
            {
                i.UpdateElectricField();
            }
        }

        //所有的组件，cId为组件id，component 为对应的组件
        Dictionary<string, BaseElectricComponent> components = new Dictionary<string, BaseElectricComponent>();
        /// <summary>
        /// Probes are also in components when created through CreateComponent; this list only
        /// drives the refreshes.
        /// </summary>
        List<ElectricProbeComponent> probes = new List<ElectricProbeComponent>();
    }
}
