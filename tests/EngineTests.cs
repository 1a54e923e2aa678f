/*
 * Checks the engine through its shared singleton: component lifetime, placement by JSON, the
 * Coulomb sum with its distance cut-off and excluded id, probe change reports, field-line tracing
 * and hair projection in batches. Each component is made through Create so that Dispose destroys
 * it after the test. This keeps one test's charges out of the next test's fields, and tests run
 * one at a time for the same reason. Expected fields are written as multiples of k_pc, the field
 * of 1 pC at 1 m, about 0.008988 V/m.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Quadario.Vlab.ElectrofieldEngine;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ElectricfieldEngineTests
{
    /// <summary>
    /// Drives the engine as the lab's code does, through the singleton; each test destroys what it creates
    /// </summary>
    public class EngineTests : IDisposable
    {
        static ElectricfieldEngine Engine => ElectricfieldEngine.Instance;

        // field of 1 pC at 1 m, in V/m
        const float k_pc = 1E-12f / (4 * (float)Math.PI * 8.85418781762E-12F);

        /// <summary>
        /// xUnit builds a new instance for each test and disposes it afterwards, so this list holds
        /// one test's ids only.
        /// </summary>
        readonly List<string> created_ids = new List<string>();

        public void Dispose()
        {
            // Ids that a test already destroyed only make DestroyComponent return false, which is
            // ignored here.
            created_ids.ForEach(id => Engine.DestroyComponent(id));
        }

        T Create<T>() where T : BaseElectricComponent, new()
        {
            T comp = Engine.CreateComponent<T>();
            created_ids.Add(comp.Id);
            return comp;
        }

        PointChargeComponent Charge(float x, float y, float z, float strength)
        {
            PointChargeComponent charge = Create<PointChargeComponent>();
            // Doubled braces are literal braces in the interpolated string, so 100 pC at (1, 0, 0)
            // becomes {"X":1,"Y":0,"Z":0,"Strength":100}.
            Assert.True(charge.ChangeProperty(
                $"{{\"X\":{x},\"Y\":{y},\"Z\":{z},\"Strength\":{strength}}}"));
            return charge;
        }

        static void AssertNear(Vector3 expected, Vector3 actual, float tolerance)
        {
            // Compares by Euclidean distance, so the tolerance bounds the whole error vector
            // rather than each axis.
            Assert.True(Vector3.Distance(expected, actual) <= tolerance,
                $"expected ({expected.x}, {expected.y}, {expected.z}), got ({actual.x}, {actual.y}, {actual.z})");
        }

        [Fact]
        public void Components_are_created_found_and_destroyed()
        {
            PointChargeComponent charge = Create<PointChargeComponent>();
            ElectricProbeComponent probe = Create<ElectricProbeComponent>();

            Assert.NotEqual(charge.Id, probe.Id);
            Assert.Same(charge, Engine.GetComponentById(charge.Id));
            Assert.Same(probe, ElectrofieldEngine.Instance.GetComponentById(probe.Id));

            Assert.True(Engine.DestroyComponent(charge.Id));
            Assert.Null(Engine.GetComponentById(charge.Id));
            // A second destroy of the same id and an id that was never issued both report false.
            Assert.False(Engine.DestroyComponent(charge.Id));
            Assert.False(Engine.DestroyComponent("unknown"));
        }

        [Fact]
        public void Point_charge_is_placed_by_json_and_updates_probes()
        {
            ElectricProbeComponent probe = Create<ElectricProbeComponent>();
            var heard = new List<Vector3>();
            probe.OnElectricChangedEvent += (id, field) => heard.Add(field);
            // No charge exists yet, so the field stays zero; the single report asserted below
            // means this move is expected to report nothing.
            probe.ChangePosition(new Vector3(1, 1, 0));

            // 100 pC placed 1 m straight below the probe gives 100 k_pc along +y.
            Charge(1, 0, 0, 100);

            Assert.Single(heard);
            AssertNear(new Vector3(0, 100 * k_pc, 0), heard[0], 1E-04f);
        }

        [Fact]
        public void Unusable_json_is_refused_and_changes_nothing()
        {
            PointChargeComponent charge = Charge(1, 0, 0, 100);
            ElectricProbeComponent probe = Create<ElectricProbeComponent>();
            probe.ChangePosition(new Vector3(2, 0, 0));
            int heard = 0;
            probe.OnElectricChangedEvent += (id, field) => heard++;

            // After both refusals, the probe must have heard nothing, and the field at (2, 0, 0)
            // must still be 100 k_pc along +x.
            Assert.False(charge.ChangeProperty("null"));
            Assert.False(probe.ChangeProperty("{\"x\":"));

            Assert.Equal(0, heard);
            AssertNear(new Vector3(100 * k_pc, 0, 0), Engine.GetElectricField(new Vector3(2, 0, 0)), 1E-04f);
        }

        [Fact]
        public void Field_is_the_sum_of_coulomb_fields_within_the_cutoff()
        {
            PointChargeComponent positive = Charge(0, 0, 0, 40);
            // At (2, -3, 0) the negative charge is 3 m away and the positive one √13 ≈ 3.61 m
            // away, so the cut-off must fall between these distances.
            Charge(2, 0, 0, -10);

            // 40 pC at 1 m pushes +x; -10 pC at 1 m pulls +x
            AssertNear(new Vector3(50 * k_pc, 0, 0), Engine.GetElectricField(new Vector3(1, 0, 0)), 1E-04f);
            // the negative charge at 3 m pulls +y, the positive one is past the cut-off
            AssertNear(new Vector3(0, 10 * k_pc / 9, 0), Engine.GetElectricField(new Vector3(2, -3, 0)), 1E-04f);

            // With the 40 pC charge left out by id, only the -10 pC charge's pull of 10 k_pc
            // remains.
            AssertNear(new Vector3(10 * k_pc, 0, 0), Engine.GetElectricField(new Vector3(1, 0, 0), positive.Id), 1E-04f);
        }

        [Fact]
        public void Probe_moves_and_reports_each_change_of_its_field()
        {
            PointChargeComponent charge = Charge(0, 0, 0, 100);
            ElectricProbeComponent probe = Create<ElectricProbeComponent>();
            var heard = new List<KeyValuePair<string, Vector3>>();
            probe.OnElectricChangedEvent += (id, field) => heard.Add(new KeyValuePair<string, Vector3>(id, field));

            probe.ChangePosition(new Vector3(1, 0, 0));
            // The repeated move leaves the field unchanged and must add no report. The three
            // reports are 100 k_pc along +x, then 100/4 = 25 k_pc along -y at 2 m below, then zero
            // once the charge is gone.
            probe.ChangePosition(new Vector3(1, 0, 0));
            Assert.True(probe.ChangeProperty("{\"x\":0,\"y\":-2,\"z\":0}"));
            Engine.DestroyComponent(charge.Id);

            Assert.Equal(3, heard.Count);
            Assert.Equal(probe.Id, heard[0].Key);
            AssertNear(new Vector3(100 * k_pc, 0, 0), heard[0].Value, 1E-04f);
            AssertNear(new Vector3(0, -25 * k_pc, 0), heard[1].Value, 1E-04f);
            AssertNear(Vector3.zero, heard[2].Value, 1E-04f);

            // Once the probe is destroyed, its handler must hear nothing, even when a new charge
            // would change its field.
            Engine.DestroyComponent(probe.Id);
            Charge(0, -1, 0, 100);
            Assert.Equal(3, heard.Count);
        }

        [Fact]
        public void Field_lines_start_at_the_positive_charge_and_follow_the_field()
        {
            var starts = new List<Vector3> { new Vector3(0.1f, 0, 0), new Vector3(0, 0.1f, 0) };
            // With no charge there is nothing to trace, so each requested line comes back empty.
            Assert.All(Engine.GetElectroFieldLine(starts, 30, 0.05f), Assert.Empty);

            Charge(0, 0, 0, 100);
            // No starts gives no lines at all, not empty ones.
            Assert.Empty(Engine.GetElectroFieldLine(new List<Vector3>(), 30, 0.05f));

            List<Vector3[]> lines = Engine.GetElectroFieldLine(starts, 30, 0.05f);

            Assert.Equal(2, lines.Count);
            for (int i = 0; i < lines.Count; i++)
            {
                Vector3[] line = lines[i];
                Assert.InRange(line.Length, 5, 30);
                // The first point lies nearer the charge than the 0.1 m start, so the line also
                // runs back toward the charge and the start appears later in it.
                Assert.True(line[0].magnitude < 0.1f);
                Assert.Contains(starts[i], line);
                for (int p = 1; p < line.Length; p++)
                {
                    Vector3 step = line[p] - line[p - 1];
                    // A cosine above 0.99 keeps each step within about 8 degrees of the field at
                    // the point it leaves.
                    Assert.True(Vector3.Dot(step.normalized, Engine.GetElectricField(line[p - 1]).normalized) > 0.99f);
                }
            }
        }

        [Fact]
        public void Hair_comes_back_in_fifties_projected_onto_the_nearest_line()
        {
            Charge(0, 0, 0, 100);
            var starts = new List<Vector3> { new Vector3(0.1f, 0, 0), new Vector3(0, 0.1f, 0) };
            var hair = new List<Vector3>();
            for (int i = 0; i < 60; i++)
            {
                // Sixty points from x = 0.2 to 0.495, slightly off the x axis, so the nearest line
                // is the one that leaves along +x.
                hair.Add(new Vector3(0.2f + i * 0.005f, 0.02f, -0.01f));
            }
            var calls = new List<int[]>();
            var positions = new List<Vector3>();
            var directions = new List<Vector3>();
            var done = new ManualResetEvent(false);

            List<Vector3[]> lines = Engine.GetElectricFieldLineWithHair(starts, 30, 0.05f, hair, (start, end, pos, dir) =>
            {
                calls.Add(new[] { start, end });
                positions.AddRange(pos);
                directions.AddRange(dir);
                if (end == hair.Count)
                {
                    done.Set();
                }
            });

            Assert.Equal(2, lines.Count);
            // The hair may come after the call returns, so the test waits up to five seconds for
            // the batch that ends at the last point.
            Assert.True(done.WaitOne(5000));
            // The sixty points come back as a batch of 50, then the remaining 10, in order.
            Assert.Equal(new[] { new[] { 0, 50 }, new[] { 50, 60 } }, calls);
            Assert.Equal(60, positions.Count);
            for (int i = 0; i < 60; i++)
            {
                // Projecting onto the line along the x axis drops y and z, so (0.2, 0.02, -0.01)
                // lands on (0.2, 0, 0) with direction +x.
                AssertNear(new Vector3(hair[i].x, 0, 0), positions[i], 1E-04f);
                AssertNear(new Vector3(1, 0, 0), directions[i], 1E-04f);
            }
        }
    }
}
