/*
 * Key binding records that pair a Unity KeyCode with a pressed flag; the subclasses differ only in
 * how their constructors choose the key, and all start unpressed.
 */
using UnityEngine;

namespace Client
{
	public class KeyBinding
	{
		public bool IsPressed;

		public KeyCode Key;
	}
	public class HeldKeyBinding : KeyBinding
	{
		public HeldKeyBinding(KeyCode key)
		{
			this.Key = key;
			this.IsPressed = false;
		}
	}
	public class PressedKeyBinding : KeyBinding
	{
		public PressedKeyBinding(KeyCode key)
		{
			this.Key = key;
			this.IsPressed = false;
		}
	}
	public class EscapeKeyBinding : KeyBinding
	{
		public EscapeKeyBinding()
		{
			this.Key = KeyCode.Escape;
			this.IsPressed = false;
		}
	}
}
