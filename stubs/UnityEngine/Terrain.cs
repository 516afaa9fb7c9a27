// Stand-in for the Unity engine API (not Unity's code): terrain heightmaps, splat maps and the terrain-only Physics.Linecast.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class TerrainLayer : Object
    {
        public Texture2D diffuseTexture { get; set; }
        public Texture2D normalMapTexture { get; set; }
        public Vector2 tileSize { get; set; } = Vector2.one;
    }

    public class TerrainData : Object
    {
        int heightRes = 33;
        float[,] heights = new float[33, 33];
        int alphaRes = 512;
        float[,,] alphamaps;
        TerrainLayer[] layers = new TerrainLayer[0];

        public Vector3 size { get; set; } = new Vector3(1000f, 600f, 1000f);

        public int heightmapResolution
        {
            get => heightRes;
            set
            {
                // Any value of 2 or more is kept as given, while Unity rounds the resolution to a
                // power of two plus one. A change of value replaces the heights with a new
                // all-zero grid.
                int res = Math.Max(2, value);
                if (res == heightRes) return;
                heightRes = res;
                heights = new float[res, res];
            }
        }

        // heights[row (z), column (x)], values 0..1.
        public void SetHeights(int xBase, int yBase, float[,] values)
        {
            int rows = values.GetLength(0), cols = values.GetLength(1);
            if (xBase < 0 || yBase < 0 || xBase + cols > heightRes || yBase + rows > heightRes)
                throw new ArgumentException("TerrainData.SetHeights: the region is outside the heightmap");
            for (int y = 0; y < rows; y++)
                for (int x = 0; x < cols; x++)
                    heights[yBase + y, xBase + x] = Mathf.Clamp01(values[y, x]);
        }

        public float[,] GetHeights(int xBase, int yBase, int width, int height)
        {
            if (xBase < 0 || yBase < 0 || width < 0 || height < 0 || xBase + width > heightRes || yBase + height > heightRes)
                throw new ArgumentException("TerrainData.GetHeights: the region is outside the heightmap");
            var result = new float[height, width];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    result[y, x] = heights[yBase + y, xBase + x];
            return result;
        }

        internal float Interpolate(float u, float v)
        {
            float fx = Mathf.Clamp01(u) * (heightRes - 1), fz = Mathf.Clamp01(v) * (heightRes - 1);
            int x0 = Math.Min((int)fx, heightRes - 2), z0 = Math.Min((int)fz, heightRes - 2);
            float tx = fx - x0, tz = fz - z0;
            float a = heights[z0, x0] + (heights[z0, x0 + 1] - heights[z0, x0]) * tx;
            float b = heights[z0 + 1, x0] + (heights[z0 + 1, x0 + 1] - heights[z0 + 1, x0]) * tx;
            return (a + (b - a) * tz) * size.y;
        }

        public int alphamapResolution
        {
            get => alphaRes;
            set
            {
                int res = Math.Max(1, value);
                if (res != alphaRes) alphamaps = null;
                alphaRes = res;
            }
        }

        public int alphamapLayers => layers.Length;

        public TerrainLayer[] terrainLayers
        {
            get => (TerrainLayer[])layers.Clone();
            set
            {
                var next = value == null ? new TerrainLayer[0] : (TerrainLayer[])value.Clone();
                if (next.Length != layers.Length) alphamaps = null;
                layers = next;
            }
        }

        float[,,] Maps() => alphamaps ??= new float[alphaRes, alphaRes, layers.Length];

        // maps[row (z), column (x), layer].
        public void SetAlphamaps(int x, int y, float[,,] map)
        {
            int rows = map.GetLength(0), cols = map.GetLength(1), n = map.GetLength(2);
            if (n != alphamapLayers)
                throw new ArgumentException("TerrainData.SetAlphamaps: the map has " + n + " layers, the terrain " + alphamapLayers);
            if (x < 0 || y < 0 || x + cols > alphaRes || y + rows > alphaRes)
                throw new ArgumentException("TerrainData.SetAlphamaps: the region is outside the alphamap");
            float[,,] maps = Maps();
            for (int r = 0; r < rows; r++)
                for (int c = 0; c < cols; c++)
                    for (int l = 0; l < n; l++)
                        maps[y + r, x + c, l] = map[r, c, l];
        }

        public float[,,] GetAlphamaps(int x, int y, int width, int height)
        {
            if (x < 0 || y < 0 || width < 0 || height < 0 || x + width > alphaRes || y + height > alphaRes)
                throw new ArgumentException("TerrainData.GetAlphamaps: the region is outside the alphamap");
            float[,,] maps = Maps();
            var result = new float[height, width, layers.Length];
            for (int r = 0; r < height; r++)
                for (int c = 0; c < width; c++)
                    for (int l = 0; l < layers.Length; l++)
                        result[r, c, l] = maps[y + r, x + c, l];
            return result;
        }
    }

    public class Terrain : Behaviour
    {
        internal static readonly List<Terrain> registry = new List<Terrain>();

        public TerrainData terrainData { get; set; }
        public Material materialTemplate { get; set; }
        public float heightmapPixelError { get; set; } = 5f;
        public float basemapDistance { get; set; } = 1000f;

        internal override void OnAttached() => registry.Add(this);
        internal override void OnDetached() => registry.Remove(this);


        // Height above the terrain's own y, bilinear over the heightmap, clamped to the tile.
        public float SampleHeight(Vector3 worldPosition)
        {
            if (terrainData == null) return 0f;
            Vector3 origin = transform.position, size = terrainData.size;
            return terrainData.Interpolate(size.x != 0f ? (worldPosition.x - origin.x) / size.x : 0f,
                size.z != 0f ? (worldPosition.z - origin.z) / size.z : 0f);
        }

        internal bool Covers(Vector3 p, Vector3 origin)
        {
            Vector3 size = terrainData.size;
            return p.x >= origin.x && p.x <= origin.x + size.x && p.z >= origin.z && p.z <= origin.z + size.z;
        }
    }

    public static class Physics
    {
        const float Step = 0.1f;

        // The terrains are the only colliders: the segment hits when a point along it lies below an
        // active terrain tile that covers it.
        public static bool Linecast(Vector3 start, Vector3 end)
        {
            var active = new List<Terrain>();
            var origins = new List<Vector3>();
            foreach (Terrain t in Terrain.registry)
                if (t && t.enabled && t.terrainData != null && t.gameObject.activeInHierarchy)
                {
                    active.Add(t);
                    origins.Add(t.transform.position);
                }
            if (active.Count == 0) return false;
            // Unlike Unity's exact test, points Step apart are checked, both ends included; a
            // 1-unit segment gives steps = 10 and 11 points, and a zero-length segment gives steps
            // = 1, testing the one point twice.
            int steps = Math.Max(1, (int)Math.Ceiling(Vector3.Distance(start, end) / Step));
            for (int i = 0; i <= steps; i++)
            {
                Vector3 p = Vector3.LerpUnclamped(start, end, (float)i / steps);
                for (int k = 0; k < active.Count; k++)
                    if (active[k].Covers(p, origins[k]) && p.y < origins[k].y + active[k].SampleHeight(p))
                        return true;
            }
            return false;
        }
    }
}
