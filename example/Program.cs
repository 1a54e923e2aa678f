/*
 * Walks the engine's public calls on a two-charge dipole and prints each result. A probe
 * subscribes before any charge exists, so placing the charges and moving the probe show up as
 * reports. The program then queries fields, plain field lines and field lines with hair, and
 * finally destroys one charge.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Quadario.Vlab.ElectrofieldEngine;
using UnityEngine;

namespace ElectricfieldEngineExample
{
    /// <summary>
    /// Drives every job of the engine as the lab's game code does, printing what comes back
    /// </summary>
    class Program
    {
        /// <summary>
        /// Rounds to at most three decimals and drops trailing zeros, so (0.89876, 0, 0) prints as
        /// (0.899, 0, 0).
        /// </summary>
        static string Show(Vector3 v)
        {
            return string.Format("({0:0.###}, {1:0.###}, {2:0.###})", v.x, v.y, v.z);
        }

        static void Main()
        {
            ElectricfieldEngine engine = ElectricfieldEngine.Instance;

            ElectricProbeComponent probe = engine.CreateComponent<ElectricProbeComponent>();
            // Subscribed before the charges exist, so the reports caused by placing them are not
            // missed.
            probe.OnElectricChangedEvent += (id, field) => Console.WriteLine("probe {0} hears field {1} V/m", id, Show(field));

            PointChargeComponent positive = engine.CreateComponent<PointChargeComponent>();
            PointChargeComponent negative = engine.CreateComponent<PointChargeComponent>();
            // Charge JSON uses capital X, Y, Z and Strength in pC; this charge and the -100 pC one
            // below form a dipole on the x axis.
            Console.WriteLine("place +100 pC at (-1, 0, 0): {0}", positive.ChangeProperty("{\"X\":-1,\"Y\":0,\"Z\":0,\"Strength\":100}"));
            Console.WriteLine("place -100 pC at (1, 0, 0): {0}", negative.ChangeProperty("{\"X\":1,\"Y\":0,\"Z\":0,\"Strength\":-100}"));
            // A JSON null carries no values, so this is expected to print False and leave the
            // charge in place.
            Console.WriteLine("refused JSON: {0}", positive.ChangeProperty("null"));

            Console.WriteLine("move probe to (0, 1, 0) by ChangePosition");
            probe.ChangePosition(new Vector3(0, 1, 0));
            // Probe JSON uses lowercase x, y, z, unlike the charge's keys.
            Console.WriteLine("move probe to (0, 0.5, 0) by ChangeProperty: {0}", probe.ChangeProperty("{\"x\":0,\"y\":0.5,\"z\":0}"));

            Vector3 point = new Vector3(0, 0, 0);
            // Both charges are 1 m away and both push toward +x, so by Coulomb's law this is about
            // 2 × 100 × 0.008988 ≈ 1.798 V/m along x.
            Console.WriteLine("field at {0}: {1} V/m", Show(point), Show(engine.GetElectricField(point)));
            // The id passed here is left out of the sum, so only the positive charge's 0.899 V/m
            // remains.
            Console.WriteLine("field at {0} without the negative charge: {1} V/m", Show(point), Show(engine.GetElectricField(point, negative.Id)));

            var starts = new List<Vector3>();
            for (int i = 0; i < 4; i++)
            {
                // Four starts a quarter turn apart on a 0.1 m circle round the positive charge:
                // (-0.9, 0, 0), (-1, 0.1, 0), (-1.1, 0, 0) and (-1, -0.1, 0).
                float angle = i * Mathf.PI / 2;
                starts.Add(new Vector3(-1 + 0.1f * (float)Math.Cos(angle), 0.1f * (float)Math.Sin(angle), 0));
            }
            foreach (Vector3[] line in engine.GetElectroFieldLine(starts, 60, 0.05f))
            {
                Console.WriteLine("field line of {0} points from {1} to {2}", line.Length,
                    line.Length > 0 ? Show(line[0]) : "-", line.Length > 0 ? Show(line[line.Length - 1]) : "-");
            }

            var hair = new List<Vector3>();
            for (int i = 0; i < 70; i++)
            {
                // Seventy hair points, 0.02 apart from x = -0.8 to 0.58, just above the axis
                // between the charges.
                hair.Add(new Vector3(-0.8f + i * 0.02f, 0.05f, 0));
            }
            var done = new ManualResetEvent(false);
            List<Vector3[]> lines = engine.GetElectricFieldLineWithHair(starts, 60, 0.05f, hair, (start, end, pos, dir) =>
            {
                Console.WriteLine("hair {0}..{1}: first at {2} along {3}", start, end,
                    pos.Count > 0 ? Show(pos[0]) : "-", dir.Count > 0 ? Show(dir[0]) : "-");
                // Only the batch that ends at the last hair point releases the wait below.
                if (end == hair.Count)
                {
                    done.Set();
                }
            });
            Console.WriteLine("field lines with hair: {0} lines, waiting for the hair", lines.Count);
            // Waits at most five seconds for that batch, then goes on either way.
            done.WaitOne(5000);

            string negative_id = negative.Id;
            // C# evaluates arguments left to right, so the lookup runs after the destroy.
            Console.WriteLine("destroy {0}: {1}; found afterwards: {2}", negative_id,
                engine.DestroyComponent(negative_id), engine.GetComponentById(negative_id) != null);
        }
    }
}
