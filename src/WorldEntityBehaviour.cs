/*
 * Base class for world entities. Unity's Start and Update forward to EntityStart and EntityUpdate,
 * and the public PostUpdate, which Unity does not call by itself, forwards to EntityPostUpdate.
 * Both update paths skip work when the active mode disallows entity processing, and they destroy
 * the object when World is unset. All, IsAll and IsAny run a callback over the nine transforms
 * ObjectC through ObjectSE.
 */
using System;
using UnityEngine;

// Generic World Behaviour

public abstract class WorldEntityBehaviour : MonoBehaviour
{
	public WorldEntity Entity;
	public WorldScript World;

	// Use this for initialization
	void Start()
	{
		EntityStart();
	}

	// Update is called once per frame
	public void Update()
	{
		// An object with no World removes itself instead of updating.
		if (World == null)
		{
			Destroy(gameObject);
			return;
		}

		if (!World.ActiveMode.AllowProcessEntities)
			return;

		EntityUpdate();
	}

	public void PostUpdate()
	{
		if (World == null)
		{
			Destroy(gameObject);
			return;
		}

		if (!World.ActiveMode.AllowProcessEntities)
			return;

		EntityPostUpdate();
	}

	protected abstract void EntityStart();
	protected abstract void EntityUpdate();
	
	protected virtual void EntityPostUpdate()
	{
	}

	/// <summary>
	/// Does nothing when Entity is null.
	/// </summary>
	public void All(Action<Transform> func)
	{
		if (Entity != null)
		{
			func(Entity.ObjectC);
			func(Entity.ObjectNW);
			func(Entity.ObjectN);
			func(Entity.ObjectNE);
			func(Entity.ObjectW);
			func(Entity.ObjectE);
			func(Entity.ObjectSW);
			func(Entity.ObjectS);
			func(Entity.ObjectSE);
		}
	}

	public bool IsAll(Func<Transform, bool> func)
	{
		if (Entity == null)
			return false;

		// Short-circuits at the first false; IsAny below stops at the first true, and both return
		// false when Entity is null.
		return func(Entity.ObjectC) &&
		func(Entity.ObjectNW) &&
		func(Entity.ObjectN) &&
		func(Entity.ObjectNE) &&
		func(Entity.ObjectW) &&
		func(Entity.ObjectE) &&
		func(Entity.ObjectSW) &&
		func(Entity.ObjectS) &&
		func(Entity.ObjectSE);
	}

	public bool IsAny(Func<Transform, bool> func)
	{
		if (Entity == null)
			return false;

		return func(Entity.ObjectC) ||
		func(Entity.ObjectNW) ||
		func(Entity.ObjectN) ||
		func(Entity.ObjectNE) ||
		func(Entity.ObjectW) ||
		func(Entity.ObjectE) ||
		func(Entity.ObjectSW) ||
		func(Entity.ObjectS) ||
		func(Entity.ObjectSE);
	}
}
