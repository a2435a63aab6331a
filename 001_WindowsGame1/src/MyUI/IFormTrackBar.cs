/*
 * A form with a labelled track bar: its value, its range and a value-changed callback.
 */
using System;

namespace WindowsGame1.MyUI
{
    public interface IFormTrackBar : IMyForm
    {
        int BarValue { get; set; }
        int Minimum { get; set; }
        int Maximum { get; set; }
        string LabelText { get; set; }

        Action<int> BarValueChanged { get; set; }
    }
}
