/*
 * Extension helpers for Unity types: rotate a vector about the world Y axis by an angle in
 * radians, and switch the first MeshRenderer on an object or its children on or off.
 */
using System;
using UnityEngine;

namespace GameCodeShared
{
    public static class ExtensionFunctions
    {
        public static Vector3 RotatedAroundY(this Vector3 _self, float _radians)
        {
            // Example: (1, 0, 0) at π/2 radians gives x = 0·1 + 1·0 = 0 and z = 0·0 − 1·1 = −1, so
            // the result is (0, 0, −1).
            float x = _self.z * (float)Math.Sin((double)_radians) + _self.x * (float)Math.Cos((double)_radians);
            float y = _self.y;
            float z = _self.z * (float)Math.Cos((double)_radians) - _self.x * (float)Math.Sin((double)_radians);

            return new Vector3(x, y, z);
        }

        public static void EnableRender(this GameObject _gobj, bool _enabled)
	{
		MeshRenderer mesh = _gobj.GetComponentInChildren<MeshRenderer>();
		if(mesh != null)
		{
			mesh.enabled = _enabled;
		}
	}

    }
}
