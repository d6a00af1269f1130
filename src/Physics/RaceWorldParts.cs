using System.Collections.Generic;
using Ghosts;
using J;
using UnityEngine;

namespace Physics
{
	/// <summary>A run's race data as the result, record and replay states ask for it.</summary>
	public class RaceRecord
	{
		public readonly RaceGameData Record;

		public RaceRecord( RaceGameData record )
		{
			Record = record;
		}

		public RaceGameData Data
		{
			get { return Record; }
		}

		public RaceGameData Replay
		{
			get { return Record; }
		}

		public RaceGameData Result
		{
			get { return Record; }
		}
	}

	/// <summary>The race clock: the physics step as the key-event frame, and the race time in seconds.</summary>
	public class RaceClock
	{
		private readonly IClock clock;

		public RaceClock( IClock clock )
		{
			this.clock = clock;
		}

		public int Time
		{
			get { return clock.Step; }
		}

		public double GetSeconds()
		{
			return clock.GetTime();
		}
	}

	/// <summary>Something per lane, looked up by lane index; default when the lane has none.</summary>
	public class LaneTable<T>
	{
		private readonly List<T> items = new List<T>();

		public void Add( T item )
		{
			items.Add( item );
		}

		public void Clear()
		{
			items.Clear();
		}

		public T Get( int lane )
		{
			return lane >= 0 && lane < items.Count ? items[lane] : default( T );
		}
	}

	/// <summary>
	/// Collision layers of the track, by the name of the track object that holds them
	/// ("trackColl", "obstacleColl"); a layer is on while its object is active.
	/// </summary>
	public class CollisionLayers
	{
		private readonly Dictionary<string, GameObject> layers = new Dictionary<string, GameObject>();
		private readonly GameObject track;

		public CollisionLayers( GameObject track )
		{
			this.track = track;
		}

		public void SetActive( string name, bool active )
		{
			GameObject layer;
			if ( !layers.TryGetValue( name, out layer ) )
			{
				Transform child = track != null ? track.transform.Find( name ) : null;
				layer = child != null ? child.gameObject : null;
				layers[name] = layer;
			}
			if ( layer != null )
			{
				layer.SetActive( active );
			}
		}
	}

	/// <summary>The track area map: where the alpha is low the skier has left the run.</summary>
	public class CrashArea
	{
		public Texture2D Bitmap;
	}

	/// <summary>The skier models of the skier scene, one child of "SkierScene" each.</summary>
	public class SkierModelSet
	{
		private readonly List<GameObject> models = new List<GameObject>();

		public void Load()
		{
			models.Clear();
			GameObject scene = GameObject.Find( "SkierScene" );
			if ( scene == null )
			{
				return;
			}
			for ( int i = 0; i < scene.transform.childCount; i++ )
			{
				models.Add( scene.transform.GetChild( i ).gameObject );
			}
		}

		public GameObject GetModel( int index )
		{
			return index >= 0 && index < models.Count ? models[index] : null;
		}
	}
}
