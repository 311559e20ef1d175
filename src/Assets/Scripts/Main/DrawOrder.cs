/*
 * Named integer ordering values for drawing, arranged from Geometry at 1000 up to DebugUI at 5000.
 */
namespace UnityEngine
{
public class DrawOrders
{
	public const int Geometry = 1000;
	public const int Opaque = 2000;
	public const int SkippingRopePre = 2100;
	/// <summary>
	/// ShadowManager and SkippingShadows share 2500, so these values do not separate them.
	/// </summary>
	public const int ShadowManager = 2500;
	public const int SkippingShadows = 2500;
	public const int Transparent = 3000;
	public const int ParticleSystem = 3100;
	public const int Cat = 3500;
	public const int SkippingRope = 3600;
	public const int Trails = 3800;
	public const int DrawableObjectSorterOpaque = 4780;
	public const int DrawableObjectSorterTransparent = 4790;
	public const int DebugUI = 5000;
};
}
