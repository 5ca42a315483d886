/*
 * Tracks a float value against an integer maximum, clamped to 0..max or, with ClampMin off, only
 * capped from above. Changing MaxValue re-applies the current value through the Value setter,
 * which fires the value, progress, max-out and empty events in that order.
 */
using System;

namespace Lorrevia.Utils
{
    /// <summary>
    /// limited float value for when only the max value is defined relative to value (progress)
    /// </summary>
    public class LimitedFloatMaxInt : IEquatable<LimitedFloatMaxInt>
    {
        /// <summary>
        /// When true, Value acts in 0 - MaxValue range. When false, only limited by MaxValue, and can go below 0.
        /// </summary>
        public bool ClampMin = true;

        private int maxValue;
        private float value;

        public event Action<float> OnValueChange;
        public event Action<float> OnMaxValueChange;

        public event Action<float> OnMaxOut;
        public event Action<float> OnEmpty;
        public event Action<float> OnProgressChange;

        public LimitedFloatMaxInt(int value, int maxValue)
        {
            // The raw value is stored before MaxValue is set, because the MaxValue setter then
            // clamps it; for example (15, 10) ends at 10.
            this.value = value;
            MaxValue = maxValue;
        }

        public LimitedFloatMaxInt(int maxValue)
        {
            value = maxValue;
            MaxValue = maxValue;
        }

        public int MaxValue {
            get { return maxValue; }
            set {
                // Listeners of OnMaxValueChange run before the current value is re-clamped to the
                // new maximum.
                maxValue = Math.Abs(value);
                if (OnMaxValueChange != null) OnMaxValueChange(maxValue);
                Value = this.value; //update the value
            }
        }

        public float RemainingValue { get { return MaxValue - Value; } }

        public float Value {
            get { return value; }
            set {
                if (ClampMin) {
                    this.value = GameMath.Clamp(0, maxValue, value);
                }
                else {
                    this.value = Math.Min(maxValue, value);
                }
                if (OnValueChange != null) OnValueChange(this.value);
                if (OnProgressChange != null) OnProgressChange(Progress);

                if (IsMaxedOut && OnMaxOut != null) {
                    OnMaxOut(this.value);
                }
                // OnEmpty fires on every assignment at or below zero, including repeated ones.
                if (this.value <= 0 && OnEmpty != null) {
                    OnEmpty(this.value);
                }
            }
        }

        public float Progress {
            get {
                // A zero maximum yields 0 progress. The value is clamped here as well, so with
                // ClampMin off a value of -3 out of 10 reports 0.
                return maxValue > 0 ? GameMath.Clamp(0, maxValue, value)/maxValue : 0.0f;
            }
            set {
                // The input is clamped to 0..1 first, so setting 1.5 with a max of 10 stores 10.
                Value = maxValue*UnityEngine.Mathf.Clamp01(value);
            }
        }

        public bool IsEmpty { get { return value <= 0; } }
        public bool IsMaxedOut { get { return value >= maxValue; } }

        public void Reset() { Value = 0; }
        public void MaxOut() { Value = MaxValue; }

        public bool Equals(LimitedFloatMaxInt other) {
            return value == other.value;
        }

        public static implicit operator float(LimitedFloatMaxInt value) {
            return value.Value;
        }

    }
}
