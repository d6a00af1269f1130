/*
 * Runs the arcade mini mode, where collectible symbols are placed along the track from
 * configuration and collected when the skier comes close. Initialize finds the template symbols.
 * LoadItems then clones one object per configured item under a shared root node, and each item
 * gets an entry in a parallel itemActive list with matching indexes. Each Update spends banked
 * speed powerups, counts down temporary ski-setting boosts, shows only active items near the
 * skier, and turns pickups into RaceStatusEvent messages. ArcadeModeState copies this pickup
 * progress out with Capture and writes it back with Restore.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using RuntimeFlags;
using AchievementsAndAds;
using Pipes;
using BuildConfiguration;
using J;
using Ghosts;
using Magic.Game.Common.User;

namespace Controls
{
	public class ArcadeMode : MiniMode
	{
		/// <summary>
		/// The order must match the template list built in SetupSymbols, because configuration
		/// integers are cast to this type and used as template indexes.
		/// </summary>
		public enum ItemType
		{
			Speed,
			Jump,
			Magnet,
			Slow,
			Ghost,
			Mystery
		}
		
		public class ArcadeModeState : MiniMode.MiniModeState
		{
			private List<bool> itemActive = null;
			private int starCount = 0;
			private double settingsTimer = 0;
			private bool boostLatched = false;
			private int speedPowerups = 0;
			
			public ArcadeModeState ()
			{
			}
			
			/// <summary>
			/// Refills the mode's existing itemActive list rather than replacing it. It then calls
			/// ArcadeMode's own IsFlagCrashEnabled, so each item's visibility matches the restored
			/// flags at the current spline distance.
			/// </summary>
			public override void Restore (MiniMode mode)
			{
				base.Restore (mode);

				if (mode is ArcadeMode) 
				{
					var arcade = mode as ArcadeMode;
					arcade.itemActive.Clear ();
					arcade.itemActive.AddRange (itemActive);
					arcade.starCount = starCount;
					arcade.settingsTimer = settingsTimer;
					arcade.boostLatched = boostLatched;
					arcade.speedPowerups = speedPowerups;
					arcade.IsFlagCrashEnabled ();
				}

			}

			public override void Capture (MiniMode mode)
			{
				base.Capture (mode);
				
				if (mode is ArcadeMode) 
				{
					var arcade = mode as ArcadeMode;
					// A fresh list is copied so that later pickups in the running mode do not
					// alter the snapshot.
					itemActive = new List<bool> ();
					itemActive.AddRange (arcade.itemActive);
					starCount = arcade.starCount;
					settingsTimer = arcade.settingsTimer;
					boostLatched = arcade.boostLatched;
					speedPowerups = arcade.speedPowerups;
				}
			}
		}
		
		
		/// <summary>
		/// One placed collectible. distance is measured along the track spline. offsetDirection is
		/// the sideways axis used for both the configured offset and oscillation. mysteryType is
		/// the effect applied when type is Mystery.
		/// </summary>
		private class SpawnedItem
		{
			public ArcadeMode.ItemType type;
			public ArcadeMode.ItemType mysteryType;
			public double oscillation;
			public DoubleVector3 basePosition;
			public GameObject itemObject;
			public DoubleVector3 offsetDirection;
			public double distance;
		}
		
		private List<bool> itemActive = new List<bool > ();
		private int starCount;
		private double settingsTimer;
		private Transform rootNode;
		/// <summary>
		/// Set when a speed powerup fires and cleared only when speedTokens is not above zero, so
		/// one run of tokens spends at most one powerup.
		/// </summary>
		private bool boostLatched;
		private int speedPowerups;
		private DuelContext trackContext;
		private List<ArcadeMode.SpawnedItem> items = new List<ArcadeMode.SpawnedItem > ();
		private List<GameObject> templates = new List<GameObject> ();
		protected string trackName;
		
		public ArcadeMode (string track, DuelContext context)
		{
			this.trackName = ModeGameRace.ResolveTrackName (track);
			this.trackContext = context;
		}
		
		public override MiniMode.MiniModeState CreateState()
		{
			return new ArcadeMode.ArcadeModeState();
		}
		
		public override void Cleanup ()
		{
			if (this.rootNode != null)
			{
				UnityEngine.Object.Destroy (this.rootNode.gameObject);
			}
			base.Cleanup ();
		}
		
		/// <summary>
		/// Without the symbol holder no items load, and the Update loops have nothing to do.
		/// Otherwise one true flag is added per loaded item, which keeps itemActive aligned with
		/// items.
		/// </summary>
		protected override void Initialize ()
		{
			base.Initialize ();
			bool symbolsFound = this.SetupSymbols ();
			if (!symbolsFound)
			{
				return;
			}
			this.LoadItems (this.trackName);
			int index = 0;
			while (index < this.items.Count)
			{
				this.itemActive.Add (true);
				index++;
			}
		}
		
		protected void SetRenderersEnabled (GameObject target, bool enabled)
		{
			Renderer[] renderers = target.GetComponentsInChildren<Renderer> ();
			for (int i = 0; i < renderers.Length; i++)
			{
				Renderer renderer = renderers [i];
				renderer.enabled = enabled;
			}
		}
		
		/// <summary>
		/// Hides the base IsFlagCrashEnabled and only syncs visibility. An item shows when it is
		/// active and its distance lies strictly between 50 behind and 500 ahead of the skier's
		/// spline distance. For a skier at 1000, items from just above 950 to just below 1500 are
		/// shown.
		/// </summary>
		public new void IsFlagCrashEnabled ()
		{
			double distance = this.gameState.GetSplineDistance ();
			int index = 0;
			while (index < this.items.Count)
			{
				if (this.itemActive [index] && this.items [index].distance < distance + 500.0 && this.items [index].distance > distance - 50.0)
				{
					this.SetRenderersEnabled (this.items [index].itemObject, true);
				}
				else
				{
					this.SetRenderersEnabled (this.items [index].itemObject, false);
				}
				index++;
			}
		}
		
		public override void Update ()
		{
			base.Update ();
			this.UseSpeedPowerup ();
			double pickupRadius = 1.5;
			double pickupRadiusSquared = pickupRadius * pickupRadius;
			double distance = this.gameState.GetSplineDistance ();
			double time = this.inputSource.C ();
			double deltaTime = this.inputSource.c ();
			// When the 7-second timer from a Magnet, Slow or Ghost pickup runs out, skiSettings is
			// rebuilt from the track values and the time-updated flag is raised again.
			if (this.settingsTimer > 0.0)
			{
				this.settingsTimer -= deltaTime;
				if (this.settingsTimer <= 0.0)
				{
					global::Client.Logger.B ("restore ski settings");
					this.skiSettings = new SkiSettings (this.gameState.qt.GetTrack ());
					this.SetTimeUpdated (true);
				}
			}
			int index = 0;
			while (index < this.items.Count)
			{
				if (!this.itemActive [index])
				{
					index++;
				}
				else
				{
					DoubleVector3 position = this.UpdateItemPosition (this.items [index], time);
					if (this.items [index].distance < distance + 500.0 && this.items [index].distance > distance - 50.0)
					{
						this.SetRenderersEnabled (this.items [index].itemObject, true);
					}
					else
					{
						this.SetRenderersEnabled (this.items [index].itemObject, false);
					}
					// For the pickup test, the offset between the item position and GetHeading()
					// goes through b() and is compared with 2.25, the square of the 1.5 pickup
					// radius.
					DoubleVector3 toSkier = position - this.gameState.GetHeading ();
					if (toSkier.b () < pickupRadiusSquared)
					{
						ArcadeMode.ItemType itemType = this.items [index].type;
						if (itemType == ArcadeMode.ItemType.Mystery)
						{
							itemType = this.items [index].mysteryType;
						}
						RaceStatusEvent statusEvent = new RaceStatusEvent
						{
							mQ = itemType
						};
						switch (itemType)
						{
						// On the fifth star the counter wraps to 0, a speed powerup is banked, and
						// the event is replaced by one carrying the powerup count. mp then holds
						// the wrapped star count: 0 after a wrap, 1 to 4 otherwise.
						case ArcadeMode.ItemType.Speed:
							this.starCount++;
							if (this.starCount == 5)
							{
								this.speedPowerups++;
								this.starCount = 0;
								global::Client.Logger.B ("got speed powerup " + this.speedPowerups);
								statusEvent = new RaceStatusEvent
								{
									mP = RaceStatusEvent.Cj.mr,
									mq = this.speedPowerups
								};
							}
							statusEvent.mp = this.starCount;
							break;
						case ArcadeMode.ItemType.Jump:
						{
							DoubleVector3 normal = this.gameState.GetNormal ();
							this.lastPosition = normal * 0.5;
							this.SetIsStuck (true);
							break;
						}
						// Magnet, Slow and Ghost each rebuild all three settings from the track
						// values and raise one of them: speed by 30, jump by 50, or trick by 50. A
						// second pickup therefore replaces the first effect instead of stacking,
						// and it restarts the 7-second timer.
						case ArcadeMode.ItemType.Magnet:
							this.skiSettings.Trick = this.gameState.qt.GetTrack ().Trick;
							this.skiSettings.Speed = this.gameState.qt.GetTrack ().Speed + 30;
							this.skiSettings.Jump = this.gameState.qt.GetTrack ().Jump;
							this.SetTimeUpdated (true);
							this.settingsTimer = 7.0;
							break;
						case ArcadeMode.ItemType.Slow:
							this.skiSettings.Trick = this.gameState.qt.GetTrack ().Trick;
							this.skiSettings.Speed = this.gameState.qt.GetTrack ().Speed;
							this.skiSettings.Jump = this.gameState.qt.GetTrack ().Jump + 50;
							this.SetTimeUpdated (true);
							this.settingsTimer = 7.0;
							break;
						case ArcadeMode.ItemType.Ghost:
							this.skiSettings.Trick = this.gameState.qt.GetTrack ().Trick + 50;
							this.skiSettings.Speed = this.gameState.qt.GetTrack ().Speed;
							this.skiSettings.Jump = this.gameState.qt.GetTrack ().Jump;
							this.SetTimeUpdated (true);
							this.settingsTimer = 7.0;
							break;
						}
						// Every pickup emits an event and is then deactivated and hidden so it
						// cannot be collected twice. This includes a Mystery item that resolves to
						// a type with no case above.
						this.messages.Add (statusEvent);
						this.itemActive [index] = false;
						this.SetRenderersEnabled (this.items [index].itemObject, false);
					}
					index++;
				}
			}
			this.RotateItems (time);
		}
		
		/// <summary>
		/// Turns renderers on for every item regardless of itemActive. It also repositions
		/// oscillating items using Unity's Time.time instead of the input clock.
		/// </summary>
		public override void OnLateUpdate ()
		{
			base.OnLateUpdate ();
			int i = 0;
			double time = (double)UnityEngine.Time.time;
			while (i < this.items.Count)
			{
				this.SetRenderersEnabled (this.items [i].itemObject, true);
				this.UpdateItemPosition (this.items [i], time);
				i++;
			}
			this.RotateItems (time);
		}
		
		/// <summary>
		/// Fires at most once while speedTokens stays above zero, and only if a powerup is banked.
		/// The push sets lastPosition to GetNormal() plus ten times a copy that went through B().
		/// It then raises the stuck flag, spends one powerup and reports the remaining count.
		/// </summary>
		private void UseSpeedPowerup ()
		{
			if (this.speedTokens > 0)
			{
				if (this.speedPowerups > 0 && !this.boostLatched)
				{
					DoubleVector3 normal = this.gameState.GetNormal ();
					DoubleVector3 direction = normal;
					direction.B ();
					this.lastPosition = normal + direction * 10.0;
					this.SetIsStuck (true);
					this.speedPowerups--;
					this.boostLatched = true;
					RaceStatusEvent statusEvent = new RaceStatusEvent
					{
						mP = RaceStatusEvent.Cj.mS,
						mq = this.speedPowerups
					};
					this.messages.Add (statusEvent);
				}
			}
			else
			{
				this.boostLatched = false;
			}
		}
		
		/// <summary>
		/// Only the first configuration entry whose track name matches, ignoring case, is used.
		/// Items whose ground raycast misses are logged and dropped, and items whose clone comes
		/// back null are skipped. Other items are added, each raised 0.8 above the hit point in the
		/// aOP component.
		/// </summary>
		private void LoadItems (string track)
		{
			XmlGameMiniModes xmlGameMiniModes = AppConfigStore.GetSection<XmlGameMiniModes> ();
			if (xmlGameMiniModes == null)
			{
				global::Client.Logger.a ("GamePlayTimeAttack: could not load XmlGameMiniModes");
				return;
			}

			foreach (XmlGameMiniModes.ArcadeInfo arcadeInfo in xmlGameMiniModes.Arcade)
			{
				if (arcadeInfo.TrackName.Equals (track, StringComparison.InvariantCultureIgnoreCase))
				{
					int i;
					for (i = 0; i < arcadeInfo.ArcadeItems.Count; i++)
					{
						XmlGameMiniModes.ArcadeItem arcadeItem = arcadeInfo.ArcadeItems [i];
						ArcadeMode.SpawnedItem item = new ArcadeMode.SpawnedItem ();
						item.distance = arcadeItem.Dist;
						item.type = (ArcadeMode.ItemType)arcadeItem.Type;
						double offset = arcadeItem.Offset;
						item.mysteryType = (ArcadeMode.ItemType)arcadeItem.MysteryType;
						item.oscillation = arcadeItem.Oscillate;
						// The track point is shifted by offset along the side vector derived from
						// the tangent, and that same vector later drives oscillation.
						DoubleVector3 trackPosition = this.trackContext.a (item.distance);
						double trackParameter = this.trackContext.b (item.distance);
						DoubleVector3 tangent;
						this.trackContext.A (out tangent, trackParameter);
						DoubleVector3 side = DoubleVector3.A (tangent, -DoubleVector3.aOU);
						item.offsetDirection = side;
						item.basePosition = trackPosition + side * offset;
						DoubleVector3 rayStart = item.basePosition;
						rayStart.aOP = 5000.0;
						DoubleVector3 rayDirection = rayStart;
						rayDirection.aOP = -rayDirection.aOP;
						RaycastHit2 hit;

						if (!this.inputSource.A (out hit, rayStart, rayDirection, true))
						{
							global::Client.Logger.a ("ground not found on pos: " + item.basePosition);
						}
						else
						{
							item.basePosition.aOP = hit.Bcr.aOP + 0.8000000119209290;

							if (this.templates [(int)item.type])
							{
								item.itemObject = UnityEngine.Object.Instantiate (this.templates [(int)item.type]) as GameObject;
								if (item.itemObject == null)
								{
									global::Client.Logger.a ("could not create item type: " + item.type);
									continue;
								}
								item.itemObject.name = this.templates [(int)item.type].name + "_" + i;
								item.itemObject.transform.parent = this.rootNode;
								item.itemObject.transform.position = item.basePosition.A ();
								this.SetRenderersEnabled (item.itemObject, true);
							}
							else
							{
								global::Client.Logger.a (item.type + " not found.");
							}
							this.items.Add (item);
						}
					}
					break;
				}
			}
			if (this.items.Count <= 0)
			{
				global::Client.Logger.LogWarning ("GamePlayArcade: no items found.");
				return;
			}
		}
		
		public override void SetVisible (bool visible)
		{
			if (this.rootNode != null)
			{
				this.rootNode.gameObject.SetActive (visible);
			}
		}
		
		/// <summary>
		/// Returns false and leaves rootNode null when the holder is absent. The six children are
		/// added in ItemType order, from star for Speed through interrogation_mark for Mystery. The
		/// templates themselves are hidden so that only the clones appear.
		/// </summary>
		private bool SetupSymbols ()
		{
			GameObject symbols = GameObject.Find ("MiniMode-Arcade-Symbols");
			if (symbols == null)
			{
				global::Client.Logger.G ("MiniMode-Symbol not found.");
				return false;
			}
			GameObject gameObject = new GameObject ("RootNode");
			gameObject.transform.parent = symbols.transform;
			this.rootNode = gameObject.transform;
			this.templates.Add (symbols.transform.FindChild ("star").gameObject);
			this.templates.Add (symbols.transform.FindChild ("exclamation_mark").gameObject);
			this.templates.Add (symbols.transform.FindChild ("ski_green").gameObject);
			this.templates.Add (symbols.transform.FindChild ("ski_blue").gameObject);
			this.templates.Add (symbols.transform.FindChild ("ski_red").gameObject);
			this.templates.Add (symbols.transform.FindChild ("interrogation_mark").gameObject);

			foreach (GameObject template in this.templates)
			{
				SetRenderersEnabled (template, false);
			}
			return true;
		}
		
		/// <summary>
		/// Items that do not oscillate return basePosition, and their object is left untouched.
		/// Oscillating items move along offsetDirection by MathUtil.L(time * 2 + distance * 0.25)
		/// times oscillation. The distance term gives items at different spots different phases.
		/// </summary>
		private DoubleVector3 UpdateItemPosition (ArcadeMode.SpawnedItem item, double time)
		{
			DoubleVector3 position = item.basePosition;
			if (item.oscillation != 0.0)
			{
				double offset = (double)MathUtil.L (time * 2.0 + item.distance * 0.25) * item.oscillation;
				position = item.basePosition + item.offsetDirection * offset;
				item.itemObject.transform.position = position.A ();
			}
			return position;
		}
		
		
		/// <summary>
		/// The angle is time times 100 degrees about the up axis; for example, time 3.6 gives 360.
		/// All items get the same rotation, and items without an object are skipped.
		/// </summary>
		private void RotateItems (double time)
		{
			
			float angle = (float)time * 100.0f;
			for (int i = 0; i < this.items.Count ; i++)
			{
				GameObject gameObject = this.items [i].itemObject;
				if (!(gameObject == null))
				{
					gameObject.transform.localRotation = Quaternion.AngleAxis (angle, Vector3.up);	
				}
				
			}
		}
	}
}
