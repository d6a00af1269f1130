/*
 * Two UI animations advanced by per-frame Update calls. ControlTween moves a control and its
 * descendants to a target y at constant speed, with one delay before moving and another before
 * OnComplete. FadeToggle slides a canvas between an open y and the screen height, tracking
 * progress in parentAlpha from 0 (closed) to 1 (open) and the pending direction in draw. Its State
 * helpers mark the state busy and defer the state's next step by switchTime.
 */
using System;

namespace App.Ui {
    /// <summary>
    /// ControlTween.
    /// </summary>
    public class ControlTween {
        // Attributes:

        public float TargetValue;
        public Action OnComplete;
        public Magic.Gui.Unity.Controls.Control Control;
        public float Duration;
        public float StartDelay;
        public float CompleteDelay;
        private float speed;
        private bool isRunning;
        private bool isActive;
        private i.CountdownTimer fadeInTimer;
        private i.CountdownTimer showTimer;

        // Public:

        public ControlTween( Magic.Gui.Unity.Controls.Control control, float duration, float targetValue, Action callback, float fadein = 0, float fadeout = 0 ) {
            this.StartDelay = fadein;
            this.CompleteDelay = fadeout;
            this.Control = control;
            this.Duration = duration;
            this.TargetValue = targetValue;
            this.OnComplete = callback;
            this.showTimer = new i.CountdownTimer( this.StartDelay, _fadeInCall );

            // Speed uses the control's y at construction, not at Start: y 100, target 40 and
            // duration 0.5 give -120 per second.
            var from = this.Control.LocalRect.y;
            var distance = this.TargetValue - from;
            var times = distance / this.Duration;
            this.speed = ( times );
        }

        public bool IsRunning {
            get {
                // Returns isActive, so it stays true through both delays until the completion
                // callback.
                return this.isActive;
            }
        }

        public void Start() {
            this.isActive = true;
            this.showTimer.Start();
        }

        public void Update() {
            if ( !this.isActive ) {
                return;
            }

            if ( this.showTimer != null ) {
                // If this update invokes _fadeInCall, the control already moves in the same frame.
                this.showTimer.Update( UnityEngine.Time.deltaTime );
            }

            if ( this.isRunning ) {
                float times = this.speed * UnityEngine.Time.deltaTime;
                // Every descendant gets the same absolute y as the root, not its own offset from
                // it.
                _updateRecursive( this.Control, this.Control.LocalRect.y + times );

                // The end is tested in the direction of travel. With a speed of zero the tween
                // ends at once.
                bool endreachedMin = ( this.speed < 0.0f && this.Control.LocalRect.y <= this.TargetValue );
                bool endreachedMax = ( this.speed > 0.0f && this.Control.LocalRect.y >= this.TargetValue );

                if ( endreachedMin || endreachedMax || this.speed == 0.0f ) {
                    this.Control.LocalRect.y = this.TargetValue;

                    this.isRunning = false;
                    this.fadeInTimer = new i.CountdownTimer( this.CompleteDelay, _fadeOutCall );
                    this.fadeInTimer.Start();
                    // Returning skips the new timer's update, so the completion delay starts
                    // counting on the next frame.
                    return;
                }
            }

            if ( this.fadeInTimer != null ) {
                this.fadeInTimer.Update( UnityEngine.Time.deltaTime );
            }
        }

        private void _fadeOutCall() {
            this.fadeInTimer = null;
            this.isActive = false;
            if ( this.OnComplete != null ) {
                this.OnComplete();
            }
        }

        private void _fadeInCall() {
            this.isRunning = true;
            this.showTimer = null;
        }

        private void _updateRecursive( Magic.Gui.Unity.Controls.Control c, float y ) {
            c.LocalRect.y = y;
            for (int i = 0; i < c.Childs.Count; i++) {
                _updateRecursive(c.Childs[i], y);
            }
        }
    }

    public class FadeToggle {
        // Constants:

        private const float switchTime = 0.25f;

        // Attributes:

        private bool? draw;
        private float cTime;
        private float cY;
        private Action<float> changeY;
        /// <summary>
        /// Clamp01 makes the ends exactly 0 and 1, which the equality checks in IsOpen, IsClosed
        /// and Update rely on.
        /// </summary>
        private float parentAlpha;
        private Magic.Gui.Unity.Controls.Button target;
        private Action drawCallback;
        private Magic.Gui.Unity.Controls.Canvas parentTarget;
        private Magic.Gui.Unity.Controls.Control targetIcon;
        private float lastTime;

        // Public:

        public FadeToggle( Magic.Gui.Unity.Controls.Button target, Magic.Gui.Unity.Controls.Canvas par, Magic.Gui.Unity.Controls.Control icon = null, Action dr = null, Action<float> change = null ) {
            this.parentTarget = par;
            this.target = target;
            this.targetIcon = icon;
            this.target.callback = this._switchUiWhenClicked;
            this.drawCallback = dr;
            this.parentTarget.Enabled = false;
            this.changeY = change;
            this.lastTime = -1.0f;
        }

        public bool IsClosed {
            get {
                return this.parentAlpha == 0f;
            }
        }

        public bool IsAnimating {
            get {
                return this.parentAlpha > 0.0f && this.parentAlpha < 1.0f;
            }
        }

        public bool IsOpen {
            get {
                return this.parentAlpha == 1.0f;
            }
        }

        public void OpenState<T>( State s ) where T : State {
            s.IsBusy = true;
            Toggle();

            s.Timer.Add( () => {
                s.IsBusy = false;
                s.addChild<T>();
            }, FadeToggle.switchTime );
        }

        public bool TryFinishOpen() {
            // Only a fully open panel is started closing; true tells ToggleWithCallback to wait
            // out the close.
            if ( this.parentAlpha == 1.0f ) {
                this.draw = false;
                this.parentTarget.Enabled = true;
                return true;
            }

            return false;
        }

        public void Toggle() {
            // A running animation is reversed; when idle, a closed panel opens and any other state
            // closes.
            this.draw = this.draw.HasValue ? !this.draw : ( this.parentAlpha == 0.0f );

            this.parentTarget.Enabled = true;

            if( this.drawCallback != null ) {
                this.drawCallback();
            }
        }

        public void CloseState<T>( State s ) where T : State {
            s.IsBusy = true;
            Toggle();

            s.Timer.Add( () => {
                s.IsBusy = false;
                s.Leave<T>();
            }, FadeToggle.switchTime );
        }

        public void ToggleWithCallback( State state, Action call ) {
            state.IsBusy = true;

            // An open panel is closed first and the callback runs after switchTime; otherwise the
            // callback runs at once.
            if ( this.TryFinishOpen() ) {
                state.Timer.Add( () => {
                    state.IsBusy = false;
                    call();
                }, FadeToggle.switchTime );
            }
            else {
                state.IsBusy = false;
                call();
            }
        }

        public void Update( bool force ) {
            if ( this.lastTime < 0.0f ) {
                this.lastTime = Client.Logger.Now;
            }
            float nowTime = Client.Logger.Now - this.lastTime;
            this.lastTime = Client.Logger.Now;

            if ( this.parentTarget == null || this.target == null ) {
                return;
            }

            // While opening or open, if primary controls are enabled and neither the panel nor the
            // button reports HasMouse, Toggle closes the panel or reverses the opening.
            if ( this.draw == true || this.parentAlpha == 1.0f ) {
                if ( F.PressInput.PrimaryControlsEnabled && !this.parentTarget.HasMouse() && !this.target.HasMouse() ) {
                    Toggle();
                }
            }

            if ( !this.draw.HasValue && !force ) {
                return;
            }

            //calc
            if ( !force ) {
                // One full step takes switchTime seconds: a 0.05 s frame changes alpha by 0.2.
                this.parentAlpha = UnityEngine.Mathf.Clamp01( this.parentAlpha + nowTime / FadeToggle.switchTime * ( this.draw.Value ? 1 : -1 ) );
            }
            else {
                // A forced update captures the screen height as the closed y and the panel's
                // current y as the open y, reports the open y through changeY and does not advance
                // alpha.
                this.cTime = UnityEngine.Screen.height;
                this.cY = this.parentTarget.LocalRect.y;
                if ( this.changeY != null ) {
                    changeY( this.cY );
                }
            }

            //remove next-time commit.
            if ( nowTime > 0.0f && this.draw.HasValue ) {
                // draw is cleared only on a frame with elapsed time, so a request made before the
                // first, zero-length interval is not dropped while alpha still sits at an end.
                if ( this.parentAlpha == 0.0f || this.parentAlpha == 1.0f ) {
                    this.draw = null;
                }
            }

            // Linear blend from the closed y to the open y: screen height 1080, open y 200 and
            // alpha 0.5 give 640. Until a forced Update has run, both ends are 0.
            this.parentTarget.SetY( this.cTime * ( 1.0f - this.parentAlpha ) + this.cY * this.parentAlpha );
            this.parentTarget.Enabled = !( parentAlpha == 0.0f );

            //apply.
            if ( this.targetIcon != null ) {
                this.targetIcon.SetRotation( this.parentAlpha * 180.0f, true );
            }
        }

        // Private:

        private void _switchUiWhenClicked( Magic.Gui.Unity.Controls.Button button ) {
            Toggle();
        }
    }
}
