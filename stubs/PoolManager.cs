// Stand-in for the PoolManager plug-in (PathologicalGames): named pools of prefab instances that
// are reused instead of being made and destroyed.
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames
{
	public static class PoolManager
	{
		public static readonly Dictionary<string, SpawnPool> Pools = new Dictionary<string, SpawnPool>();
	}

	/// <summary>A pool; its instances are kept under its own transform while they are despawned.</summary>
	public class SpawnPool : MonoBehaviour
	{
		public string poolName;
		public Dictionary<string, Transform> prefabs = new Dictionary<string, Transform>();
		private List<KeyValuePair<Transform, Transform>> instances = new List<KeyValuePair<Transform, Transform>>();
		private HashSet<Transform> spawned = new HashSet<Transform>();

		private void Awake()
		{
			PoolManager.Pools[poolName] = this;
		}

		public Transform Spawn(Transform prefab)
		{
			return Spawn(prefab, prefab.localPosition, prefab.localRotation);
		}

		public Transform Spawn(Transform prefab, Vector3 pos, Quaternion rot)
		{
			Transform inst = null;
			foreach (KeyValuePair<Transform, Transform> pair in instances)
			{
				if (pair.Key == prefab && !spawned.Contains(pair.Value) && pair.Value)
				{
					inst = pair.Value;
					break;
				}
			}
			if (inst == null)
			{
				inst = Instantiate(prefab);
				inst.parent = transform;
				instances.Add(new KeyValuePair<Transform, Transform>(prefab, inst));
			}
			spawned.Add(inst);
			inst.position = pos;
			inst.rotation = rot;
			inst.gameObject.SetActive(true);
			inst.gameObject.SendMessage("OnSpawned");
			return inst;
		}

		public ParticleSystem Spawn(ParticleSystem prefab, Vector3 pos, Quaternion rot)
		{
			ParticleSystem ps = Spawn(prefab.transform, pos, rot).GetComponent<ParticleSystem>();
			ps.Play();
			return ps;
		}

		/// <summary>
		/// An instance this pool did not spawn is ignored silently here; PoolManager logs an error
		/// for it.
		/// </summary>
		public void Despawn(Transform instance)
		{
			if (!spawned.Remove(instance))
			{
				return;
			}
			instance.gameObject.SendMessage("OnDespawned");
			instance.gameObject.SetActive(false);
			instance.parent = transform;
		}

		public void DespawnAll()
		{
			foreach (Transform inst in new List<Transform>(spawned))
			{
				Despawn(inst);
			}
		}
	}
}
