// Stand-in for the Unity engine: legacy animation (clips by name, play state and time; no bones are moved).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Animation : Behaviour
	{
		private Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

		// Adds the clip under the name (a clip of that name is replaced).
		public void AddClip(AnimationClip clip, string newName)
		{
			this.states[newName] = new AnimationState { clip = clip };
		}

		// A copy has its own play states of the same clips.
		internal override Component CloneFor(GameObject owner)
		{
			Animation copy = (Animation)base.CloneFor(owner);
			copy.states = this.states.ToDictionary(p => p.Key, p => new AnimationState { clip = p.Value.clip, weight = p.Value.weight, speed = p.Value.speed });
			return copy;
		}

		// The state of the named clip, or null when the object has no such clip.
		public AnimationState this[string name]
		{
			get { return this.states.TryGetValue(name, out AnimationState s) ? s : null; }
		}

		public bool isPlaying
		{
			get
			{
				foreach (AnimationState s in this.states.Values)
				{
					if (s.playing)
					{
						return true;
					}
				}
				return false;
			}
		}

		public AnimationClip GetClip(string name)
		{
			return this[name]?.clip;
		}

		public bool IsPlaying(string name)
		{
			AnimationState s = this[name];
			return s != null && s.playing;
		}

		// Plays the first clip of the object.
		public bool Play()
		{
			foreach (string name in this.states.Keys)
			{
				return this.Play(name);
			}
			return false;
		}

		// Plays the clip from its start and stops the others.
		public bool Play(string name)
		{
			AnimationState s = this[name];
			if (s == null)
			{
				return false;
			}
			foreach (AnimationState other in this.states.Values)
			{
				other.playing = false;
			}
			s.enabled = true;
			s.playing = true;
			s.time = 0f;
			return true;
		}

		public void Stop()
		{
			foreach (AnimationState s in this.states.Values)
			{
				s.playing = false;
				s.time = 0f;
			}
		}

		public void Stop(string name)
		{
			AnimationState s = this[name];
			if (s != null)
			{
				s.playing = false;
				s.time = 0f;
			}
		}

		// A clip without art (a level placeholder's): one second long, not looped.
		internal void AddPlaceholderClip(string name)
		{
			this.AddClip(new AnimationClip { name = name, length = 1f }, name);
		}

		// Advances playing clips; a clip that is not looped stops at its end.
		internal void Tick(float dt)
		{
			foreach (AnimationState s in this.states.Values)
			{
				if (!s.playing || !s.enabled)
				{
					continue;
				}
				s.time += dt * s.speed;
				if (s.time >= s.length && s.clip.wrapMode != WrapMode.Loop)
				{
					s.time = s.length;
					s.playing = false;
				}
			}
		}
	}

	// Stand-in for the Unity engine: the play state of one clip on an Animation.
	public sealed class AnimationState : TrackedReference
	{
		internal bool playing;

		public AnimationClip clip { get; internal set; }

		public bool enabled { get; set; }

		public float weight { get; set; }

		public float speed { get; set; } = 1f;

		public float time { get; set; }

		public float length
		{
			get { return this.clip.length; }
		}
	}

	// Stand-in for the Unity engine: an animation clip (its length, rate and wrap).
	public sealed class AnimationClip : Object
	{
		public float length { get; set; }

		public float frameRate { get; set; } = 30f;

		public WrapMode wrapMode { get; set; }
	}

	// Stand-in for the Unity engine: how a clip behaves past its end.
	public enum WrapMode
	{
		Default = 0,
		Once = 1,
		Loop = 2
	}
}
