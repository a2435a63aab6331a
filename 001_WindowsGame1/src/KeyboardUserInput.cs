/*
 * Tracks which keys are held. KeyDown and KeyUp add and remove key codes in a set, and the
 * modifier flags are stored separately and reported as left-side keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace WindowsGame1
{
    public class KeyboardUserInput
    {
        private HashSet<Keys> _xnaKeys = new HashSet<Keys>();

        /// <summary>
        /// Codes that are not Keys values are ignored, and a repeated KeyDown leaves the set
        /// unchanged.
        /// </summary>
        public void KeyDown(int i)
        {
            if (!Enum.IsDefined(typeof(Keys), i))
                return;

            _xnaKeys.Add((Keys)i);
        }
        public void KeyUp(int i)
        {
            if (!Enum.IsDefined(typeof(Keys), i))
                return;
            _xnaKeys.Remove((Keys)i);
        }

        private bool _alt, _control, _shift;

        public void UpdateModifierStates(bool alt, bool control, bool shift)
        {
            _alt = alt;
            _control = control;
            _shift = shift;
        }

        /// <summary>
        /// Each set flag is reported as the left-side key, in the order Alt, Control, Shift.
        /// </summary>
        private IEnumerable<Keys> modifiers
        {
            get
            {
                if(_alt) // Alt is pressed
                    yield return Keys.LeftAlt;
                if (_control) // Control is Pressed
                    yield return Keys.LeftControl;
                if (_shift) // Shift is pressed
                    yield return Keys.LeftShift;
            }
        }

        /// <summary>
        /// Lists the held keys, then the modifiers. Concat keeps duplicates, so a LeftAlt in the
        /// set and the Alt flag both appear.
        /// </summary>
        public Keys[] XnaKeys
        {
            get
            {
                return _xnaKeys.Concat(modifiers).ToArray();
            }
        }

        public override string ToString()
        {
            string output = "";
            var keys = XnaKeys;
            for (int i = 0; i < keys.Length; i++)
            {
                output += keys[i].ToString();
                if (i != keys.Length - 1)
                    output += ",";
            }
            return output;
        }
    }
}
