/*
 * A form for editing portal attributes and destinations, with a manual destination mode flag and
 * an optional lane count.
 */
using System.Collections.Generic;

namespace WindowsGame1.MyUI
{
    public interface IFormPortal : IMyForm
    {
        WindowsGame1.CityXaml_1_0_7.PortalAttributes Attributes { get; set; }

        List<Destination> Destinations { get; set; }

        bool DestModeManual { get; set; }

        int? NumLanesForColorCode { get; set; }
    }
}
