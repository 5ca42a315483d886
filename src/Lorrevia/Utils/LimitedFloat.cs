/*
 * Holds a float capped by a non-negative maximum and, when ClampMin is set, floored at zero,
 * raising events as it changes. Every assignment, including those from the constructors and from
 * MaxValue changes, passes through the Value setter, which clamps and then fires the value,
 * max-out, empty and progress events in that order.
 */
using System;

namespace Lorrevia.Utils
{
    public class LimitedFloat : IEquatable<LimitedFloat>
    {
        /// <summary>
        /// When true, Value acts in 0 - MaxValue range. When false, only limited by MaxValue, and can go below 0.
        /// </summary>
        public bool ClampMin = true;

        private float maxValue;
        private float value;

        /// <summary>
        /// The maximum is set first so the initial value is clamped against it; for example (12,
        /// 10) stores 10.
        /// </summary>
        public LimitedFloat(int value, int maxValue)
        {
            MaxValue = maxValue;
            Value = value;
        }

        public LimitedFloat(int maxValue)
        {
            Value = MaxValue = maxValue;
        }

        public LimitedFloat(float maxValue)
        {
            Value = MaxValue = maxValue;
        }

        public float MaxValue {
            get { return maxValue; }
            set {
                // A negative limit is made positive, so -8 becomes 8. The current value is then
                // re-clamped, so lowering the max can shrink it.
                maxValue = Math.Abs(value);
                Value = this.value;
                if (OnMaxValueChange != null) OnMaxValueChange(MaxValue);
            }
        }

        public event Action<float> OnMaxValueChange;

        public event Action<float> OnValueChange;
        public event Action<float> OnMaxOut;
        public event Action<float> OnEmpty;
        public event Action<float> OnProgressChange;

        public float Value {
            get { return value; }
            set {
                var oldValue = this.value;
                if (ClampMin) {
                    this.value = GameMath.Clamp(0, maxValue, value);
                }
                else {
                    this.value = Math.Min(maxValue, value);
                }

                if (OnValueChange != null) OnValueChange(this.value);
                // OnMaxOut fires on every assignment that lands at the max, not just the first,
                // while OnEmpty fires only when the value moves from above zero to zero or below.
                if (IsMaxedOut && OnMaxOut != null) {
                    OnMaxOut(this.value);
                }
                if (this.value <= 0 && oldValue > 0 && OnEmpty != null) {
                    OnEmpty(this.value);
                }
                if (OnProgressChange != null) OnProgressChange(Progress);
            }
        }

        public float Progress {
            get { return value / maxValue; }
            set { Value = value * maxValue; }
        }

        public bool IsMaxedOut { get { return value >= maxValue; } }
        public bool IsEmpty { get { return value <= 0; } }

        public void Reset() { Value = 0; }
        public void MaxOut() { Value = MaxValue; }

        /// <summary>
        /// Equality compares only the current value and ignores the maximum.
        /// </summary>
        public bool Equals(LimitedFloat other) {
            return value == other.value;
        }

        public static implicit operator float(LimitedFloat value) {
            return value.Value;
        }

    }
}
