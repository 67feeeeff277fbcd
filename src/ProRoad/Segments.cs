/*
 * Holds serializable segment types: Segments and Segment are empty, and SegmentControl pairs a
 * position with an integer type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace JALVIVIK.ProRoad {
	[Serializable()]
	public class Segments {

	}

	[Serializable()]
	public class Segment {

	}

	[Serializable()]
	public class SegmentControl {
		public float position;
		public int type;

		public SegmentControl(float position, int type) {
			this.position = position;
			this.type = type;
		}
	}

	internal class SegmentControlComparer : IComparer<SegmentControl> {
		public int Compare(SegmentControl a, SegmentControl b) {
			// Gaps under 0.0001 truncate to 0 and compare as equal, as with 1.00005 against 1.0.
			return (int)((a.position - b.position) * 10000);
		}
	}
}
