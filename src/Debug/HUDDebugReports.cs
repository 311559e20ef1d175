/*
 * Add only forwards the message to Dbg.Log; Remove does nothing.
 */
using UnityEngine;

namespace DebugUtils
{
	public class StatusAlert
	{
		public static void Add(string _msg) {
			Dbg.Log(_msg);
		}
		
		public static void Remove(string _msg) {
		}

	}
}
