/*
 * Static helpers that build Unity GUI pieces from markup values: color strings, font names and
 * styles, debug styles, and texture references. Texture loading follows one path.
 * LoadTextureAttributes strips the reference and reads an Embed(...) parameter list into a
 * caller's dictionary. FindAndLoadTexture then tries each resource variant folder in turn, and
 * ReadScaleGrid turns the same dictionary into border offsets for the loaded texture. The two
 * debug styles are created lazily and cached in static fields, and ParseColor consults the shared,
 * writable NamedColors table.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using i;
using Magic.Gui.Unity.Controls;
using UnityEngine;

namespace Magic.Gui.Unity.Reader
{
    public static class GuiHelper
    {
        public const string DefaultFontName = "Ubuntu";

        /// <summary>
        /// Cached on first request; later calls return the same instance.
        /// </summary>
        private static GUIStyle green;
        private static GUIStyle red;

        /// <summary>
        /// Lookups use the default case-sensitive comparer, so only lowercase names match;
        /// ParseColor falls back to this table when a value is not a hex string.
        /// </summary>
        public static Dictionary<string, Color> NamedColors = new Dictionary<string, Color>
                                                            {
                                                                { "black", new Color(0.0f, 0.0f, 0.0f) },
                                                                { "gray", new Color(0.5f, 0.5f, 0.5f) },
                                                                { "maroon", new Color(0.5f, 0.0f, 0.0f) },
                                                                { "red", new Color(1.0f, 0.0f, 0.0f) },
                                                                { "green", new Color(0.0f, 0.5f, 0.0f) },
                                                                { "lime", new Color(0.0f, 1.0f, 0.0f) },
                                                                { "olive", new Color(0.5f, 0.5f, 0.0f) },
                                                                { "yellow", new Color(1.0f, 1.0f, 0.0f) },
                                                                { "navy", new Color(0.0f, 0.0f, 0.5f) },
                                                                { "blue", new Color(0.0f, 0.0f, 1.0f) },
                                                                { "purple", new Color(0.5f, 0.0f, 0.5f) },
                                                                { "magenta", new Color(1.0f, 0.0f, 1.0f) },
                                                                { "teal", new Color(0.0f, 0.5f, 0.5f) },
                                                                { "aqua", new Color(0.0f, 1.0f, 1.0f) },
                                                                { "silver", new Color(0.75f, 0.75f, 0.75f) },
                                                                { "white", new Color(1.0f, 1.0f, 1.0f) }
                                                            };

        /// <summary> Returns a preset GUI style for debugging </summary>
        public static GUIStyle GetGreenStyle()
        {
            if (green == null)
            {
                // A border of 1 on each side makes the 3x3 texture's solid ring stretch into a
                // thin outline around a clear middle.
                green = new GUIStyle { normal = { background = CreateColorTexture(Color.green) } };
                green.border.right = green.border.left = green.border.bottom = green.border.top = 1;
            }

            return green;
        }

        /// <summary> Returns a preset GUI style for debugging </summary>
        public static GUIStyle GetRedStyle()
        {
            if (red == null)
            {
                // Same outline style as the green one, in red.
                red = new GUIStyle { normal = { background = CreateColorTexture(Color.red) } };
                red.border.right = red.border.left = red.border.bottom = red.border.top = 1;
            }

            return red;
        }

        /// <summary>
        /// Returns whether arrow key navigation should be supported: not on iPhone or Android,
        /// and only when GUI navigation is enabled.
        /// </summary>
        public static bool IsNavigationEnabled()
        {
            return Application.platform != RuntimePlatform.IPhonePlayer &&
                   Application.platform != RuntimePlatform.Android &&
                   RootNode.GuiNavigationEnabled;
        }

        public static GUIStyle GetStyle(string key)
        {
            // The skin's style is copied, so callers can change the result without altering the
            // shared skin.
            GUIStyle style = MagicApplication.ActivePlatformState.GuiSkin.FindStyle(key);
            if (style == null)
            {
                global::Client.Logger.Error(LogCat.GUI, "GuiHelper: failed to get style '" + key + "'", null);
            }

            return new GUIStyle(style);
        }

        public static TType FindControl<TType>(string id, State state) where TType : Control
        {
            TType instance = null;

            // Looks first for a public field on the state whose name equals the id exactly; a
            // field of another type yields null rather than falling through to the tree search.
            FieldInfo entry =
                state.GetType().GetFields().Where(field => field.Name.Equals(id)).FirstOrDefault();

            if (entry != null)
            {
                instance = entry.GetValue(state) as TType;
            }
            else
            {
                Control control;
                if (state.RootControl != null && (control = state.RootControl as Control) != null)
                {
                    // Otherwise searches all controls of the type under the state's root control
                    // and takes the first one whose Id matches.
                    instance = control.GetAllControlsByType<TType>().Where(c => c.Id == id).FirstOrDefault();
                }
            }

            if (instance == null)
            {
                // A missing control is logged and null is returned.
                global::Client.Logger.Error(
                    string.Format(
                        "{0} '{1}' in state '{2}' does not exist. Please fix RunCheck.cs!",
                        typeof(TType).Name,
                        id,
                        state.GetType().Name),
                    null);
            }

            return instance;
        }

        public static Texture2D CreateColorTexture(Color color)
        {
            // A 3x3 texture with a clear center pixel. Point filtering keeps the edge from
            // blurring when stretched, and Apply(false, true) skips mipmaps and drops the CPU
            // copy, so the pixels cannot be read or changed afterwards.
            Texture2D texture = new Texture2D(3, 3, TextureFormat.ARGB32, false);

            texture.SetPixels(new[]
                              {
                                  color, color, color,
                                  color, Color.clear, color,
                                  color, color, color
                              });

            texture.filterMode = FilterMode.Point;
            texture.Apply(false, true);

            return texture;
        }

        public static void GetFontStyleNames(FontStyle style, out string first, out string second)
        {
            // Inverse of ParseFontStyle: BoldAndItalic gives "bold" and "italic", and Italic gives
            // "normal" and "italic".
            first = style == FontStyle.Normal || style == FontStyle.Italic ? "normal" : "bold";
            second = style == FontStyle.Bold || style == FontStyle.Normal ? "normal" : "italic";
        }

        public static FontStyle ParseFontStyle(string first, string second)
        {
            // Any first value other than "normal" counts as bold, and any second value other than
            // "normal" counts as italic.
            return first == "normal"
                       ? second == "normal" ? FontStyle.Normal : FontStyle.Italic
                       : second == "normal" ? FontStyle.Bold : FontStyle.BoldAndItalic;
        }

        public static Font LoadFont(State cState, string fontName)
        {
            // Fonts are looked up by path inside the asset bundles; the cast yields null if the
            // asset is not a Font.
            string sFontPath = "Fonts/" + fontName + ".ttf";
            return AssetBundleManager.LoadAssetWithDependencies(cState, sFontPath, true) as Font;
        }

        public static Font LoadStyledFont(State cState, string fontName, string bold, string italic)
        {
            string boldness = bold == "bold" ? "B" : "R";
            boldness += italic == "italic" ? "I" : string.Empty;

            string sFontPath = "Fonts/" + fontName + "-" + boldness + ".ttf";
            return AssetBundleManager.LoadAssetWithDependencies(cState, sFontPath, true) as Font;
        }

        public static Texture2D LoadTexture(State state, string source, bool logError = true)
        {
            return LoadTextureAttributes(state, source, null, logError);
        }

        public static Texture2D LoadTextureAttributes(
            State state,
            string source,
            Dictionary<string, string> textureParameters,
            bool logError = true)
        {
            if (string.IsNullOrEmpty(source))
            {
                return null;
            }

            // A leading @ and surrounding spaces are removed; anything not starting with Embed( is
            // taken as a plain resource path.
            source = source.TrimStart('@').Trim();

            Texture2D texture = null;

            if (!source.StartsWith("Embed("))
            {
                texture = FindAndLoadTexture(state, source);
            }
            else
            {
                if (textureParameters == null)
                {
                    // Without a dictionary, only the source value is read, limited to word
                    // characters, slashes and dots: "@Embed(source='ui/box.png')" loads
                    // "ui/box.png".
                    Match sourceMatch = Regex.Match(source, @"source='([\w/\.]+)'");
                    texture = FindAndLoadTexture(state, sourceMatch.Groups[1].Value);
                }
                else
                {
                    // Every key='value' pair is stored, overwriting same-named keys already in the
                    // dictionary, so the caller receives parameters such as the scaleGrid values.
                    IEnumerable<Match> matches = Regex.Matches(source, @"(\w+)='([^']+)'").Cast<Match>();

                    foreach (GroupCollection m in matches.Select(match => match.Groups))
                    {
                        textureParameters[m[1].Value] = m[2].Value;
                    }

                    // A missing source parameter leaves the texture null.
                    if (textureParameters.TryGetValue("source", out source))
                    {
                        texture = FindAndLoadTexture(state, source);
                    }
                }
            }

            if (texture == null && logError)
            {
                global::Client.Logger.Error(LogCat.GUI, string.Format("Failed to load texture '{0}'", source), null);
            }

            return texture;
        }

        public static Color ParseColor(string value)
        {
            Color color = new Color();
            // Accepts #RRGGBB or #RRGGBBAA. "#FF800080" gives r 1, g and a 128/255 (about 0.502)
            // and b 0; a missing alpha pair means opaque.
            Match m = Regex.Match(value, @"^#(\w{2})(\w{2})(\w{2})(|\w{2})$");

            if (!string.IsNullOrEmpty(m.Value))
            {
                color.r = int.Parse(m.Groups[1].Value, NumberStyles.AllowHexSpecifier) / 255.0f;
                color.g = int.Parse(m.Groups[2].Value, NumberStyles.AllowHexSpecifier) / 255.0f;
                color.b = int.Parse(m.Groups[3].Value, NumberStyles.AllowHexSpecifier) / 255.0f;
                color.a = string.IsNullOrEmpty(m.Groups[4].Value)
                              ? 1f
                              : int.Parse(m.Groups[4].Value, NumberStyles.AllowHexSpecifier) / 255.0f;
            }
            else if (!NamedColors.TryGetValue(value, out color))
            {
                // A failed lookup leaves the out value at the default Color, with all components
                // 0, which is returned after logging.
                global::Client.Logger.Error(LogCat.GUI, "invalid color format detected: " + value, null);
            }

            return color;
        }

        public static Color ParseColorOrDefault(string value, Color defaultValue)
        {
            // A null or empty value returns the default without logging.
            return string.IsNullOrEmpty(value) ? defaultValue : ParseColor(value);
        }

        public static void ReadScaleGrid(
            Dictionary<string, string> textureDictionary,
            Texture2D texture,
            ref int scaleGridTop,
            ref int scaleGridLeft,
            ref int scaleGridBottom,
            ref int scaleGridRight)
        {
            // Leaves the outputs untouched when either input is null; otherwise each missing key
            // sets its output to 0, following the same rules as the RectOffset overload below.
            if (textureDictionary == null || texture == null)
            {
                return;
            }

            string value;

            scaleGridTop = textureDictionary.TryGetValue("scaleGridTop", out value) ? Convert.ToInt32(value) : 0;
            scaleGridLeft = textureDictionary.TryGetValue("scaleGridLeft", out value) ? Convert.ToInt32(value) : 0;
            scaleGridBottom = textureDictionary.TryGetValue("scaleGridBottom", out value)
                                  ? texture.height - Convert.ToInt32(value)
                                  : 0;
            scaleGridRight = textureDictionary.TryGetValue("scaleGridRight", out value)
                                 ? texture.width - Convert.ToInt32(value)
                                 : 0;
        }

        public static void ReadScaleGrid(
            Dictionary<string, string> textureDictionary,
            Texture2D texture,
            RectOffset border)
        {
            if (textureDictionary == null || texture == null || border == null)
            {
                return;
            }

            string value;

            // Top and left are distances from the top-left corner and are used as given.
            border.top = textureDictionary.TryGetValue("scaleGridTop", out value)
                             ? Convert.ToInt32(value)
                             : 0;
            border.left = textureDictionary.TryGetValue("scaleGridLeft", out value)
                              ? Convert.ToInt32(value)
                              : 0;
            // Bottom and right are given as positions measured from the top-left, so they are
            // turned into distances from the far edges: a 64-pixel-wide texture with
            // scaleGridRight 50 gets border.right 14. A non-numeric value makes Convert.ToInt32
            // throw.
            border.bottom = textureDictionary.TryGetValue("scaleGridBottom", out value)
                                ? texture.height - Convert.ToInt32(value)
                                : 0;
            border.right = textureDictionary.TryGetValue("scaleGridRight", out value)
                               ? texture.width - Convert.ToInt32(value)
                               : 0;
        }

        private static Texture2D FindAndLoadTexture(State state, string source)
        {
            // Backslashes become forward slashes, so both separator styles map to the same bundle
            // path.
            source = source.Replace('\\', '/');

            Texture2D texture = null;
            // Variant folders are tried in their listed order, and the first one that yields a
            // texture wins; an empty list returns null.
            string[] variants = State.Current<ResourceMapper>().Variants;
            for (int i = 0; texture == null && i < variants.Length; i++)
            {
                texture = AssetBundleManager.LoadAssetWithDependencies(state, variants[i] + "/" + source, true) as Texture2D;
            }

            return texture;
        }
    }
}
