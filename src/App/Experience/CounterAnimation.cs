/*
 * Produces stepped number animations. SteppedInterpolator precomputes a fixed array of values
 * leading up to the end value. On each Update it picks the step for the accumulated time and
 * passes that value to the callback. SmoothTween derives a duration from a time factor, builds one
 * interpolator and advances it by Unity's frame time.
 */
using System;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using UnityEngine;

namespace App.Experience
{
    public class SteppedInterpolator
    {
        public int DecimalPlaces;
        private double elapsedTime;
        private int currentStep;
        private double valueRange;
        private double totalDuration;
        private TweenCallback callback;
        private double stepDuration;
        private int stepCount;
        private double[] steps;
        private double currentValue;

        public delegate void TweenCallback(double p0);

        /// <summary>
        /// DecimalPlaces is read inside BuildSteps during construction, so setting it later leaves
        /// the steps unchanged.
        /// </summary>
        public SteppedInterpolator(TweenCallback timeValueCallback, double startValue, double endValue, double totalDuration)
        {
            callback = timeValueCallback;
            this.totalDuration = totalDuration;
            BuildSteps(startValue, endValue, this.totalDuration);
        }

        public double GetCurrentValue()
        {
            return currentValue;
        }

        private void SetCurrentValue(double d)
        {
            currentValue = d;
        }

        /// <summary>
        /// Snaps a raw count down to a fixed set of values. For example, 137 becomes 100, 250
        /// becomes 200, 60 becomes 50, 7 becomes 5, and 3 or 0 becomes 2. The result is never below
        /// 2.
        /// </summary>
        public static int RoundStepCount(int val)
        {
            if (val >= 100)
            {
                return val / 100 * 100;
            }
            if (val >= 50)
            {
                return 50;
            }
            if (val >= 20)
            {
                return 20;
            }
            if (val >= 10)
            {
                return 10;
            }
            if (val >= 5)
            {
                return 5;
            }
            return 2;
        }

        public bool Update(double deltaTime)
        {
            elapsedTime += deltaTime;
            // stepDuration is zero only when totalDuration is zero; the value then jumps straight
            // to the last step.
            if (stepDuration == 0.0)
            {
                currentStep = steps.Length - 1;
            }
            else
            {
                // For a 0.75 s duration there are 10 steps of 0.075 s each; at 0.2 s elapsed, step
                // 2 is selected.
                currentStep = (int)(elapsedTime / stepDuration);
                if (currentStep < 0)
                {
                    currentStep = 0;
                }
                else if (currentStep >= steps.Length)
                {
                    currentStep = steps.Length - 1;
                }
            }
            if (currentStep >= 0)
            {
                SetCurrentValue(steps[currentStep]);
                callback(steps[currentStep]);
            }
            // True once the last step, equal to endValue, has been reached.
            if (currentStep == steps.Length - 1)
            {
                return true;
            }
            return false;
        }

        private void BuildSteps(double startValue, double endValue, double totalDuration)
        {
            valueRange = endValue - startValue;
            this.totalDuration = totalDuration;
            currentStep = -1;
            // Aims for one step per 50 ms before rounding; 0.75 s gives 15 raw steps, rounded to
            // 10.
            stepCount = RoundStepCount((int)(this.totalDuration * 1000.0 / 50.0));
            stepDuration = this.totalDuration / (double)stepCount;
            steps = new double[stepCount];
            for (int i = 0; i < stepCount; i++)
            {
                // Step i is end minus range*(n-i-1)/n. With 0 to 100 and n = 10 this gives 10, 20,
                // ..., 100, so the first step already moves past startValue.
                double value = valueRange * (double)(stepCount - i - 1) / (double)stepCount;
                steps[i] = endValue - value;
            }
            // Index 0 is left unrounded. The others are rounded to multiples of 10^DecimalPlaces;
            // with 1, the value 47 becomes round(4.7)*10 = 50.
            if (DecimalPlaces != 0)
            {
                int num = (int)Math.Pow(10.0, (double)DecimalPlaces);
                for (int j = 1; j < stepCount; j++)
                {
                    steps[j] = (double)((int)Math.Round(steps[j] / (double)num)) * (double)num;
                }
            }
        }
    }

    public class SmoothTween
    {
        private SteppedInterpolator primary;
        private SteppedInterpolator secondary;
	    
		/// <summary>
		/// Computes ((f*1000-250)/500)^2; f = 0.5 gives 0.25.
		/// </summary>
		public static double GetCurveValue(float f)
        {
			float val = f * 1000.0f - 250.0f;

			return Math.Pow(val / 500.0f, 2.0);
        }

        /// <summary>
        /// f is clamped to at least 1. The result is 0.25 s plus sqrt(f)*0.5 s, truncated to whole
        /// milliseconds and capped at 5 s. So f = 1 gives 0.75, f = 4 gives 1.25, and f = 100 gives
        /// 5.
        /// </summary>
        public static double GetDurationSeconds(float f)
        {
            double num = (double)f;
            if (num < 1.0)
            {
                num = 1.0;
            }
            int num2 = 250 + (int)(Math.Sqrt(num) * 500.0);
            double num3 = (double)num2 / 1000.0;
            return (num3 <= 5.0) ? num3 : 5.0;
        }

        /// <summary>
        /// Replaces any earlier interpolator; secondary is always cleared here.
        /// </summary>
        public void Start(double startValue, double endValue, SteppedInterpolator.TweenCallback setFunction, float timeFactor = 1f)
        {
            double durationTime = SmoothTween.GetDurationSeconds(timeFactor);
            primary = new SteppedInterpolator(setFunction, startValue, endValue, durationTime);
            secondary = null;
        }

        public bool Update()
        {
            // With no interpolator set, Update reports the tween as done.
            bool returnValue = true;
            // Unity's frame delta, so Update is meant to be called once per frame.
            double deltaTime = (double)Time.deltaTime;
            if (primary != null)
            {
                returnValue = primary.Update(deltaTime);
            }
            if (secondary != null)
            {
                returnValue &= secondary.Update(deltaTime);
            }
            return returnValue;
        }
    }
}
