/*
 * A window of sliders and a checkbox for editing clothoid settings (negative and positive length,
 * length increment, final radius, rotation, X and Y translation, reflection), with labels beside
 * each slider. The owner reads and writes the numeric settings through double properties backed by
 * the controls, writes display strings through the text properties, and assigns one Action
 * callback per setting. When the user moves a control, its handler passes the control's current
 * integer value to the matching callback. The owner then decides what text to show.
 */
using System;
using System.Windows.Forms;
using WindowsGame1.MyUI;

namespace WinFormsGameUi.Panels
{
    public partial class FormClothoid : Form, IFormClothoid, IMyForm
    {
        /// <summary>
        /// Ranges are set after InitializeComponent because the controls exist only once it has
        /// run.
        /// </summary>
        public FormClothoid()
        {
            InitializeComponent();
            // The lengths, the increment and the radius start at 1, so the user can never pick
            // zero.
            trackBarLengthNeg.Minimum = 1;
            trackBarLengthNeg.Maximum = 1000;
            trackBarLengthPos.Minimum = 1;
            trackBarLengthPos.Maximum = 1000;
            trackBarLengthIncrement.Minimum = 1;
            trackBarLengthIncrement.Maximum = 1000;
            trackBarRadiusFinal.Minimum = 1;
            trackBarRadiusFinal.Maximum = 1000;
            // The translation sliders are centred on zero and cover -500 through 500.
            trackBarTranslationX.Minimum = -500;
            trackBarTranslationX.Maximum = 500;
            trackBarTranslationY.Minimum = -500;
            trackBarTranslationY.Maximum = 500;
            // Rotation runs from 0 through 360 inclusive.
            trackBarRotation.Minimum = 0;
            trackBarRotation.Maximum = 360;
        }
        public double LengthNeg
        {
            get => trackBarLengthNeg.Value;
            // The setter truncates the value toward zero and then raises it to the minimum. For
            // example, 0.7 becomes 0, which becomes 1. The getter returns whole numbers only.
            set => trackBarLengthNeg.Value = Math.Max(trackBarLengthNeg.Minimum, (int) value);
        }
        public double LengthPos
        {
            get => trackBarLengthPos.Value;
            set => trackBarLengthPos.Value = Math.Max(trackBarLengthPos.Minimum, (int)value);
        }
        public double LengthIncrement
        {
            get => trackBarLengthIncrement.Value;
            set => trackBarLengthIncrement.Value = Math.Max(trackBarLengthIncrement.Minimum, (int)value);
        }
        public double RadiusFinal
        {
            get => trackBarRadiusFinal.Value;
            set => trackBarRadiusFinal.Value = Math.Max(trackBarRadiusFinal.Minimum, (int)value);
        }
        public double Rotation
        {
            get => trackBarRotation.Value;
            set => trackBarRotation.Value = Math.Max(trackBarRotation.Minimum, (int)value);
        }
        public double TranslationX
        {
            get => trackBarTranslationX.Value;
            // For example, -600.4 truncates to -600 and is raised to the minimum of -500.
            set => trackBarTranslationX.Value = Math.Max(trackBarTranslationX.Minimum, (int)value);
        }
        public double TranslationY
        {
            get => trackBarTranslationY.Value;
            set => trackBarTranslationY.Value = Math.Max(trackBarTranslationY.Minimum, (int)value);
        }
        public bool Reflection
        {
            get => chkReflection.Checked;
            // Setting this from code raises CheckedChanged when the state changes, so
            // ReflectionChanged runs as well.
            set => chkReflection.Checked = value;
        }
        /// <summary>
        /// The getter returns whatever text the owner last assigned.
        /// </summary>
        public string LengthNegText
        {
            get => lblLengthNeg.Text;
            set => lblLengthNeg.Text = value;
        }
        public string LengthPosText
        {
            get => lblLengthPos.Text;
            set => lblLengthPos.Text = value;
        }
        public string LengthIncrementText
        {
            get => lblLengthIncrement.Text;
            set => lblLengthIncrement.Text = value;
        }
        public string RadiusFinalText
        {
            get => lblRadiusFinal.Text;
            set => lblRadiusFinal.Text = value;
        }
        public string TranslationXText
        {
            get => lblTranslationX.Text;
            set => lblTranslationX.Text = value;
        }
        public string TranslationYText
        {
            get => lblTranslationY.Text;
            set => lblTranslationY.Text = value;
        }
        public string RotationText
        {
            get => lblRotation.Text;
            set => lblRotation.Text = value;
        }
        /// <summary>
        /// Each handler invokes its callback directly, so the owner must assign every callback
        /// before the user can touch the matching control.
        /// </summary>
        public Action<int> LengthNegChanged { get; set; }
        public Action<int> LengthPosChanged { get; set; }
        public Action<int> LengthIncrementChanged { get; set; }
        public Action<int> RadiusFinalChanged { get; set; }
        public Action<int> RotationChanged { get; set; }
        public Action<int> TranslationXChanged { get; set; }
        public Action<int> TranslationYChanged { get; set; }
        public Action<bool> ReflectionChanged { get; set; }
        private void FormClothoid_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Scroll is raised by mouse or keyboard movement of the slider, not by assigning Value, so
        /// setting LengthNeg from code does not call back.
        /// </summary>
        private void trackBarLengthNeg_Scroll(object sender, EventArgs e)
        {
            LengthNegChanged(trackBarLengthNeg.Value);
        }

        private void trackBarLengthPos_Scroll(object sender, EventArgs e)
        {
            LengthPosChanged(trackBarLengthPos.Value);
        }

        private void trackBarLengthIncrement_Scroll(object sender, EventArgs e)
        {
            LengthIncrementChanged(trackBarLengthIncrement.Value);
        }

        private void trackBarRadiusFinal_Scroll(object sender, EventArgs e)
        {
            RadiusFinalChanged(trackBarRadiusFinal.Value);
        }

        private void trackBarRotation_Scroll(object sender, EventArgs e)
        {
            RotationChanged(trackBarRotation.Value);
        }

        /// <summary>
        /// Unlike the slider handlers, this also runs when Reflection is set from code.
        /// </summary>
        private void chkReflection_CheckedChanged(object sender, EventArgs e)
        {
            ReflectionChanged(chkReflection.Checked);
        }

        private void trackBarTranslationX_Scroll(object sender, EventArgs e)
        {
            TranslationXChanged(trackBarTranslationX.Value);
        }

        private void trackBarTranslationY_Scroll(object sender, EventArgs e)
        {
            TranslationYChanged(trackBarTranslationY.Value);
        }
    }
}
