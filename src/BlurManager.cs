using UnityEngine;
using GameCodeShared;

// The blur behind the front-end screens: set up once, when the game starts.
public static class BlurManager
{
	private static Material s_blurMaterial;

	public static void StaticInit()
	{
		if (s_blurMaterial == null)
		{
			s_blurMaterial = new Material(Shader.Find("Blur"));
			s_blurMaterial.color = GameController.BlurToBlack ? Color.black : Color.white;
		}
	}
}
