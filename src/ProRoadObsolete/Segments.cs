/*
 * Repeats the segment types in the obsolete namespace: two empty serializable classes, a
 * SegmentControl holding a position and type, and a comparer ordering controls by position.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace JALVIVIK.ProRoadObsolete
{
    [Serializable()]
    public class Segments
    {
        
    }

    [Serializable()]
    public class Segment
    {

    }

    [Serializable()]
    public class SegmentControl
    {
        public float position;
        public int type;

        public SegmentControl(float position, int type)
        {
            this.position = position;
            this.type = type;
        }
    }

    internal class SegmentControlComparer : IComparer<SegmentControl>
    {
        public int Compare(SegmentControl a, SegmentControl b)
        {
            // Scales the gap by 10000 before the cast, so 2.00003 against 2.0 gives 0.3, which
            // truncates to 0 and counts as equal.
            return (int)((a.position - b.position)*10000);
        }
    }
}
