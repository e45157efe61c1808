// Stand-in for FTRuntime.SwfTextureSourceAsset (the project's Flash Tools extension): an asset that tells a clip's renderer the alpha texture of a sprite.
using UnityEngine;

namespace FTRuntime
{
	public class SwfTextureSourceAsset : ScriptableObject
	{
		public virtual Texture2D GetAlphaTexture(Sprite sprite)
		{
			return null;
		}
	}
}
