/*
 * A single-line text field configured from markup attributes. Load reads limits, a character
 * constraint, colors, padding and skin textures into the current style, and Draw renders the field
 * on each GUI pass. Each Draw compares the text the Unity field returns with Text; on a change it
 * stores the edit, filters it through Constrain and cuts it to MaxChars. RequestFocus only sets a
 * flag that the next Draw acts on, restoring the caret from the indices saved at the last edit.
 * Focus changes, losing focus after an edit, and Return with a resolved enter button are reported
 * through the two callbacks and a deferred root action.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml;
using i;
using Magic.Gui.Unity.Reader;
using UnityEngine;

namespace Magic.Gui.Unity.Controls
{
    public class TextInput : TextControl
    {
        /// <summary>
        /// Raised with this control from Draw when keyboard focus leaves the field after it has
        /// been edited; focus moving away without an edit does not raise it.
        /// </summary>
        public Action<TextInput> FocusLost;
        /// <summary>
        /// Raised from Draw with true when the field gains focus and with false when it loses it,
        /// once per transition; the state is only tracked while a handler is set.
        /// </summary>
        public Action<bool> FocusChanged;
        /// <summary>
        /// Checked by Constrain: "digits", "nickname", "email" and "zip" each select a filter, and
        /// any other value only strips newlines.
        /// </summary>
        public string Constraint;
        public bool DisplayAsPassword;
        /// <summary>
        /// Load defaults this to int.MaxValue, so Draw cuts nothing unless the markup sets
        /// maxChars.
        /// </summary>
        public int MaxChars;
        /// <summary>
        /// Only IsLengthValid reads this; typing below it is not blocked.
        /// </summary>
        public int MinChars;

        private Button buttonEnter;
        /// <summary>
        /// Id of the enter button from the enterState attribute; ResolveEnterButton empties it
        /// after one lookup.
        /// </summary>
        private string buttonEnterId;
        private Color? cursorColor = null;
        /// <summary>
        /// Keyboard control id captured at the first edit. Draw clears it and raises FocusLost when
        /// keyboard control moves elsewhere, and the Return key is only honoured while it matches.
        /// </summary>
        private int? currentInputFieldId;
        /// <summary>
        /// Caret and selection are moved to the end of the text after each edit and applied to the
        /// editor when a forced focus is handled.
        /// </summary>
        private int editorCursorIndex;
        private int editorSelectionIndex;
        /// <summary>
        /// Control id taken in Load and used in Draw to read arrow key events for this control.
        /// </summary>
        private int focusControl;
        /// <summary>
        /// Set by RequestFocus and consumed by the next Draw.
        /// </summary>
        private bool forcedFocus;
        private Color? selectionColor = null;
        private Color textInputDisabledColor;
        /// <summary>
        /// Last focus state reported through FocusChanged, so the callback fires on changes and not
        /// on every frame.
        /// </summary>
        private bool wasFocused;
        /// <summary>
        /// Unity's text editor state for the focused field; it is only set once a forced focus is
        /// handled, so HandleFocusLost checks it for null.
        /// </summary>
        private TextEditor editor;

        /// <summary>
        /// Text the Unity field returned on this pass; a value that differs from Text marks an
        /// edit.
        /// </summary>
        private string textBuffer;

        /// <summary>
        /// Initializes a new instance of the <see cref="TextInput" /> class.
        /// </summary>
        /// <param name="state">MagicState reference.</param>
        /// <param name="node">XmlNode to be parsed.</param>
        private TextInput(State state, XmlNode node)
            : base(state, node, "textfield")
        {
            if (node == null)
            {
                return;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TextInput" /> class.
        /// </summary>
        public TextInput(TextInput textInput)
            : base(textInput)
        {
        }

        public Color GetDisabledColor()
        {
            return this.textInputDisabledColor;
        }

        public override void SetEnabled(bool enabled)
        {
            base.SetEnabled(enabled);
            // Swaps the drawing color between the base default and the disabled color from Load.
            this.Color = enabled ? this.defaultColor : this.GetDisabledColor();
        }

        /// <summary>
        /// Initializes all components.
        /// </summary>
        public override void Load()
        {
            base.Load();

            //Redundancy test
            if (this.Model == null)
            {
                return;
            }

            // Get the controlID
            this.focusControl = GUIUtility.GetControlID(FocusType.Keyboard);

            // Gets wanted attributes
            GuiReader.GetBool(this.Model, "displayAsPassword", out this.DisplayAsPassword, false);
            // An empty enterState leaves no button to resolve.
            GuiReader.GetString(this.Model, "enterState", out this.buttonEnterId, string.Empty);
            GuiReader.GetInt(this.Model, "minChars", out this.MinChars, 0);
            // int.MaxValue means there is no upper limit for the cut in Draw or for IsLengthValid.
            GuiReader.GetInt(this.Model, "maxChars", out this.MaxChars, int.MaxValue);
            GuiReader.GetString(this.Model, "constrain", out this.Constraint, string.Empty);
            string textSelectedColor;
            GuiReader.GetString(this.Model, "selectedColor", out textSelectedColor, string.Empty);
            string textCursorColor;
            GuiReader.GetString(this.Model, "cursorColor", out textCursorColor, string.Empty);
            string selecionColorString;
            GuiReader.GetString(this.Model, "selectionColor", out selecionColorString, string.Empty);
            string disabledColor;
            GuiReader.GetString(this.Model, "disabledColor", out disabledColor, string.Empty);

            // Translate text alignment
            this.CurrentStyle.alignment = this.CurrentStyle.alignment == TextAnchor.UpperLeft
                                       ? TextAnchor.MiddleLeft
                                       : this.CurrentStyle.alignment == TextAnchor.UpperCenter
                                       ? TextAnchor.MiddleCenter
                                       : TextAnchor.MiddleRight;

            // Parse selected color
            if (!string.IsNullOrEmpty(textSelectedColor))
            {
                // The selected color is used for hover, on-normal and focused text, so the field
                // shows it while focused or hovered.
                this.CurrentStyle.hover.textColor =
                this.CurrentStyle.onNormal.textColor =
                this.CurrentStyle.focused.textColor = GuiHelper.ParseColor(textSelectedColor);
            }

            // Parse cursor color
            if (!string.IsNullOrEmpty(textCursorColor))
            {
                // Kept aside and only applied to the skin while this field is drawn in Draw.
                this.cursorColor = GuiHelper.ParseColor(textCursorColor);
            }

            // Parse selection color
            if (!string.IsNullOrEmpty(selecionColorString))
            {
                this.selectionColor = GuiHelper.ParseColor(selecionColorString);
            }

            // Parse disabled color
            this.textInputDisabledColor = this.Color;
            // Without a disabledColor attribute, the disabled color equals the color the control
            // has at this point.
            if (!string.IsNullOrEmpty(disabledColor))
            {
                this.textInputDisabledColor = GuiHelper.ParseColor(disabledColor);
            }

            // Parse horizontal padding
            float? paddingLeft;
            float? paddingRight;
            GuiReader.GetFloat(this.Model, "paddingLeft", out paddingLeft);
            GuiReader.GetFloat(this.Model, "paddingRight", out paddingRight);

            // Missing padding keeps the style's value; a fractional value is truncated by the
            // cast, so 3.7 becomes 3.
            this.CurrentStyle.padding.left = (int)(paddingLeft.HasValue
                                                   ? paddingLeft.Value
                                                   : this.CurrentStyle.padding.left);
            this.CurrentStyle.padding.right = (int)(paddingRight.HasValue
                                                    ? paddingRight.Value
                                                    : this.CurrentStyle.padding.right);

            // Create backgrounds and set borders
            Dictionary<string, string> textureDictionary = new Dictionary<string, string>();

            string borderSkin;
            string focusSkin;

            GuiReader.GetString(this.Model, "borderSkin", out borderSkin, string.Empty);
            GuiReader.GetString(this.Model, "focusSkin", out focusSkin, string.Empty);

            // Both skins write their Embed parameters into the same dictionary, so keys from
            // focusSkin replace same-named keys from borderSkin before the scale grid is read
            // below.
            Texture2D texture = GuiHelper.LoadTextureAttributes(this.State, borderSkin, textureDictionary, true);
            Texture2D texture2 = GuiHelper.LoadTextureAttributes(this.State, focusSkin, textureDictionary, true);

            // The border skin is the idle background, and the focus skin covers hover, focused and
            // on-normal; a skin that fails to load keeps the existing background.
            this.CurrentStyle.normal.background = texture ?? this.CurrentStyle.normal.background;
            this.CurrentStyle.hover.background = texture2 ?? this.CurrentStyle.hover.background;
            this.CurrentStyle.focused.background = texture2 ?? this.CurrentStyle.focused.background;
            this.CurrentStyle.onNormal.background = texture2 ?? this.CurrentStyle.onNormal.background;

            if (texture != null)
            {
                // Only the border texture's size is used to turn the scaleGrid values into border
                // offsets.
                GuiHelper.ReadScaleGrid(textureDictionary, texture, this.CurrentStyle.border);
            }

            this.SetMaxSize(160, 22);
        }

        protected override bool IsDraggable
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Override to handle focus
        /// </summary>
        protected override void RequestFocus()
        {
            base.RequestFocus();
            // Focus is not given here; the next Draw focuses the field by its name after creating
            // it.
            this.forcedFocus = true;
        }

        protected override void HandleFocusLost()
        {
            base.HandleFocusLost();
            if (this.editor != null)
            {
                // Lets the editor drop its own focus state as well.
                this.editor.OnLostFocus();
            }
        }

        /// <summary>
        /// Draw this instance.
        /// </summary>
        public override void Draw()
        {
            base.Draw();
            // When rendering is disabled, the control is disabled or a modal state blocks it, the
            // text is drawn as a plain label instead of an editable field, masked for passwords.
            if (this.IsRenderingDisabled || (!this.IsEnabled) || this.State.IsDisabledByModalState)
            {
                GUI.enabled = true;
                GUI.Label(this.screenRect, this.FilterText(this.DisplayAsPassword, this.Text), this.CurrentStyle);
                return;
            }

            Color? oldCursor = null;
            Color? oldSelection = null;
            // The skin's cursor and selection colors are global, so they are saved, set only for
            // this field, and restored after the field is drawn; an unset override keeps the
            // current value.
            if (this.cursorColor.HasValue || this.selectionColor.HasValue)
            {
                oldCursor = MagicApplication.ActivePlatformState.GuiSkin.settings.cursorColor;
                oldSelection = MagicApplication.ActivePlatformState.GuiSkin.settings.selectionColor;
                GUI.skin.settings.cursorColor = this.cursorColor.HasValue
                                                ? this.cursorColor.Value
                                                : GUI.skin.settings.cursorColor;
                GUI.skin.settings.selectionColor = this.selectionColor.HasValue
                                                   ? this.selectionColor.Value
                                                   : GUI.skin.settings.selectionColor;
            }

            if (this.Text == null)
            {
                // Null text becomes an empty string, so the comparison and length checks below
                // always work on a string.
                this.Text = string.Empty;
            }

            // Naming the next control lets focus be set and read by Id.
            GUI.SetNextControlName(this.Id);

            // The field returns the edited text, which is compared with Text below to detect an
            // edit.
            this.textBuffer = this.DisplayAsPassword
                                      ? GUI.PasswordField(
                                          this.screenRect,
                                          this.Text,
                                          '*',
                                          this.ToGuiStyle(this.CurrentStyle))
                                      : GUI.TextField(
                                          this.screenRect, this.Text, this.ToGuiStyle(this.CurrentStyle));

            if (this.forcedFocus)
            {
                this.forcedFocus = false;

                GUI.FocusControl(this.Id);
                // Focus is taken on this same pass, so keyboardControl now refers to this field
                // and its editor state can be fetched; the caret is then put back where the last
                // edit left it.
                this.editor = (TextEditor)GUIUtility.GetStateObject(
                    typeof(TextEditor),
                    GUIUtility.keyboardControl);
                this.editor.SelectNone();

                this.editor.pos = this.editorCursorIndex;
                this.editor.selectPos = this.editorSelectionIndex;
            }

            // On focus check
            if (this.FocusChanged != null)
            {
                // Each branch fires only on a change of focus, so a field that stays focused
                // reports once.
                if (GUI.GetNameOfFocusedControl() == this.Id && !this.wasFocused)
                {
                    this.wasFocused = true;
                    this.FocusChanged(this.wasFocused);
                }
                else if (GUI.GetNameOfFocusedControl() != this.Id && this.wasFocused)
                {
                    this.wasFocused = false;
                    this.FocusChanged(this.wasFocused);
                }
            }

            // Example: with Text "abc", typing d makes the buffer "abcd"; the caret goes to 4, and
            // Text becomes "abcd" before it is filtered and cut.
            if (this.textBuffer != this.Text)
            {
                // Setting caret position to end of the string
                this.editorCursorIndex = this.textBuffer.Length;
                this.editorSelectionIndex = this.textBuffer.Length;

                this.Text = this.textBuffer;

                if (!this.currentInputFieldId.HasValue)
                {
                    // Only the first edit records the field id; later edits keep it until focus
                    // moves away.
                    this.currentInputFieldId = GUIUtility.keyboardControl;
                }

                // Constrain runs before the length cut, so removed characters do not count toward
                // MaxChars.
                this.Constrain();

                if (this.Text != null && this.Text.Length > this.MaxChars)
                {
                    // With MaxChars 5, pasting "abcdefg" leaves "abcde".
                    this.Text = this.Text.Substring(0, this.MaxChars);
                }
            }
            else if (this.currentInputFieldId.HasValue)
            {
                // Reached only when nothing changed on this pass; focus moving off the edited
                // field clears the id and raises FocusLost once.
                if (GUIUtility.keyboardControl != this.currentInputFieldId)
                {
                    this.currentInputFieldId = null;
                    if (this.FocusLost != null)
                    {
                        this.FocusLost(this);
                    }
                }
            }

            // Both values are saved together above, so checking both restores exactly when they
            // were saved.
            if (oldCursor.HasValue && oldSelection.HasValue)
            {
                GUI.skin.settings.cursorColor = oldCursor.Value;
                GUI.skin.settings.selectionColor = oldSelection.Value;
            }

            // Handle input enter
            if (this.buttonEnter != null && this.buttonEnter.IsEnabled && this.buttonEnter.IsVisible
                && this.buttonEnter.OnAction != null)
            {
                // Return on key-up triggers the button only while the edited field still holds
                // keyboard control; the action is queued on RootNode.GuiAction instead of running
                // during drawing.
                if (GUIUtility.keyboardControl == this.currentInputFieldId && Event.current.type == EventType.KeyUp
                    && Event.current.keyCode == KeyCode.Return)
                {
                    RootNode.GuiAction = () => this.ExecuteButtonEnter();
                }
            }

            if (this.NavigationSupported)
            {
                Event current = Event.current;
                if (current != null)
                {
                    // Up and down key-ups are consumed so the field does not act on them, then
                    // passed to the navigation handler.
                    EventType typeForControl = current.GetTypeForControl(this.focusControl);
                    if (typeForControl == EventType.KeyUp)
                    {
                        if (current.keyCode == KeyCode.UpArrow || current.keyCode == KeyCode.DownArrow)
                        {
                            // Use up down arrows when navigation enabled
                            Event.current.Use();
                            this.HandleKeyInput(current.keyCode);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies password filter if required.
        /// </summary>
        private string FilterText(bool isPassword, string text)
        {
            // Masks each character with an asterisk; null text gives an empty string when masked.
            return isPassword ? new string('*', text == null ? 0 : text.Length) : text;
        }

        protected override void ResolveEnterButton(int width, int height, bool hasWidth)
        {
            base.ResolveEnterButton(width, height, hasWidth);
            // The lookup runs once: afterwards the id is emptied whether it succeeded or not, and
            // a button set earlier is kept.
            if (this.buttonEnter != null || string.IsNullOrEmpty(this.buttonEnterId))
            {
                return;
            }

            this.buttonEnter = this.ParentRoot.GetControlById<Button>(this.buttonEnterId);
            if (this.buttonEnter == null)
            {
                global::Client.Logger.Error(LogCat.GUI, string.Format("Failed to set '{0}' as button enter for input '{1}'", this.buttonEnterId, this.Id), null);
            }

            this.buttonEnterId = string.Empty;
        }

        /// <summary>
        /// Outgoing debugging data.
        /// </summary>
        public override string ToString()
        {
            // The enter part shows only while the id is unresolved, because ResolveEnterButton
            // empties it.
            return base.ToString() + " password " + this.DisplayAsPassword.ToString().ToLower() +
                   (this.buttonEnterId.Length == 0 ? string.Empty : " enter " + this.buttonEnterId);
        }

        public void SetText(string value)
        {
            // Setting both keeps the buffer matching Text until the next Draw reads the field
            // again.
            this.Text = value;
            this.textBuffer = value;
        }

        public static Control Create(State state, XmlNode node)
        {
            // Returns null for a null node or for any other element name.
            return node != null && node.Name == "mx:TextInput" ? new TextInput(state, node) : null;
        }

        public bool IsLengthValid()
        {
            // Null text is invalid. With MinChars 3 and MaxChars 10, "ab" fails, "abc" passes and
            // eleven characters fail.
            bool isTextOkay = this.Text != null && this.Text.Length >= this.MinChars && !(this.Text.Length > this.MaxChars);

            return isTextOkay;
        }

        public void SetEnterButton(Button buttonEnter)
        {
            // A null button leaves any existing enter button in place.
            if (buttonEnter == null)
            {
                return;
            }

            this.buttonEnter = buttonEnter;
        }

        private void Constrain()
        {
            if (string.IsNullOrEmpty(this.Text))
            {
                return; // If there is no data, there is nothing to do
            }

            // The nickname, email and zip filters test only the last character and drop it if bad;
            // the digits filter removes every non-digit instead, so "12a3" becomes "123".
            char last = this.Text[this.Text.Length - 1];

            if (this.Constraint == "digits")
            {
                // Numbers only
                this.Text = Regex.Replace(this.Text, @"\D",  string.Empty);
            }
            else if (this.Constraint == "nickname")
            {
                // allows 0-9, a-z, A-Z, and underscore
                bool isNicknameValid = (last >= '0' && last <= '9') ||
                                       (last >= 'a' && last <= 'z') ||
                                       (last >= 'A' && last <= 'Z') ||
                                       last == '_';

                // For example, "bob!" becomes "bob".
                if (!isNicknameValid)
                {
                    this.Text = this.Text.Substring(0, this.Text.Length - 1); // if invalid character, get rid of it
                }
            }
            else if (this.Constraint == "email")
            {
                // allows 0-9, a-z, A-Z, hyphen, underscore, at sign, and period.
                bool isEmailChar = (last >= '0' && last <= '9') ||
                                   (last >= 'a' && last <= 'z') ||
                                   (last >= 'A' && last <= 'Z') ||
                                   last == '-' || last == '_' || last == '@' ||
                                   last == '.';

                if (!isEmailChar)
                {
                    this.Text = this.Text.Substring(0, this.Text.Length - 1); // if invalid character, get rid of it
                }
            }
            else if (this.Constraint == "zip")
            {
                // allows 0-9, a-z, A-Z, and hyphen and space. Space only good here, use format function to make
                // Canadian postal codes viewable properly.
                bool isZipChar = (last >= '0' && last <= '9') ||
                                 (last >= 'a' && last <= 'z') ||
                                 (last >= 'A' && last <= 'Z') ||
                                 last == '-' || last == ' ';

                if (!isZipChar)
                {
                    this.Text = this.Text.Substring(0, this.Text.Length - 1); // if invalid character, get rid of it
                }
            }
            else
            {
                // If there is no constrain, remove newline
                this.Text = this.Text.Replace("\n",  string.Empty);
            }
        }

        private void ExecuteButtonEnter()
        {
            // Runs from the queued root action after drawing; the button's action was checked to
            // be non-null when it was queued.
            this.buttonEnter.OnAction(this.buttonEnter);
        }
    }
}
