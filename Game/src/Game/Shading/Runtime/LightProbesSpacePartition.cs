using UnityEngine;
using System.Collections.Generic;

namespace Game.Shading.Runtime
{
    /// <summary>
    /// Finds the light probes near a point without testing every probe.
    /// </summary>
    public abstract class LightProbesSpacePartition
    {
        /// <summary>
        /// Adds to result the index of every probe within radius of center; false when none is.
        /// </summary>
        public abstract bool GetLightProbes(Vector3 center, float radius, ref List<int> result);
    }

    /// <summary>
    /// A voxel grid over the scene's light probe positions, each cell listing the probes in it.
    /// </summary>
    public class LightProbesSPVoxel : LightProbesSpacePartition
    {
        /// <summary>
        /// Empty until GenerateSP runs, so earlier queries find nothing.
        /// </summary>
        Vector3[] positions = new Vector3[0];
        Vector3 origin;
        float cellSize = 1;
        Dictionary<long, List<int>> cells = new Dictionary<long, List<int>>();

        /// <summary>
        /// Reads the positions from LightmapSettings.lightProbes; about one probe a cell.
        /// </summary>
        public void GenerateSP()
        {
            cells.Clear();
            positions = LightmapSettings.lightProbes.positions;
            if (positions.Length == 0)
            {
                return;
            }
            Vector3 min = positions[0], max = positions[0];
            foreach (Vector3 p in positions)
            {
                min = Vector3.Min(min, p);
                max = Vector3.Max(max, p);
            }
            Vector3 size = max - min;
            // Cells are cubic, sized from the largest axis of the probes' bounding box.
            float largest = Mathf.Max(size.x, Mathf.Max(size.y, size.z));
            origin = min;
            // Aims at about one probe per cell: 1000 probes spanning 50 units give ceil(cbrt 1000)
            // = 10 cells per axis, so cellSize 5. The 0.001 floor stops a zero size when all
            // probes coincide.
            cellSize = Mathf.Max(largest / Mathf.Max(1, (float)System.Math.Ceiling(System.Math.Pow(positions.Length, 1.0 / 3))), 0.001f);
            for (int i = 0; i < positions.Length; i++)
            {
                List<int> cell;
                long key = Key(Cell(positions[i]));
                if (!cells.TryGetValue(key, out cell))
                {
                    cells[key] = cell = new List<int>();
                }
                cell.Add(i);
            }
        }

        Vector3 Cell(Vector3 p)
        {
            Vector3 c = (p - origin) / cellSize;
            // Floor, not truncation, so points below origin map to negative cells.
            return new Vector3((float)System.Math.Floor(c.x), (float)System.Math.Floor(c.y), (float)System.Math.Floor(c.z));
        }

        static long Key(Vector3 cell)
        {
            // Mixes the three whole cell indices with factor 1000003 into one dictionary key.
            return ((long)cell.x * 1000003L + (long)cell.y) * 1000003L + (long)cell.z;
        }

        public override bool GetLightProbes(Vector3 center, float radius, ref List<int> result)
        {
            Vector3 extent = new Vector3(radius, radius, radius);
            Vector3 from = Cell(center - extent), to = Cell(center + extent);
            bool found = false;
            List<int> cell;
            // Visits every cell overlapping the query cube; the distance test below narrows it to
            // the sphere.
            for (float x = from.x; x <= to.x; x++)
                for (float y = from.y; y <= to.y; y++)
                    for (float z = from.z; z <= to.z; z++)
                    {
                        if (!cells.TryGetValue(Key(new Vector3(x, y, z)), out cell))
                        {
                            continue;
                        }
                        foreach (int i in cell)
                        {
                            // Inclusive, and compared squared to avoid a square root.
                            if ((positions[i] - center).sqrMagnitude <= radius * radius)
                            {
                                // Appends without clearing, so the caller must clear result
                                // between queries.
                                result.Add(i);
                                found = true;
                            }
                        }
                    }
            return found;
        }
    }
}
