/*
 * Stores three integer indices and an overlap flag. Both constructors call SetProps, whose default
 * leaves overlap false for the three-argument form.
 */
using UnityEngine;

namespace JALVIVIK.ProRoad
{
	public class Triangle 
	{
		public int a;
		public int b;
		public int c;
		
		public bool overlap;
		
		public Triangle(int a, int b, int c)
		{
			SetProps(a,b,c);
		}
			
		public Triangle(int a, int b, int c, bool overlap)
		{	
			SetProps(a, b, c, overlap);
		}

		void SetProps(int a, int b, int c, bool overlap = false)
		{
			this.a = a;
			this.b = b;
			this.c = c;
			this.overlap = overlap;
		}
	}
}
