/*
 * Test mode that plots a clothoid, a curve whose curvature grows linearly with arc length, in two
 * ways for comparison. The blue curve comes from numerically integrating the Fresnel integrals and
 * the red one from a truncated power series. The parameters are the internal properties: Start
 * seeds them, and SingleClick opens a dialog whose sliders queue Set…Cmd commands on
 * game.EventInput instead of assigning them. ModeSpecificDraw rebuilds both point lists every
 * frame, then reflects, rotates and translates them and joins consecutive points.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using WindowsGame1.CityXaml_1_0_7;

namespace WindowsGame1.Modes
{
    public class CurveTypesTestMode : GameMode
    {
        /// <summary>
        /// Index i in both lists belongs to the same sampled arc length, which the drawing loop
        /// relies on.
        /// </summary>
        List<Vector2> pointsNumerical;
        List<Vector2> pointsFresnel;

        #region dialog box members
        internal double ClothoidLengthNeg { get; set; }
        internal double ClothoidLengthPos { get; set; }
        internal double ClothoidLengthIncrement { get; set; }
        internal double ClothoidRadiusFinal { get; set; }
        internal double ClothoidRotation { get; set; }
        internal double ClothoidTranslationX { get; set; }
        internal double ClothoidTranslationY { get; set; }
        internal bool ClothoidReflection { get; set; }
        #endregion
        /// <summary>
        /// Maps slider integers to the length step, so bar value 10 gives about 0.1. The same
        /// constant is also passed to ShapeHelper.LineCentered.
        /// </summary>
        private const float incrementScaleFactor = 0.01f;

        public CurveTypesTestMode() : base(null) { }
        public CurveTypesTestMode(City c) : base(c) { }
        public override void Hover(Vector2 location, Keys[] keys) { }

        /// <summary>
        /// ClothoidReflection is not set here, so it keeps its current value, which is false on a
        /// new instance.
        /// </summary>
        protected override void Start()
        {
            ClothoidLengthNeg = 50;
            ClothoidLengthPos = 50;
            ClothoidLengthIncrement = 0.1;
            ClothoidRadiusFinal = 10;
            ClothoidRotation = 0;
            ClothoidTranslationX = 0;
            ClothoidTranslationY = 0;
        }

        /// <summary>
        /// Creates and shows the dialog box.
        /// </summary>
        public override void SingleClick(Vector2 location, Keys[] keys)
        {
            var frm = MyUI.MyUIManager.Instance?.NewFormClothoid();
            frm.LengthNeg = ClothoidLengthNeg;
            frm.LengthPos = ClothoidLengthPos;
            frm.LengthIncrement = ClothoidLengthIncrement;
            frm.RadiusFinal = ClothoidRadiusFinal;
            frm.Rotation = ClothoidRotation;
            frm.TranslationX = ClothoidTranslationX;
            frm.TranslationY = ClothoidTranslationY;
            frm.Reflection = ClothoidReflection;
            frm.LengthNegText = ClothoidLengthNeg.ToString();
            frm.LengthPosText = ClothoidLengthPos.ToString();
            frm.LengthIncrementText = ClothoidLengthIncrement.ToString();
            frm.RadiusFinalText = ClothoidRadiusFinal.ToString();
            frm.RotationText = ClothoidRotation.ToString();

            // Each handler queues a command carrying the slider value rather than writing the
            // property, and updates the label text at once.
            frm.LengthNegChanged = (int barValue) =>
            {
                game.EventInput.Add(new SetClothoidLengthNegCmd(barValue));
                frm.LengthNegText = barValue.ToString();
            };
            frm.LengthPosChanged = (int barValue) =>
            {
                game.EventInput.Add(new SetClothoidLengthPosCmd(barValue));
                frm.LengthPosText = barValue.ToString();
            };
            frm.LengthIncrementChanged = (int barValue) =>
            {
                // Only this slider is scaled. The float step is widened to double, so the label
                // can show float rounding digits instead of exactly 0.1.
                double increm = getIncrementFromBarValue(barValue);
                game.EventInput.Add(new SetClothoidLengthIncrementCmd(increm));
                frm.LengthIncrementText = increm.ToString();
            };
            frm.RadiusFinalChanged = (int barValue) =>
            {
                game.EventInput.Add(new SetClothoidRadiusFinalCmd(barValue));
                frm.RadiusFinalText = barValue.ToString();
            };
            frm.RotationChanged = (int barValue) =>
            {
                game.EventInput.Add(new SetClothoidRotationCmd(barValue));
                frm.RotationText = barValue.ToString();
            };
            frm.TranslationXChanged = (int barValue) =>
            {
                game.EventInput.Add(new SetClothoidTranslationXCmd(barValue));
                frm.TranslationXText = barValue.ToString();
            };
            frm.TranslationYChanged = (int barValue) =>
            {
                game.EventInput.Add(new SetClothoidTranslationYCmd(barValue));
                frm.TranslationYText = barValue.ToString();
            };
            frm.ReflectionChanged = (bool value) =>
            {
                game.EventInput.Add(new SetClothoidReflectionCmd(value));
            };

            MyUI.ShowDialogRequest request = new MyUI.ShowDialogRequest() { Form = frm };
            MyUI.MyUIManager.Instance?.ShowDialog(request);
        }

        public override void ModeSpecificDraw(VertexManager vertices, Keys[] keys)
        {
            double rot = MathHelper.ToRadians((float)ClothoidRotation);
            Vector3 p = new Vector3(0, 0, 0);
            // With reflection the normal is the Y axis, so the plane y = 0 mirrors points across
            // the X axis. Without it the normal is Z, which leaves 2D points unchanged, so one
            // matrix product serves both cases.
            Vector3 n = new Vector3(0, ClothoidReflection ? 1 : 0, ClothoidReflection ? 0 : 1);
            Matrix mr = Matrix.CreateReflection(new Plane(p, n)); 
            Matrix mro = Matrix.CreateRotationZ((float)rot);
            Matrix mt = Matrix.CreateTranslation((float)ClothoidTranslationX, (float)ClothoidTranslationY, 0);
            // XNA multiplies row vectors from the left, so points are reflected first, then
            // rotated about the origin (degrees converted above), then translated.
            Matrix mtarget = mr * mro * mt;
            pointsNumerical = new List<Vector2>();
            pointsFresnel = new List<Vector2>();
            // Samples arc length from -LengthNeg to +LengthPos. The defaults 50, 50 and 0.1 give
            // about 1001 points. The increment must be positive for the loop to end.
            for (double l = -ClothoidLengthNeg; l <= ClothoidLengthPos; l += ClothoidLengthIncrement)
            {
                // Negative arc lengths use LengthNeg as reference length and positive ones
                // LengthPos, so each half reaches curvature 1/R at its own distance.
                double length = l < 0 ? ClothoidLengthNeg : ClothoidLengthPos;
                Vector2 pnum = getClothoidCoordNumerical(l, length, ClothoidRadiusFinal);
                pnum = Vector2.Transform(pnum, mtarget);
                pointsNumerical.Add(pnum);
                
                Vector2 pfresnel = getClothoidCoordFresnel(l, length, ClothoidRadiusFinal);
                pfresnel = Vector2.Transform(pfresnel, mtarget);
                pointsFresnel.Add(pfresnel);
            }
            // With no key held both curves are drawn. Holding N or F adds only the blue or red
            // curve, and holding other keys alone draws neither.
            for (int i = 1; i < pointsFresnel.Count; i++)
            {
                if((keys.Length == 0 || keys.Contains(Keys.N)))
                    vertices.Add(ShapeHelper.LineCentered(pointsNumerical[i - 1], pointsNumerical[i], Color.Blue, 0.5f, incrementScaleFactor));
                if ((keys.Length == 0 || keys.Contains(Keys.F)))
                    vertices.Add(ShapeHelper.LineCentered(pointsFresnel[i - 1], pointsFresnel[i], Color.Red, 0.5f, incrementScaleFactor));
            }
        }

        /// <summary>
        /// With A = 1/sqrt(2LR), the point at arc length l is (1/A)·∫₀^{lA}(cos s², sin s²) ds,
        /// whose curvature l/(RL) reaches 1/R at l = L. For L = 50 and R = 10, A ≈ 0.0316, so l =
        /// 50 integrates up to about 1.58 in steps of 0.01.
        /// </summary>
        private Vector2 getClothoidCoordNumerical(double l, double L, double R)
        {
            double A = 1 / Math.Sqrt(2 * L * R);
            double x = MyMath.Integrate((double s) => { return Math.Cos(s * s); }, 0.0, l * A, 0.01);
            double y = MyMath.Integrate((double s) => { return Math.Sin(s * s); }, 0.0, l * A, 0.01);
            return new Vector2((float)(x / A), (float)(y / A));
        }

        /// <summary>
        /// Takes the first four alternating terms of each series of the same clothoid. The terms
        /// grow fast with l: for L = 50, R = 10 and l = 50, the second x term is 50^5/(40·500²) =
        /// 31.25 and the first y term is 50³/(6·500) ≈ 41.7.
        /// </summary>
        private Vector2 getClothoidCoordFresnel(double l, double L, double R)
        {
            double x1 = l;
            double x2 = Math.Pow(l, 5) / (40 * Math.Pow(R * L, 2.0));
            double x3 = Math.Pow(l, 9) / (3456 * Math.Pow(R * L, 4.0));
            double x4 = Math.Pow(l, 13) / (599040 * Math.Pow(R * L, 6.0));
            double y1 = Math.Pow(l, 3) / (6 * R * L);
            double y2 = Math.Pow(l, 7) / (336 * Math.Pow(R * L, 3.0));
            double y3 = Math.Pow(l, 11) / (42240 * Math.Pow(R * L, 5.0));
            double y4 = Math.Pow(l, 15) / (9676800 * Math.Pow(R * L, 7.0));
            double x = x1 - x2 + x3 - x4;
            double y = y1 - y2 + y3 - y4;
            return new Vector2((float)x, (float)y);
        }

        private float getIncrementFromBarValue(int barValue)
        {
            return (barValue * incrementScaleFactor);
        }
        private int getBarValueFromIncrement(float increment)
        {
            return (int)(increment / incrementScaleFactor);
        }
    }
}
