/*
 * Supplies random floats and colours from one shared generator with a fixed seed, so every run
 * produces the same sequence.
 */
using System;
using System.Reflection;

namespace GUIEngine
{
	public static class GUIRand
	{
		public static Random gen = new Random(12345); 		
		
		public static float RandomFloat()
		{
			return (float)gen.NextDouble();
		}

		public static float RandomFloat(float _max)
		{			
			return _max * (float)gen.NextDouble();
		}

		public static float RandomFloat(float _min, float _max)
		{
			return _min + (_max - _min) * (float)gen.NextDouble();
		}

		public static UnityEngine.Color RandomColor()
		{
			// Next() never returns a negative number, so the modulo always gives a valid index
			// into the Color properties found by reflection.
			var p = colors[gen.Next() % colors.Length];
			return (UnityEngine.Color)p.GetValue(null, null);
		}

		public static PropertyInfo[] colors = typeof(UnityEngine.Color).GetProperties(BindingFlags.Public | BindingFlags.Static);
	}
}
