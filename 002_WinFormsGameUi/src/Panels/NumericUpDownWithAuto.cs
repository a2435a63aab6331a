using System;
using System.Windows.Forms;

namespace WinFormsGameUi.Panels
{
    /// <summary>
    /// A NumericUpDown that shows "Auto" for the value -1, when its Minimum allows it. Value and
    /// ValueChanged behave as usual.
    /// </summary>
    public class NumericUpDownWithAuto : NumericUpDown
    {
        public const int AutoValue = -1;

        /// <summary>
        /// The value, or null for "Auto".
        /// </summary>
        public int? ValueOrAuto
        {
            get => Value == AutoValue ? (int?)null : (int)Value;
            set => Value = value ?? AutoValue;
        }

        protected override void UpdateEditText()
        {
            if (Value == AutoValue)
            {
                Text = "Auto";
            }
            else
            {
                base.UpdateEditText();
            }
        }

        protected override void ValidateEditText()
        {
            if (string.Equals(Text?.Trim(), "Auto", StringComparison.OrdinalIgnoreCase) && Minimum <= AutoValue)
            {
                Value = AutoValue;
                UpdateEditText();
            }
            else
            {
                base.ValidateEditText();
            }
        }
    }
}
