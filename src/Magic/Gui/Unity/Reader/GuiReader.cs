using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using Client;
using Magic.Gui.Unity.Controls;
using UnityEngine;

namespace Magic.Gui.Unity.Reader
{
	/// <summary>
	/// Reads a state's layout, Assets/Gui/&lt;layout&gt;.mxml: nested elements named after the
	/// control types (mx:Canvas, mx:Label, mx:LabelLocalized, mx:Text, mx:Button, mx:RadioButton,
	/// mx:Image, mx:HSlider, mx:TextInput) with id, x, y, width, height (pixels relative to the parent),
	/// text/label, source and the other attributes the controls read. An element with
	/// includeIn="a,b" is built only when one of those names is among the keys the state passes.
	/// The tree becomes the state's RootControl, and each public control field of the state is
	/// set to the control whose id is the field's name.
	/// </summary>
	public static class GuiReader
	{
		public static string LayoutPath(string layoutName)
		{
			return Path.Combine(Application.dataPath, "Gui", layoutName + ".mxml");
		}

		public static GuiLayout LoadState(State state, string layoutName, List<string> keys)
		{
			Canvas root = null;
			string path = LayoutPath(layoutName);
			if (File.Exists(path))
			{
				XmlDocument document = new XmlDocument();
				document.Load(path);
				root = Build(state, document.DocumentElement, layoutName, keys ?? new List<string>()) as Canvas;
			}
			if (root == null)
			{
				global::Client.Logger.Error(LogCat.GUI, "GuiReader: no layout with a root canvas at '" + path + "'", null);
				root = new Canvas(state, null);
				root.LayoutName = layoutName;
			}
			root.PerformLayout();
			state.RootControl = root;
			BindFields(state, root);
			return root;
		}

		private static Control Build(State state, XmlElement element, string layoutName, List<string> keys)
		{
			string includeIn = element.GetAttribute("includeIn");
			if (includeIn.Length > 0 && !includeIn.Split(',').Any(k => keys.Contains(k.Trim())))
			{
				return null;
			}
			string typeName = element.LocalName == "HSlider" ? "Slider" : element.LocalName;
			Type type = typeof(Control).Assembly.GetType(typeof(Control).Namespace + "." + typeName);
			if (type == null || !typeof(Control).IsAssignableFrom(type))
			{
				global::Client.Logger.Error(LogCat.GUI, "GuiReader: unknown control '" + element.Name + "' in " + layoutName, null);
				return null;
			}
			Control control = (Control)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
				null, new object[] { state, element }, CultureInfo.InvariantCulture);
			control.LayoutName = layoutName;
			control.Load();
			foreach (XmlElement childElement in element.ChildNodes.OfType<XmlElement>())
			{
				Control child = Build(state, childElement, layoutName, keys);
				if (child != null)
				{
					control.AddChild(child);
				}
			}
			return control;
		}

		/// <summary>Sets each public control field of the state to the control of that id; a missing one is an error unless [OptionalField], which is then null.</summary>
		private static void BindFields(State state, Control root)
		{
			foreach (FieldInfo field in state.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
			{
				if (!typeof(Control).IsAssignableFrom(field.FieldType))
				{
					continue;
				}
				Control control = root.GetAllControlsByType<Control>().FirstOrDefault(c => c.Id == field.Name && field.FieldType.IsInstanceOfType(c));
				if (control != null || field.IsDefined(typeof(OptionalField), true))
				{
					// An optional control this layout variant leaves out is null, not the one of an earlier variant.
					field.SetValue(state, control);
				}
				else
				{
					global::Client.Logger.Error(LogCat.GUI, string.Format("GuiReader: {0} '{1}' missing in layout '{2}'", field.FieldType.Name, field.Name, root.LayoutName), null);
				}
			}
		}

		// ---- attributes ------------------------------------------------------------------------

		public static void GetString(XmlNode node, string name, out string value, string defaultValue)
		{
			XmlAttribute attribute = node == null || node.Attributes == null ? null : node.Attributes[name];
			value = attribute != null ? attribute.Value : defaultValue;
		}

		public static void GetBool(XmlNode node, string name, out bool value, bool defaultValue)
		{
			string text;
			GetString(node, name, out text, null);
			value = text == null ? defaultValue : text == "true";
		}

		public static void GetInt(XmlNode node, string name, out int value, int defaultValue)
		{
			string text;
			GetString(node, name, out text, null);
			if (text == null || !int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
			{
				value = defaultValue;
			}
		}

		public static void GetFloat(XmlNode node, string name, out float? value)
		{
			string text;
			GetString(node, name, out text, null);
			float parsed;
			value = text != null && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out parsed) ? parsed : (float?)null;
		}

		// Other names of LoadState.
		public static GuiLayout A(State state, string layoutName, List<string> keys) { return LoadState(state, layoutName, keys); }
		public static GuiLayout A(State state, string layoutName) { return LoadState(state, layoutName, null); }
		public static GuiLayout Load(State state, string layoutName, List<string> keys) { return LoadState(state, layoutName, keys); }
		public static GuiLayout Load(State state, string layoutName) { return LoadState(state, layoutName, null); }
		public static GuiLayout LoadGui(State state, string layoutName, List<string> keys) { return LoadState(state, layoutName, keys); }
		public static GuiLayout Read(State state, string layoutName, List<string> keys) { return LoadState(state, layoutName, keys); }
		public static GuiLayout Read(State state, string layoutName) { return LoadState(state, layoutName, null); }
		public static GuiLayout ReadLayout(State state, string layoutName, List<string> keys) { return LoadState(state, layoutName, keys); }
		public static GuiLayout ReadMenuScreen(State state, string layoutName, List<string> keys) { return LoadState(state, layoutName, keys); }
		public static GuiLayout LoadDesignForState(State state, string layoutName, List<string> keys) { return LoadState(state, layoutName, keys); }
		public static GuiLayout GetGuiBuilder(State state, string layoutName, List<string> keys) { return LoadState(state, layoutName, keys); }
		public static GuiLayout LoadSkin(State state, string layoutName, List<string> keys) { return LoadState(state, layoutName, keys); }
		public static GuiLayout Show(State state, string layoutName, List<string> keys) { return LoadState(state, layoutName, keys); }
		public static GuiLayout ReadPopulateGui(State state, string layoutName) { return LoadState(state, layoutName, null); }
		public static GuiLayout CreateInstance(State state, string layoutName) { return LoadState(state, layoutName, null); }
		public static GuiLayout getStateFromXmlObject(State state, string layoutName, List<string> keys) { return LoadState(state, layoutName, keys); }
	}
}
