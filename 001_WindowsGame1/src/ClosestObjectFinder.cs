/*
 * Finds the editable object that a ray hits first. The city's non-car editables are dealt
 * round-robin into partitions, currently one, and each partition is scanned on its own task. Each
 * task stores its nearest hit and distance in its own slot of closestPerThread, and after all
 * tasks finish the slot with the smallest distance wins. Vehicles are only checked through road
 * segments the ray hits.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WindowsGame1.CityXaml_1_0_7;
using WindowsGame1.Stats;

namespace WindowsGame1
{
    class ClosestObjectFinder
    {
        Tuple<Editable, float>[] closestPerThread;

        internal Editable GetClosestHoveredObject(City city, Ray ray, Performance perf)
        {
            if (city == null)
            {
                return null;
            }
            var partitions = createPartitions(
                city.EditableNonCarObjects,
                1
                );
            executePartitions(partitions, perf, ray);

            // A partition with no hit contributes (null, MaxValue), so null comes back when
            // nothing is hit. OrderBy is stable, so ties keep partition order.
            return closestPerThread.OrderBy(item => item.Item2).Select(item => item.Item1).FirstOrDefault();
        }

        private List<Editable>[] createPartitions(IEnumerable<Editable> allNonCarEditables, int partitionCount)
        {
            var partitions = new List<Editable>[partitionCount];
            var i = 0;
            for (var p = 0; p < partitions.Length; p++)
            {
                partitions[p] = new List<Editable>();
            }
            foreach (var s in allNonCarEditables)
            {
                partitions[i].Add(s);
                // With 3 partitions, items go 0, 1, 2, 0, 1 and so on, so partition sizes differ
                // by at most one.
                i = (i + 1) % partitions.Length;
            }
            return partitions;
        }

        private void executePartitions(List<Editable>[] parts, Performance perf, Ray ray)
        {
            var all_tasks = new List<Task>();

            closestPerThread = new Tuple<Editable, float>[parts.Length];
            for (var i = 0; i < parts.Length; i++)
            {
                // Each lambda captures its own copy of the index rather than the loop variable's
                // final value.
                var i_local = i;
                var task = Task.Factory.StartNew(() => { executePart(i_local, parts[i_local], perf, ray); });
                all_tasks.Add(task);
            }
            // Waits until every task is done, so closestPerThread is complete before it is
            // read; a task's exception is thrown here.
            Task.WaitAll(all_tasks.ToArray());
        }

        private void executePart(int thread, List<Editable> part, Performance perf, Ray ray)
        {

            perf?.RecordStopwatchEvent(Performance.TimedFunction.Update_GetClosestHovered, Performance.FunctionStartOrEnd.Start, thread);

            Editable closestThisThread = null;
            float minDist = float.MaxValue;
            foreach (var editable in part)
            {
                var hit = editable.HitTest(ray);
                if (hit != null)
                {
                    if (hit.Distance < minDist)
                    {
                        minDist = hit.Distance;
                        closestThisThread = editable;
                    }
                    // Vehicles are tested only when their road segment was hit. They compete with
                    // the road on distance through the shared minDist.
                    if (editable is RoadSeg)
                    {
                        var asRoadSeg = editable as RoadSeg;
                        foreach (var lane in asRoadSeg.LaneSegments)
                        {
                            foreach (var vehicle in lane.Queue)
                            {
                                vehicleHoverHelper(vehicle, ray, ref minDist, ref closestThisThread);
                            }
                            // From each following lane, only the last vehicle in its queue is
                            // tested.
                            foreach (var laneLastNext in lane.NextList)
                            {
                                if (laneLastNext.Queue.Count == 0) continue;
                                vehicleHoverHelper(laneLastNext.Queue.Last.Value, ray, ref minDist, ref closestThisThread);
                            }
                        }
                    }
                }
            }
            // Each task writes only its own index, so the array needs no lock.
            closestPerThread[thread] = new Tuple<Editable, float>(closestThisThread, minDist);

            perf?.RecordStopwatchEvent(Performance.TimedFunction.Update_GetClosestHovered, Performance.FunctionStartOrEnd.End, thread);
        }

        /// <summary>
        /// Updates the caller's running best through ref, so a vehicle replaces the current choice
        /// only when it is strictly closer.
        /// </summary>
        private void vehicleHoverHelper(Vehicle v, Ray ray, ref float minDist, ref Editable closestThisThread)
        {
            var hit = v.HitTest(ray);
            if (hit == null) return;

            if (hit.Distance < minDist)
            {
                minDist = hit.Distance;
                closestThisThread = v;
            }
        }
    }
}
