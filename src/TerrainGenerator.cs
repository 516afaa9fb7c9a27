using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the planet from Seed: a fractal heightmap that tiles seamlessly across the 200-unit wrap
/// (smooth lowland valleys, jagged highland peaks), four splat layers and the latitude; then puts
/// them on the terrain tiles.
/// </summary>
public class TerrainGenerator
{
  /// <summary>
  /// Heightmap vertices a side, 200 / 256 units apart, so the turret grid (every 12.5 units)
  /// falls on vertices; the last row and column repeat the first.
  /// </summary>
  private const int Res = 257;
  private const int SplatRes = 256;
  private const float TileSize = 200f;
  /// <summary>Terrain height at 1 in the heightmap; generated heights reach at most Top.</summary>
  private const float MaxHeight = 40f;
  private const float Top = 38f;
  // Tuned over thousands of seeds: a share of the map is smooth lowland, up to LowlandDepth below
  // the shore, for the crashed ships; the highland rises MountainRise with ridges and jags whose
  // roughness grows with altitude, so that 40 or more turret grid points are peaks over 15.
  private const float Shore = 15f;
  private const float LowlandShare = 0.35f;
  private const float LowlandDepth = 12f;
  private const float MountainRise = 14f;
  private const float RidgePersistence = 0.6f;
  private const float RidgeAmp = 3f;
  private const float JagAmp = 5f;
  private const float ShoreRamp = 6f;
  private const float RoughBase = 0.7f;

  private float[,] heights;
  private float[,,] splat;

  public TerrainGenerator(WorldScript world)
  {
    World = world;
  }

  public WorldScript World { get; private set; }
  public int Seed;
  public float Latitude;

  /// <summary>
  /// Picks a new random seed.
  /// </summary>
  public void Reset()
  {
    Seed = new System.Random().Next();
  }

  /// <summary>
  /// Builds heights, splat layers and latitude from Seed alone; makes no engine calls, so it may
  /// run on a worker thread.
  /// </summary>
  public void Generate()
  {
    System.Random rng = new System.Random(Seed);
    Latitude = (float)(rng.NextDouble() * 120 - 60);
    float[,] shape = Noise(rng, 2, 16, 0.55f, false);
    float[,] ridges = Noise(rng, 32, 128, RidgePersistence, false);
    float[,] jags = Noise(rng, 256, 256, 1f, true);

    // The lowland share of the map lies below the shore height for every seed.
    float[] sorted = new float[Res * Res];
    Buffer.BlockCopy(shape, 0, sorted, 0, sorted.Length * sizeof(float));
    Array.Sort(sorted);
    float low = sorted[0], shore = sorted[(int)(sorted.Length * LowlandShare)], high = sorted[sorted.Length - 1];

    float[,] h = new float[Res, Res];
    float max = 0f;
    for (int z = 0; z < Res; z++)
    {
      for (int x = 0; x < Res; x++)
      {
        float s = shape[z, x];
        float y;
        if (s < shore)
        {
          y = Shore - LowlandDepth * MathF.Pow((shore - s) / (shore - low), 0.8f);
        }
        else
        {
          // Roughness rises with altitude: smooth shores, jagged peaks.
          float u = (s - shore) / (high - shore);
          float rough = Math.Min(1f, u * ShoreRamp) * (RoughBase + (1 - RoughBase) * u);
          y = Shore + MountainRise * u + rough * (RidgeAmp * ridges[z, x] + JagAmp * jags[z, x]);
        }
        h[z, x] = y;
        max = Math.Max(max, y);
      }
    }

    // Highland is squashed to reach at most Top; heights are kept as 0..1 of MaxHeight.
    float squash = max > Top ? (Top - Shore) / (max - Shore) : 1f;
    for (int z = 0; z < Res; z++)
      for (int x = 0; x < Res; x++)
        h[z, x] = (h[z, x] > Shore ? Shore + (h[z, x] - Shore) * squash : h[z, x]) / MaxHeight;
    heights = h;

    // Layers: lowland, slopes, highland, peaks; by height, with steep ground moved to slopes.
    splat = new float[SplatRes, SplatRes, 4];
    for (int z = 0; z < SplatRes; z++)
    {
      for (int x = 0; x < SplatRes; x++)
      {
        int hx = x * (Res - 1) / (SplatRes - 1), hz = z * (Res - 1) / (SplatRes - 1);
        float y = heights[hz, hx] * MaxHeight;
        float slope = (Math.Abs(Height(hx + 2, hz) - Height(hx - 2, hz)) + Math.Abs(Height(hx, hz + 2) - Height(hx, hz - 2))) / (4 * TileSize / (Res - 1));
        float steep = Clamp01(slope - 1.5f), up = Clamp01((y - 13f) / 4f), peak = Clamp01((y - 24f) / 4f);
        float lowland = 1 - up, highland = up * (1 - peak);
        splat[z, x, 0] = lowland * (1 - steep);
        splat[z, x, 1] = (lowland + highland) * steep;
        splat[z, x, 2] = highland * (1 - steep);
        splat[z, x, 3] = up * peak;
      }
    }
  }

  /// <summary>
  /// Height in units at a heightmap vertex, wrapped across the tile edges.
  /// </summary>
  private float Height(int x, int z)
  {
    return heights[(z + Res - 1) % (Res - 1), (x + Res - 1) % (Res - 1)] * MaxHeight;
  }

  /// <summary>
  /// Octaves of periodic value noise from fMin to fMax lattice cells across the tile, each
  /// persistence times the one before, sampled on the heightmap's vertices; a bimodal lattice
  /// holds values of 0.5 to 1 either way up, for jags.
  /// </summary>
  private static float[,] Noise(System.Random rng, int fMin, int fMax, float persistence, bool bimodal)
  {
    float[,] result = new float[Res, Res];
    float amplitude = 1f;
    for (int f = fMin; f <= fMax; f *= 2, amplitude *= persistence)
    {
      float[,] lattice = new float[f, f];
      for (int j = 0; j < f; j++)
        for (int i = 0; i < f; i++)
          lattice[j, i] = bimodal ? (rng.Next(2) * 2 - 1) * (float)(0.5 + rng.NextDouble() * 0.5) : (float)(rng.NextDouble() * 2 - 1);
      int cell = (Res - 1) / f;
      for (int z = 0; z < Res; z++)
      {
        int j = z / cell % f;
        float tz = Smooth((float)(z % cell) / cell);
        for (int x = 0; x < Res; x++)
        {
          int i = x / cell % f;
          float tx = Smooth((float)(x % cell) / cell);
          float a = lattice[j, i] + (lattice[j, (i + 1) % f] - lattice[j, i]) * tx;
          float b = lattice[(j + 1) % f, i] + (lattice[(j + 1) % f, (i + 1) % f] - lattice[(j + 1) % f, i]) * tx;
          result[z, x] += amplitude * (a + (b - a) * tz);
        }
      }
    }
    return result;
  }

  private static float Smooth(float t)
  {
    return t * t * (3 - 2 * t);
  }

  private static float Clamp01(float v)
  {
    return Math.Max(0f, Math.Min(1f, v));
  }

  /// <summary>
  /// Puts the heights, splat maps, material and layers on the object's terrain, 200 × 200 units.
  /// </summary>
  public void ApplyTerrainObject(GameObject obj)
  {
    TerrainData data = obj.GetComponent<Terrain>().terrainData;
    data.heightmapResolution = Res;
    data.size = new Vector3(TileSize, MaxHeight, TileSize);
    data.SetHeights(0, 0, heights);
    TerrainLayer[] layers = new TerrainLayer[4];
    for (int i = 0; i < 4; i++)
    {
      layers[i] = new TerrainLayer();
      layers[i].diffuseTexture = World.TerrainTextureColor[i];
      layers[i].normalMapTexture = World.TerrainTextureNorm[i];
      layers[i].tileSize = new Vector2(10f, 10f);
    }
    data.terrainLayers = layers;
    data.alphamapResolution = SplatRes;
    data.SetAlphamaps(0, 0, splat);
    obj.GetComponent<Terrain>().materialTemplate = World.TerrainMaterial;
  }

  /// <summary>
  /// Draws the heightmap and the four splat layers on the debug images.
  /// </summary>
  public void GenerateDebugTextures()
  {
    Image[] images = { World.DebugRTexTerrainGen, World.DebugRTexTerrainSplatA, World.DebugRTexTerrainSplatB, World.DebugRTexTerrainSplatC, World.DebugRTexTerrainSplatD };
    for (int n = 0; n < images.Length; n++)
    {
      Texture2D tex = new Texture2D(SplatRes, SplatRes);
      for (int z = 0; z < SplatRes; z++)
      {
        for (int x = 0; x < SplatRes; x++)
        {
          float v = n == 0 ? heights[z, x] * MaxHeight / Top : splat[z, x, n - 1];
          tex.SetPixel(x, z, new Color(v, v, v, 1f));
        }
      }
      tex.Apply();
      images[n].sprite = Sprite.Create(tex, new Rect(0, 0, SplatRes, SplatRes), new Vector2(0.5f, 0.5f));
    }
  }
}
