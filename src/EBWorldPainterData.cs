using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The track's regions as painted in the editor: each an outline on the ground (x, z), a height and
/// the ids of the regions visible from it. Unpack builds the regions' bounds for culling.
/// </summary>
public class EBWorldPainterData : MonoBehaviour
{
    public struct Point
    {
        public float x;
        public float z;

        public Point(float x, float z)
        {
            this.x = x;
            this.z = z;
        }
    }

    [System.Serializable]
    public class Region
    {
        public int id;
        public Vector2[] outline = new Vector2[0];
        public float height;
        public int[] visibleIds = new int[0];
        public Bounds bounds;

        public bool SeesRegion(Region other)
        {
            return other.id == id || System.Array.IndexOf(visibleIds, other.id) >= 0;
        }

        // Even-odd test of the point against the outline.
        internal bool Contains(Point p)
        {
            bool inside = false;
            for (int i = 0, j = outline.Length - 1; i < outline.Length; j = i++)
            {
                Vector2 a = outline[i], b = outline[j];
                if ((a.y > p.z) != (b.y > p.z) && p.x < (b.x - a.x) * (p.z - a.y) / (b.y - a.y) + a.x)
                {
                    inside = !inside;
                }
            }
            return inside;
        }
    }

    public Region[] packedRegions = new Region[0];
    public List<Region> regions = new List<Region>();

    public void Unpack()
    {
        regions = new List<Region>(packedRegions);
        foreach (Region region in regions)
        {
            Vector3 min = new Vector3(float.MaxValue, 0f, float.MaxValue);
            Vector3 max = new Vector3(float.MinValue, region.height, float.MinValue);
            foreach (Vector2 v in region.outline)
            {
                min = Vector3.Min(min, new Vector3(v.x, 0f, v.y));
                max = Vector3.Max(max, new Vector3(v.x, region.height, v.y));
            }
            region.bounds = new Bounds((min + max) * 0.5f, max - min);
        }
    }

    public Region[] RegionsPointIsInside(Point p)
    {
        return regions.FindAll(r => r.Contains(p)).ToArray();
    }
}
