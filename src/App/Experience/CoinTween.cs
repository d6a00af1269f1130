/*
 * Animates an XP count on labels in two timed phases. Start arms a timer for firstDuration. When
 * it fires, StartTween runs a SmoothTween from startValue to endValue and calls OnSecondFinished
 * right away. Update, called with elapsed time, advances the tween and all timers. Each tween step
 * writes the truncated value as "N XP" to xpLabel. Once the tween completes, a second timer of
 * secondDuration calls MarkFinished, which sets the finished flag and calls OnFirstFinished.
 */
using System;
using System.Collections.Generic;
using Magic.Gui.Unity.Controls;

namespace App.Experience
{
    public class CoinTween
    {
        public Action OnFirstFinished;
        public Action OnSecondFinished;
        public SteppedInterpolator.TweenCallback updateCallback;
        public float firstDuration;
        /// <summary>
        /// Delay after the tween completes before MarkFinished runs.
        /// </summary>
        public float secondDuration = 0.5f;
        public Action cx { set { OnFirstFinished = value; } }
        /// <summary>
        /// Assigns the same delegate as OnFirstFinished, so setting either replaces the other.
        /// </summary>
        public Action OnFinished { set { OnFirstFinished = value; } }
        public float cz { set { firstDuration = value; } }
        public App.ab.TweenCallback cy { set { updateCallback = new SteppedInterpolator.TweenCallback(value); } }
        public bool A() => IsFinished();
        public float a() => GetRange();
        public float B() => GetTimeFactor();

        private bool finished;
        private float startValue;
        private Label valueLabel;
        private Label xpLabel;
        private bool started;
        private float timeFactor;
        private float endValue;
        private bool wasDone;
        private SmoothTween tween;
        /// <summary>
        /// Pending timers; Update removes each one once its Update returns true.
        /// </summary>
        private List<i.CountdownTimer> timers = new List<i.CountdownTimer>();

        public CoinTween(Label valueLabel, Label xpLabel, float startValue, float endValue, float timeFactor = 1f, Action onCreated = null)
        {
            this.timeFactor = timeFactor;
            this.startValue = startValue;
            this.endValue = endValue;
            this.valueLabel = valueLabel;
            this.xpLabel = xpLabel;
            // Default step handler; the cy setter replaces it.
            updateCallback = new SteppedInterpolator.TweenCallback(OnValueChanged);
            if (onCreated != null)
            {
                onCreated();
            }
        }

        public bool IsFinished()
        {
            return finished;
        }

        public float GetRange()
        {
            return endValue - startValue;
        }

        public float GetTimeFactor()
        {
            return timeFactor;
        }

        public void MarkFinished()
        {
            finished = true;
            if (OnFirstFinished != null)
            {
                OnFirstFinished();
            }
        }

        public void Start()
        {
            i.CountdownTimer timer = new i.CountdownTimer(firstDuration, new Action(StartTween));
            timers.Add(timer);
            timer.Start();
        }

        public void Update(float elapsed)
        {
            UpdateTween();
            // Iterates backwards so removing an element does not skip the next timer.
            for (int index = timers.Count - 1; index >= 0; index--)
            {
                if (timers[index].Update(elapsed))
                {
                    timers.Remove(timers[index]);
                }
            }
        }

        private void OnValueChanged(double value)
        {
            // The cast truncates, so 12.9 is shown as "12 XP".
            int xp = (int)value;
            if (xpLabel != null)
            {
                xpLabel.SetText(xp + " XP");
            }
        }

        private void StartTween()
        {
            tween = new SmoothTween();
            tween.Start(startValue, endValue, updateCallback, timeFactor);
            if (OnSecondFinished != null)
            {
                OnSecondFinished();
            }
        }

        private void UpdateTween()
        {
            if (tween == null)
            {
                return;
            }
            // Both labels are frozen on every update while a tween is running.
            if (valueLabel != null)
            {
                valueLabel.Frozen = true;
            }
            if (xpLabel != null)
            {
                xpLabel.Frozen = true;
            }
            bool done = tween.Update();
            // On the first update after StartTween only started is set, so completion is checked
            // from the second update onward.
            if (!started)
            {
                started = true;
            }
            else if (done && !wasDone)
            {
                // Clearing the tween makes later UpdateTween calls return early, so only one
                // finish timer is created.
                tween = null;
                i.CountdownTimer timer = new i.CountdownTimer(secondDuration, new Action(MarkFinished));
                timers.Add(timer);
                timer.Start();
            }
            // Remembers the previous result, so the finish branch reacts only to the change from
            // not done to done.
            wasDone = done;
        }
    }
}
