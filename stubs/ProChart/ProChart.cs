// Stand-in for the ProChart asset (CP.ProChart): a pie chart component and its one-dimensional data
// set. It holds the values, colours and drawn size it is given; it draws nothing.
using System.Collections.Generic;
using UnityEngine;

namespace CP.ProChart
{
	public class ChartData1D
	{
		private List<float> values = new List<float>();

		public float this[int index]
		{
			get { return values[index]; }
			set
			{
				while (values.Count <= index)
				{
					values.Add(0f);
				}
				values[index] = value;
			}
		}
	}

	public class PieChart : MonoBehaviour
	{
		private ChartData1D values;
		private List<Color> colors = new List<Color>();

		/// <summary>
		/// The angle in degrees the chart is drawn over.
		/// </summary>
		public float ChartSize { get; set; }

		public void SetValues(ref ChartData1D data)
		{
			values = data;
		}

		public void SetColor(int index, Color color)
		{
			while (colors.Count <= index)
			{
				colors.Add(Color.white);
			}
			colors[index] = color;
		}
	}
}
