using System;
using UnityEngine;

namespace Lorrevia.Utils
{
    public class LimitedInt : IEquatable<LimitedInt>
    {
        /// <summary>
        /// When true, Value acts in 0 - MaxValue range. When false, only limited by MaxValue, and can go below 0.
        /// </summary>
        public bool ClampMin = true;

        private int maxValue;
        private int value;

        /// <param name="value">The initial value</param>
        /// <param name="maxValue">The maxValue is used as clamp value, as well as progress</param>
        public LimitedInt(int value, int maxValue)
        {
            // Max first, so the initial value is clamped against it.
            MaxValue = maxValue;
            Value = value;
        }

        /// <summary>
        /// Limited int where value starts at max
        /// </summary>
        /// <param name="maxValue"></param>
        public LimitedInt(int maxValue)
        {
            // Starts full. The field is assigned after the MaxValue setter has run.
            value = MaxValue = maxValue;
        }

        public int MaxValue {
            get { return maxValue; }
            set {
                maxValue = Math.Abs(value);
                // Re-clamping may already raise OnProgressChange, so it can fire twice for one max
                // change.
                Value = this.value; //update
                if (OnMaxChange != null) OnMaxChange(maxValue);
                if (OnProgressChange != null) OnProgressChange(Progress);
            }
        }

        public int RemainingValue { get { return MaxValue - Value; } }

        /// <summary>
        /// Requesting 13 with max 10 stores 10 and calls OnMaxOut(10, -3). The overflow is negative
        /// when the request is above max.
        /// </summary>
        public int Value {
            get { return value; }
            set {
                var oldValue = this.value;
                if (ClampMin) {
                    this.value = GameMath.Clamp(0, maxValue, value);
                }
                else {
                    this.value = Math.Min(maxValue, value);
                }
                // OnValueChange and OnProgressChange fire only on a real change. OnMaxOut and
                // OnEmpty fire on every set that lands on their bound.
                if (this.value != oldValue) {
                    if (OnValueChange != null) OnValueChange(Value);
                    if (OnProgressChange != null) OnProgressChange(Progress);
                }
                // onmaxout is when the value hits max; the second parameter is maxValue minus the requested value,
                // so the caller can handle the "overflow" and it doesn't acumulate
                if (IsMaxedOut && OnMaxOut != null) OnMaxOut(Value, maxValue - value);
                if (this.value <= 0 && OnEmpty != null) OnEmpty(Value);
            }
        }

        public float Progress {
            // With max 0 this gives NaN for value 0 and infinity otherwise.
            get { return (float)value / (float)maxValue; }
            // RoundToInt rounds halves to even, so 0.25 with max 10 gives 2, not 3.
            set { Value = Mathf.RoundToInt(value * maxValue); }
        }

        public bool IsMaxedOut { get { return value >= maxValue; } }

        public event Action<float> OnProgressChange;
        public event Action<int> OnValueChange;
        public event Action<int, int> OnMaxOut;
        public event Action<int> OnMaxChange;
        public event Action<int> OnEmpty;

        public void Reset() { Value = 0; }
        public void MaxOut() { Value = MaxValue; }

        public bool Equals(LimitedInt other) {
            return value == other.value;
        }

        public static implicit operator int(LimitedInt value) {
            return value.Value;
        }

    }
}
