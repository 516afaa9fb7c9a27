using UnityEngine;

// World Entity: one thing in the wrapped world, held as nine copies of its prefab (the centre copy
// and one in each neighbouring copy of the world), with an optional radar marker and viewscreen copy

public class WorldEntity
{
	public Transform ObjectC, ObjectNW, ObjectN, ObjectNE, ObjectW, ObjectE, ObjectSW, ObjectS, ObjectSE;
	public WorldEntityBehaviour Behaviour;

	WorldScript world;
	Transform radarMarker;
	Transform viewscreenObject;
	bool destroyed = false;

	public WorldEntity(WorldScript world, Transform prefab, Transform radarPrefab, Transform viewscreenPrefab, Vector3 position, Quaternion rotation)
	{
		this.world = world;

		// Only the centre copy runs its behaviour; the others just follow it in UpdatePositions.
		ObjectC = Object.Instantiate(prefab, position, rotation, world.WorldEntityGroup.transform);
		ObjectNW = CreateCopy(prefab, position + Common.WorldOffsetNW, rotation);
		ObjectN = CreateCopy(prefab, position + Common.WorldOffsetN, rotation);
		ObjectNE = CreateCopy(prefab, position + Common.WorldOffsetNE, rotation);
		ObjectW = CreateCopy(prefab, position + Common.WorldOffsetW, rotation);
		ObjectE = CreateCopy(prefab, position + Common.WorldOffsetE, rotation);
		ObjectSW = CreateCopy(prefab, position + Common.WorldOffsetSW, rotation);
		ObjectS = CreateCopy(prefab, position + Common.WorldOffsetS, rotation);
		ObjectSE = CreateCopy(prefab, position + Common.WorldOffsetSE, rotation);
		Behaviour = ObjectC.GetComponent<WorldEntityBehaviour>();

		if (radarPrefab != null)
			radarMarker = Object.Instantiate(radarPrefab, world.CockpitRadarMapCanvas.transform);
		if (viewscreenPrefab != null)
			viewscreenObject = Object.Instantiate(viewscreenPrefab, position, rotation, world.WorldEntityViewscreenGroup.transform);

		UpdatePositions();
	}

	Transform CreateCopy(Transform prefab, Vector3 position, Quaternion rotation)
	{
		Transform copy = Object.Instantiate(prefab, position, rotation, world.WorldEntityGroup.transform);
		foreach (WorldEntityBehaviour behaviour in copy.GetComponents<WorldEntityBehaviour>())
			behaviour.enabled = false;
		return copy;
	}

	public Vector3 Position => ObjectC.position;

	/// <summary>
	/// The player's position in this entity's copy of the world, the one nearest over the ground.
	/// </summary>
	public Vector3 RelativePlayerPosition => world.RelativePlayerPosition(Position);
	public float RelativePlayerDistance2D => Common.Distance2D(Position, RelativePlayerPosition);
	public float RelativePlayerDistance3D => Vector3.Distance(Position, RelativePlayerPosition);

	/// <summary>
	/// Puts the eight copies and the viewscreen copy where the centre copy is (position, rotation
	/// and scale), and the radar marker at its place on the radar map. An entity whose centre
	/// object was destroyed by its own script is destroyed whole.
	/// </summary>
	public void UpdatePositions()
	{
		if (destroyed)
			return;
		if (ObjectC == null)
		{
			Destroy();
			return;
		}

		Vector3 position = ObjectC.position;
		Follow(ObjectNW, position + Common.WorldOffsetNW);
		Follow(ObjectN, position + Common.WorldOffsetN);
		Follow(ObjectNE, position + Common.WorldOffsetNE);
		Follow(ObjectW, position + Common.WorldOffsetW);
		Follow(ObjectE, position + Common.WorldOffsetE);
		Follow(ObjectSW, position + Common.WorldOffsetSW);
		Follow(ObjectS, position + Common.WorldOffsetS);
		Follow(ObjectSE, position + Common.WorldOffsetSE);
		if (viewscreenObject != null)
			Follow(viewscreenObject, position);

		// The radar map uses the radar camera's scale: the ±100 world spans ±8.
		if (radarMarker != null)
			radarMarker.localPosition = new Vector3(position.x / 100f * 8, position.z / 100f * 8, 0);
	}

	void Follow(Transform copy, Vector3 position)
	{
		copy.position = position;
		copy.rotation = ObjectC.rotation;
		copy.localScale = ObjectC.localScale;
	}

	public void Destroy()
	{
		destroyed = true;
		foreach (Transform t in new Transform[] { ObjectC, ObjectNW, ObjectN, ObjectNE, ObjectW, ObjectE, ObjectSW, ObjectS, ObjectSE, radarMarker, viewscreenObject })
		{
			if (t != null)
				Object.Destroy(t.gameObject);
		}
	}

	public bool IsDestroyed()
	{
		return destroyed || ObjectC == null;
	}
}
