/*
 * Unit tests for the road helpers: time text written into a StringBuilder, an ini file read into a
 * dictionary, a MinHeap of nodes, text measuring, biarc curves and a quad tree. Each test builds
 * its own inputs and checks results worked out by hand.
 */
using System.Collections.Generic;
using System.Text;
using JALVIVIK.ProRoad;
using JALVIVIK.ProRoadObsolete;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.World
{
	/// <summary>The road tools and helpers give what their callers rely on.</summary>
	public class HelperTests : EngineTest
	{
		[Fact]
		public void AppendTimeWritesMinutesSecondsAndHundredthsAlsoForNegativeTimes()
		{
			StringBuilder sb = new StringBuilder("old");
			// 125.375 s is 2 min 5.375 s; the hundredths are cut rather than rounded, so .375
			// shows as 37.
			Assert.Equal("02:05.37", sb.GetTimeString(125.375f));
			sb.AppendTime(125.375f, false);
			// With false only minutes and seconds are written, and the "old" text is no longer in
			// the builder.
			Assert.Equal("02:05", sb.ToString());
			// The minus sign comes first and the minutes are still padded to two digits.
			Assert.Equal("-00:05.50", sb.GetTimeString(-5.5f));
		}

		[Fact]
		public void IniParserKeepsQuotedValuesUnderPrefixAndGroup()
		{
			Dictionary<string, string> dict = new Dictionary<string, string>();
			// Each key joins the prefix, any group name and the key's own name with dots.
			Assert.True(IniParser.Parse(ref dict, "Tests/World/ini", "t"));
			Assert.Equal("top", dict["t.first"]);
			Assert.Equal("two\nlines    tab", dict["t.grp.text"]);
			// Only these two keys are read, in this order.
			Assert.Equal(new[] { "t.first", "t.grp.text" }, new List<string>(dict.Keys));
			// A file that cannot be found gives false.
			Assert.False(IniParser.Parse(ref dict, "Tests/World/missing", "t"));
		}

		[Fact]
		public void MinHeapPopsNodesCheapestFirstAfterRemovals()
		{
			MinHeap<Node> heap = new MinHeap<Node>();
			float[] costs = { 5, 3, 8, 1, 9, 2, 7, 4, 6 };
			List<Node> nodes = new List<Node>();
			foreach (float cost in costs)
			{
				Node node = new GameObject().AddComponent<Node>();
				node.cost = cost;
				// Every node gets the same predict, so the order of the pops follows cost alone.
				node.predict = 0.5f;
				nodes.Add(node);
				heap.Add(node);
			}
			// Nodes 3 and 0 hold costs 1 and 5, so neither comes out of the pops.
			heap.Remove(nodes[3]);
			heap.Remove(nodes[0]);

			List<float> popped = new List<float>();
			while (heap.Count > 0) popped.Add(heap.Pop().cost);
			Assert.Equal(new float[] { 2, 3, 4, 6, 7, 8, 9 }, popped);
			// Popping an empty heap gives null.
			Assert.Null(heap.Pop());

			// Removing the cheapest node here swaps a dearer node down onto a cheaper child, so it
			// must sink further.
			nodes.Clear();
			// The emptied heap is filled a second time.
			foreach (float cost in new float[] { 1, 7, 3, 5, 4, 2, 6 })
			{
				Node node = new GameObject().AddComponent<Node>();
				node.cost = cost;
				nodes.Add(node);
				heap.Add(node);
			}
			heap.Remove(nodes[0]);
			popped.Clear();
			while (heap.Count > 0) popped.Add(heap.Pop().cost);
			Assert.Equal(new float[] { 2, 3, 4, 5, 6, 7 }, popped);
		}

		[Fact]
		public void TextToolsMeasuresTextHeightAndLineHeightPerType()
		{
			GameObject go = new GameObject("TextTools");
			// The object is inactive until texts is set, so the component's start-up code sees the
			// list.
			go.SetActive(false);
			Text ad = new GameObject("AdDescription").AddComponent<Text>();
			ad.fontSize = 20;
			TextTools tools = go.AddComponent<TextTools>();
			tools.texts = new[] { ad };
			go.SetActive(true);

			float height = tools.GetHeight("AdDescription", "Sold\nfor cash");
			// Two lines measure about twice the line height of that type.
			Assert.Equal(2, Mathf.RoundToInt(height / tools.GetLineHeight("AdDescription")));
			// The measuring Text ends up invisible and ignores raycasts.
			Assert.Equal(Color.clear, ad.color);
			Assert.False(ad.raycastTarget);
			// A type with no Text in texts measures 0.
			Assert.Equal(0f, tools.GetHeight("AdTitle", "x"));
		}

		[Fact]
		public void BiarcJoinsPointsAlongTheirTangents()
		{
			BiarcInterpolation.Arc arc1, arc2;
			BiarcInterpolation.ComputeArcs(out arc1, out arc2, Vector3.zero, Vector3.forward, new Vector3(10, 0, 10), Vector3.right);
			for (float f = 0f; f <= 1f; f += 0.125f)
			{
				Vector3 p = BiarcInterpolation.Interpolate(arc1, arc2, f);
				// Every sample lies 10 from (10, 0, 0), so the two arcs form one quarter circle of
				// radius 10.
				Assert.Equal(10f, Vector3.Distance(p, new Vector3(10, 0, 0)), 3);
			}
			Assert.Equal(Vector3.zero, BiarcInterpolation.Interpolate(arc1, arc2, 0f));
			// Halfway along, the point is 45° round: z = 10 · sin 45° ≈ 7.071.
			Assert.Equal(7.071f, BiarcInterpolation.Interpolate(arc1, arc2, 0.5f).z, 3);
			// A quarter of 2π · 10 gives 5π ≈ 15.708.
			Assert.Equal(5f * Mathf.PI, arc1.m_arcLen + arc2.m_arcLen, 3);

			BiarcInterpolation.ComputeArcs(out arc1, out arc2, Vector3.zero, Vector3.forward, new Vector3(0, 0, 10), Vector3.forward);
			// Both tangents point along the line between the points, so the curve is the straight
			// segment: 0.25 of 10 is 2.5.
			Assert.Equal(new Vector3(0, 0, 2.5f), BiarcInterpolation.Interpolate(arc1, arc2, 0.25f));
			Assert.Equal(new Vector3(0, 0, 7.5f), BiarcInterpolation.Interpolate(arc1, arc2, 0.75f));
		}

		[Fact]
		public void QuadTreeFindsTheRoadQuadUnderAPointAfterSplitting()
		{
			QuadTreeNode root = new QuadTreeNode();
			for (int i = 0; i < 40; i++)
			{
				// Forty quads, each 1 m along x and 4 m along z, sit at height 3, and each is
				// indexed by its x.
				root.AddQuad(new Vector3(i, 3, 0), new Vector3(i + 1, 3, 0), new Vector3(i + 1, 3, 4), new Vector3(i, 3, 4), i, true);
			}
			root.InitNode();
			// After InitNode the root keeps no quads of its own.
			Assert.Equal(0, root.quads);

			Vector3 a = Vector3.zero, b = a, c = a, d = a;
			int index = -1;
			// The query's y of 10 plays no part; x 27.9 lies in quad 27, which runs from x 27 to
			// 28.
			Assert.True(root.GetQuad(new Vector3(27.9f, 10f, 0.5f), ref a, ref b, ref c, ref d, ref index));
			Assert.Equal(27, index);
			// The corner comes back with y 0 even though the quads sit at y 3.
			Assert.Equal(new Vector3(28, 0, 0), b);
			Assert.True(root.Check(new Vector3(33.5f, 0, 3.5f)));
			// A z of 5 lies past the quads' 4 m depth.
			Assert.False(root.Check(new Vector3(20f, 0, 5f)));
		}
	}
}
