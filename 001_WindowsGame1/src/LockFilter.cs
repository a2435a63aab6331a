/*
 * Flag values; RoadSegmentEnds (0x3) equals Intersections (0x1) combined with RoadEnds (0x2).
 */
using System;

namespace WindowsGame1
{
    [Flags]
    public enum LockFilter : short
    {
        Force90DegreeFromPrevPoint = 0x0000,
        Intersections = 0x0001,
        RoadEnds = 0x0002,
        RoadSegmentEnds = 0x0003
    }

}
