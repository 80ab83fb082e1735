using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Finds what a collider belongs to (a player, a bot) without searching its objects: owners register
/// their colliders under the type they are looked up by. An unregistered collider is world geometry.
/// </summary>
public class ColliderDictionaryManager
{
	private static ColliderDictionaryManager instance;

	private readonly Dictionary<(int, Type), object> owners = new Dictionary<(int, Type), object>();

	public static ColliderDictionaryManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new ColliderDictionaryManager();
			}
			return instance;
		}
	}

	public void Register<T>(Collider collider, T owner)
	{
		owners[Key<T>(collider)] = owner;
	}

	public void Deregister<T>(Collider collider)
	{
		owners.Remove(Key<T>(collider));
	}

	public bool TryGet<T>(Collider collider, out T owner)
	{
		object found = null;
		bool known = collider != null && owners.TryGetValue(Key<T>(collider), out found);
		owner = known ? (T)found : default(T);
		return known;
	}

	private static (int, Type) Key<T>(Collider collider)
	{
		return (collider.GetInstanceID(), typeof(T));
	}
}
