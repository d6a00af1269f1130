/*
 * Records and replays per-frame input as two lists: key events carrying a key and value, and state
 * events carrying a DoubleVector3, each storing the gap to the frame of the previously appended
 * event. Playback keeps a cursor into each list; ReadKeyEvent and ReadStateEvent return an event
 * only when its frame equals the requested one, then advance and remember that frame. SeekFrame
 * and TrimFutureEvents use the remembered frames to drop everything at or after them, so recording
 * can resume from an earlier point. Seek and Rewind methods move the cursors, and Slice and Merge
 * copy events between streams. The lists and counters are marked for protobuf; the cursors and
 * remembered frames are not.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using AchievementsAndAds;
using Client;

namespace Game2
{
	[ProtoContract]
	public class KeyEventStream
	{
		[ProtoContract]
		public struct StateEvent
		{
			[ProtoMember(1)]
			public int Frame;

			/// <summary>
			/// Set by AddKeyEvent from the last appended event; e.g. an event at frame 10 after one
			/// at frame 7 gets 3, and the first event's delta equals its own frame.
			/// </summary>
			[ProtoMember(2)]
			public int FrameDelta;

			[ProtoMember(3)]
			public DoubleVector3 State;
		}

		[ProtoContract]
		public struct KeyEvent
		{
			[ProtoMember(1)]
			public int Frame;

			[ProtoMember(2)]
			public int FrameDelta;

			[ProtoMember(3)]
			public int Key;

			[ProtoMember(4)]
			public int Value;
		}

		public const char EndMarker = 'ÿ';

		private const int CurrentFormatVersion = 2;

		[ProtoMember(2)]
		protected List<KeyEvent> KeyEvents = new List<KeyEvent>();

		[ProtoMember(3)]
		protected int EventCount;

		[ProtoMember(4)]
		protected int StateCount;

		[ProtoMember(5)]
		protected List<StateEvent> StateEvents = new List<StateEvent>();

		/// <summary>
		/// Cursors start at 0, including on a deserialized stream; they point at the next event to
		/// be read.
		/// </summary>
		protected int EventIndex;

		protected int StateIndex;

	    /// <summary>
	    /// The last frame given to a read, rewind or SeekFrame; TrimFutureEvents cuts the lists at
	    /// these frames.
	    /// </summary>
	    private int keyFrame;

	    private int stateFrame;

		private int formatVersion;

		public KeyEventStream()
		{
		    this.FormatVersion = 2;
		}

		public int GetEventCount()
		{
			return this.KeyEvents.Count;
		}

		public KeyEvent GetKeyEvent(int index)
		{
			return this.KeyEvents[index];
		}

		/// <summary>
		/// Events from the other stream are appended, not interleaved, with deltas recomputed
		/// against this stream's last event; the frame order the seek methods depend on holds only
		/// when the other stream starts no earlier than this one ends.
		/// </summary>
		public void Merge(ref KeyEventStream other)
		{
		    KeyEventStream keyEventStream = other;
		    if (keyEventStream != null)
		    {
		        int maxFrame = 0;
		        int minFrame = 2147483647;
		        for (int i = 0; i < keyEventStream.GetKeyEventList().Count; i++)
		        {
		            KeyEvent keyEvent = keyEventStream.GetKeyEventList()[i];
		            this.AddKeyEvent(keyEvent.Frame, keyEvent.Key, keyEvent.Value);
		            if (keyEvent.Frame > maxFrame)
		            {
		                maxFrame = keyEvent.Frame;
		            }
		            if (keyEvent.Frame < minFrame)
		            {
		                minFrame = keyEvent.Frame;
		            }
		        }
		        for (int j = 0; j < keyEventStream.StateEvents.Count; j++)
		        {
		            this.AddStateEvent(keyEventStream.StateEvents[j].Frame, keyEventStream.StateEvents[j].State);
		            if (keyEventStream.StateEvents[j].Frame > maxFrame)
		            {
		                maxFrame = keyEventStream.StateEvents[j].Frame;
		            }
		        }
		    }
		}

		/// <summary>
		/// Clears events, cursors and counters but leaves the remembered frames and the format
		/// version.
		/// </summary>
		public void Reset()
		{
			this.EventIndex = 0;
			this.StateIndex = 0;
			this.EventCount = 0;
			this.StateCount = 0;
			this.KeyEvents.Clear();
			this.StateEvents.Clear();
		}

		public void SeekFrame(int frame)
		{
			this.keyFrame = frame;
			this.stateFrame = frame;
			this.TrimFutureEvents();
		}

		/// <summary>
		/// Walks each list from the end and stops at the first event before the cutoff, so it
		/// assumes frame order. If any key event was removed, a key 255 pair with values 1 then 0
		/// is appended at the frame of the last kept key event (0 when none is kept); e.g. frames
		/// 5, 9, 12 with cutoff 10 drop 12 and append two events at frame 9. The cursors are then
		/// set past the end, so that pair is never read back and newly appended events are read
		/// next.
		/// </summary>
		public void TrimFutureEvents()
		{
			int count = this.KeyEvents.Count;
			int lastFrame = 0;
			for (int i = this.KeyEvents.Count - 1; i >= 0; i--)
			{
			    KeyEvent keyEvent = this.KeyEvents[i];
			    if (keyEvent.Frame >= this.keyFrame)
			    {
			        this.KeyEvents.RemoveAt(i);
			    }
			    else
			    {
			        lastFrame = this.KeyEvents[i].Frame;
			        break;
			    }
			}
			for (int j = this.StateEvents.Count - 1; j >= 0; j--)
			{
			    StateEvent stateEvent = this.StateEvents[j];
			    if (stateEvent.Frame >= this.stateFrame)
			    {
			        this.StateEvents.RemoveAt(j);
			    }
			    else
			    {
			        break;
			    }
			}
			this.StateIndex = this.StateEvents.Count;
			int count2 = this.KeyEvents.Count;
			if (count2 < count)
			{
				this.AddKeyEvent(lastFrame, 255, 1);
				this.AddKeyEvent(lastFrame, 255, 0);
			}
			this.EventIndex = this.KeyEvents.Count;
		}

		/// <summary>
		/// Keeps events in the half-open range from startFrame up to but not including endFrame;
		/// deltas are rebuilt, so the first copied event's delta equals its frame.
		/// </summary>
		public KeyEventStream Slice(int startFrame, int endFrame)
		{
			KeyEventStream result = new KeyEventStream();
			for (int i = 0; i < this.KeyEvents.Count; i++)
			{
			    KeyEvent keyEvent = this.KeyEvents[i];
			    if (keyEvent.Frame >= startFrame && keyEvent.Frame < endFrame)
			    {
			        result.AddKeyEvent(keyEvent.Frame, keyEvent.Key, keyEvent.Value);
			    }
			}
			for (int j = 0; j < this.StateEvents.Count; j++)
			{
			    StateEvent stateEvent = this.StateEvents[j];
			    if (stateEvent.Frame >= startFrame && stateEvent.Frame < endFrame)
			    {
			        result.AddStateEvent(stateEvent.Frame, stateEvent.State);
			    }
			}
			return result;
		}

		/// <summary>
		/// The index is incremented before the first comparison, so the search starts at the entry
		/// after the current one; e.g. frames 3, 8, 15 with index 0 and target 10 end at index 2.
		/// With no match it stops on the last event.
		/// </summary>
		public void SeekState(int frame)
		{
			if (this.StateEvents.Count == 0)
			{
				return;
			}
			if (this.StateIndex >= this.StateEvents.Count)
			{
				this.StateIndex = this.StateEvents.Count - 1;
			}
			bool searching;
			do
			{
				searching = true;
				this.StateIndex++;
				if (this.StateIndex >= this.StateEvents.Count)
				{
					this.StateIndex = this.StateEvents.Count - 1;
					searching = false;
				}
				else
				{
				    StateEvent stateEvent = this.StateEvents[this.StateIndex];
				    int eventFrame = stateEvent.Frame;
				    if (eventFrame >= frame)
				    {
				        searching = false;
				    }
				}
			}
			while (searching);
		}

		/// <summary>
		/// Same forward search as SeekState over the key list, ending on the last event when no
		/// later frame matches.
		/// </summary>
		public void SeekKey(int frame)
		{
			if (this.GetEventCount() == 0)
			{
				return;
			}
			if (this.EventIndex >= this.GetEventCount())
			{
				this.EventIndex = this.GetEventCount() - 1;
			}
			bool searching;
			do
			{
				searching = true;
				this.EventIndex++;
				if (this.EventIndex >= this.GetEventCount())
				{
					this.EventIndex = this.GetEventCount() - 1;
					searching = false;
				}
				else if (this.KeyEvents[this.EventIndex].Frame >= frame)
				{
					searching = false;
				}
			}
            while (searching);
        }

		public List<KeyEvent> GetKeyEventList()
		{
			return this.KeyEvents;
		}

		/// <summary>
		/// Returns the larger of the last key frame and last state frame, or 0 when both lists are
		/// empty; it relies on each list ending with its highest frame.
		/// </summary>
		public int GetLastFrame()
		{
			int lastFrame = 0;
			if (this.GetEventCount() > 0)
			{
				lastFrame = this.KeyEvents[this.GetEventCount() - 1].Frame;
			}
			if (this.StateEvents.Count > 0 && this.StateEvents[this.StateEvents.Count - 1].Frame > lastFrame)
			{
				lastFrame = this.StateEvents[this.StateEvents.Count - 1].Frame;
			}
			return lastFrame;
		}

		public int PeekNextFrame()
		{
			// Returns -1 once the cursor has passed the last key event.
			if (this.EventIndex >= this.GetEventCount())
			{
				return -1;
			}
			return this.KeyEvents[this.EventIndex].Frame;
		}

		public List<StateEvent> GetStateEventList()
		{
			return this.StateEvents;
		}

		/// <summary>
		/// There is no order check; an earlier frame than the last event is appended anyway and
		/// gets a negative delta.
		/// </summary>
		public void AddKeyEvent(int frame, int key, int value)
		{
			KeyEvent keyEvent = new KeyEvent();
			keyEvent.Frame = frame;
			keyEvent.Key = key;
			keyEvent.Value = value;
			int previousFrame = 0;
			if (this.KeyEvents.Count > 0)
			{
			    KeyEvent last = this.KeyEvents[this.KeyEvents.Count - 1];
				previousFrame = last.Frame;
			}
			keyEvent.FrameDelta = frame - previousFrame;
			this.KeyEvents.Add(keyEvent);
		}

		public void AddStateEvent(int frame, DoubleVector3 state)
		{
		    var stateEvent = new StateEvent();
			int previousFrame = 0;
			if (this.StateEvents.Count > 0)
			{
				previousFrame = this.StateEvents[this.StateEvents.Count - 1].Frame;
			}
            stateEvent.Frame = frame;
            stateEvent.FrameDelta = frame - previousFrame;
            stateEvent.State = state;
			this.StateEvents.Add(stateEvent);
		}

		/// <summary>
		/// One event is returned per call, so several events on the same frame need repeated calls.
		/// When the cursor's event is earlier than the requested frame the cursor does not advance,
		/// so later frames also return false until SeekKey or RewindKey moves it.
		/// </summary>
		public bool ReadKeyEvent(int frame, out int key, out int value)
		{
			this.keyFrame = frame;
			key = -1;
			value = 0;
			if (this.EventIndex >= this.GetEventCount())
			{
				return false;
			}
		    KeyEvent keyEvent = this.KeyEvents[this.EventIndex];
		    if (keyEvent.Frame == frame)
		    {
		        key = keyEvent.Key;
		        value = keyEvent.Value;
		        this.EventIndex++;
		    }
		    else
		    {
		        if (frame > keyEvent.Frame)
		        {
		            Logger.a("KeyEventStream::ReadEvent: missed events, frame=" + frame + ", event=" + keyEvent.Frame);
		        }
		        return false;
		    }
		    return true;
		}

		public bool A(int frame, out int key, out int value) { return this.ReadKeyEvent(frame, out key, out value); }

		/// <summary>
		/// On any false return state keeps the DoubleVector3.aOu default; the cursor and
		/// missed-event handling match ReadKeyEvent.
		/// </summary>
		public bool ReadStateEvent(int frame, out DoubleVector3 state)
		{
			this.stateFrame = frame;
			state = DoubleVector3.aOu;
			if (this.StateIndex >= this.StateEvents.Count)
			{
				return false;
			}
		    StateEvent stateEvent = this.StateEvents[this.StateIndex];
		    if (stateEvent.Frame == frame)
		    {
		        state = stateEvent.State;
		        this.StateIndex++;
		    }
		    else
		    {
		        if (frame > stateEvent.Frame)
		        {
		            Logger.a("KeyEventStream::ReadState: missed events, frame=" + frame + ", event=" + stateEvent.Frame);
		        }
		        return false;
		    }
		    return true;
		}

		/// <summary>
		/// Moves the cursor back to the first state event whose frame is at or after the given one;
		/// e.g. frames 3, 8, 15 with the cursor past the end and target 8 step back to 15 and 8,
		/// stop on 3, and settle at index 1. If the last event is earlier than the target, the
		/// cursor stays past the end.
		/// </summary>
		public void RewindState(int frame)
		{
			this.stateFrame = frame;
			if (this.StateEvents.Count == 0)
			{
				return;
			}
			if (this.StateIndex >= this.StateEvents.Count)
			{
				this.StateIndex = this.StateEvents.Count - 1;
				if (this.StateEvents[this.StateIndex].Frame < frame)
				{
					this.StateIndex++;
					return;
				}
			}
			bool searching;
			do
			{
				searching = true;
				this.StateIndex--;
				if (this.StateIndex < 0)
				{
					this.StateIndex = 0;
					searching = false;
				}
				else
				{
				    StateEvent stateEvent = this.StateEvents[this.StateIndex];
				    int eventFrame = stateEvent.Frame;
				    if (eventFrame < frame)
				    {
				        this.StateIndex++;
				        searching = false;
				    }
				}
			}
			while (searching);
		}

		public void D(int frame) { this.RewindKey(frame); }

		/// <summary>
		/// Same backward search as RewindState, applied to the key list and the key cursor.
		/// </summary>
		public void RewindKey(int frame)
		{
			this.keyFrame = frame;
			if (this.GetEventCount() == 0)
			{
				return;
			}
			if (this.EventIndex >= this.GetEventCount())
			{
				this.EventIndex = this.GetEventCount() - 1;
				if (this.KeyEvents[this.EventIndex].Frame < frame)
				{
					this.EventIndex++;
					return;
				}
			}
			bool searching;
			do
			{
				searching = true;
				this.EventIndex--;
				if (this.EventIndex < 0)
				{
					this.EventIndex = 0;
					searching = false;
				}
				else
				{
				    KeyEvent keyEvent = this.KeyEvents[this.EventIndex];
				    if (keyEvent.Frame < frame)
				    {
				        this.EventIndex++;
				        searching = false;
				    }
				}
			}
			while (searching);
		}

		/// <summary>
		/// Serialized as field 1; the constructor sets it to 2, and only this class or a subclass
		/// can change it.
		/// </summary>
		[ProtoMember(1)]
		public int FormatVersion {
            get
            {
			    return this.formatVersion;
            }
            protected set
            {
                formatVersion = value;
            }
		}
	}
}
