/*
 * Launches into generated terrain and runs terrain console commands, then reads back heightmaps,
 * alphamaps and entity counts. Run sets debug mode, opens the console, types each
 * semicolon-separated command followed by Return, and closes it again. Heights reads a tile's
 * whole heightmap from TerrainAll; tile 4 serves as the centre, with 5 and 7 as its east and north
 * neighbours.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The launch into a level on generated terrain, and the terrain console commands: seeds, the wrap
/// seam, the debug maps and a full level placed on the terrain.
/// </summary>
public class TerrainTests : GameTest
{
  private int Count<T>()
  {
    return World.Entities.Count(e => e.Behaviour is T);
  }

  private float[,] Heights(int tile)
  {
    TerrainData data = World.TerrainAll[tile].GetComponent<Terrain>().terrainData;
    return data.GetHeights(0, 0, data.heightmapResolution, data.heightmapResolution);
  }

  private void Run(string commands)
  {
    Common.DebugMode = true;
    // Splitting on ';' lets one call run several commands, as "seed 1;level 16" becomes two typed
    // lines.
    Play("press BackQuote\n" + string.Join("\n", commands.Split(';').Select(c => "type " + c + "\npress Return")) + "\npress BackQuote");
  }

  [Fact]
  public void LaunchGeneratesTheTerrainAndPlacesTheLevel()
  {
    // The first Submit picks Start and docks; the second launches, and level entry follows within
    // 120 s.
    Play("wait 1\npress Submit\nwait 0.5");
    Assert.IsType<DockedMode>(World.ActiveMode);
    Play("press Submit");
    WaitForMode<LevelEntryMode>(120);

    // Level 1 places 8 turrets and 16 crashed ships, and no spawn failure is logged.
    Assert.Equal(8, Count<EntityTurretScript>());
    Assert.Equal(16, Count<EntityCrashedShipScript>());
    Assert.DoesNotContain("Couldn't spawn", Log);
    Assert.Equal(World.TerrainGen.Latitude, World.Latitude);
    float[,] centre = Heights(4);
    // 257 samples a side; every tile has the centre's size and heights.
    Assert.Equal(257, centre.GetLength(0));
    foreach (GameObject tile in World.TerrainAll)
    {
      Terrain terrain = tile.GetComponent<Terrain>();
      Assert.Equal(new Vector3(200, 40, 200), terrain.terrainData.size);
      Assert.Equal(centre, Heights(System.Array.IndexOf(World.TerrainAll, tile)));
      Assert.Same(World.TerrainMaterial, terrain.materialTemplate);
      Assert.Equal(World.TerrainTextureColor, terrain.terrainData.terrainLayers.Select(l => l.diffuseTexture));
      Assert.Equal(World.TerrainTextureNorm, terrain.terrainData.terrainLayers.Select(l => l.normalMapTexture));
      // Every 15th sample along the anti-diagonal has its four layer weights summing to 1.
      float[,,] splat = terrain.terrainData.GetAlphamaps(0, 0, 256, 256);
      for (int i = 0; i < 256; i += 15)
        Assert.Equal(1f, splat[i, 255 - i, 0] + splat[i, 255 - i, 1] + splat[i, 255 - i, 2] + splat[i, 255 - i, 3], 4);
    }
    // Heights are fractions of the 40-unit height, so the top lies between 15 and about 38 units.
    Assert.InRange(centre.Cast<float>().Max() * 40, 15f, 38.01f);
  }

  [Fact]
  public void SeedsGiveRepeatableTerrainThatWrapsAcrossTheTileEdges()
  {
    Play("wait 1");
    // The same seed gives the same heights and latitude; another seed changes the heights.
    Run("seed 1234");
    float[,] first = Heights(4);
    float latitude = World.Latitude;
    Run("seed 1234");
    Assert.Equal(first, Heights(4));
    Assert.Equal(latitude, World.Latitude);
    Assert.Contains("Seed 1234", Log);
    Run("seed 99");
    Assert.NotEqual(first, Heights(4));

    // The heightmap repeats its first row and column; the east and north neighbours continue it.
    float[,] h = Heights(4);
    // Row and column 256 repeat row and column 0, so opposite edges of a tile match.
    for (int i = 0; i < 257; i++)
    {
      Assert.Equal(h[i, 0], h[i, 256]);
      Assert.Equal(h[0, i], h[256, i]);
    }
    Terrain main = World.TerrainMain;
    Terrain east = World.TerrainAll[5].GetComponent<Terrain>();
    Terrain north = World.TerrainAll[7].GetComponent<Terrain>();
    // The main and east tiles meet at x = 100; a point 0.4 inside main's west edge matches one 0.4
    // past its east edge on the east tile, and likewise northward across z.
    for (float d = -99.5f; d < 100; d += 7.3f)
    {
      Assert.Equal(main.SampleHeight(new Vector3(100, 0, d)), east.SampleHeight(new Vector3(100, 0, d)), 4);
      Assert.Equal(main.SampleHeight(new Vector3(-99.6f, 0, d)), east.SampleHeight(new Vector3(100.4f, 0, d)), 4);
      Assert.Equal(main.SampleHeight(new Vector3(d, 0, -99.6f)), north.SampleHeight(new Vector3(d, 0, 100.4f)), 4);
    }

    // "trmap on" gives each debug map image a sprite.
    Run("trmap on");
    Assert.All(new[] { World.DebugRTexTerrainGen, World.DebugRTexTerrainSplatA, World.DebugRTexTerrainSplatB, World.DebugRTexTerrainSplatC, World.DebugRTexTerrainSplatD },
      image => Assert.NotNull(image.sprite));
  }

  [Fact]
  public void EveryTurretAndShipOfLevel16FindsItsPlace()
  {
    Play("wait 1");
    // Level 16 places 32 turrets with 16 ships for every seed tried, a negative one included.
    foreach (int seed in new[] { 1, 7, 2024, 31337, -5 })
    {
      Run("seed " + seed + ";level 16");
      Assert.Equal(32, Count<EntityTurretScript>());
      Assert.Equal(16, Count<EntityCrashedShipScript>());
    }
    Assert.DoesNotContain("Couldn't spawn", Log);
  }
}
