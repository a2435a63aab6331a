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

        /// <summary>
        /// While the user edits, the base parses the text first; ChangingText marks "Auto" as set
        /// by code, not typed.
        /// </summary>
        protected override void UpdateEditText()
        {
            if (!UserEdit && Value == AutoValue)
            {
                ChangingText = true;
                Text = "Auto";
            }
            else
            {
                base.UpdateEditText();
            }
            // Mono: text set to what the box already shows raises no TextChanged, which would
            // have cleared ChangingText, so the next keystroke would not count as typed.
            ChangingText = false;
        }

        protected override void ValidateEditText()
        {
            if (UserEdit && Minimum <= AutoValue && string.Equals(Text.Trim(), "Auto", StringComparison.OrdinalIgnoreCase))
            {
                UserEdit = false;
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
