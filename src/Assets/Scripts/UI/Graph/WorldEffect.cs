/*
 * A GUI effect that pins its owner element to a 3D world position. On each Update it projects
 * Position through the main camera and writes the result into the owner's offset; it does nothing
 * when there is no main camera.
 */
using UnityEngine;
using GUIEngine;


namespace FrontEnd
{

	class WorldEffect : GUIEffect
	{
		public WorldEffect(Vector3 _worldPosition)
		{
			Position = _worldPosition;
		}

		public Vector3 Position
		{
			get;
			set;
		}

		public override void Update(GUIEngine.GUIUpdateContext _context)
		{
			if (Camera.main != null)
			{
				Vector2 basePos = Camera.main.WorldToScreenPoint(Position);
				// Screen points from the camera count y upward from the bottom, so y is flipped to
				// count downward from the top.
				basePos.y = Screen.height - basePos.y;
				Owner.AOffset = basePos;
			}

			base.Update(_context);
		}
	}
}
