/*
 * Records one impostor render texture with its owner, a rectangle and creation and last-use times.
 */
using UnityEngine;

[System.Serializable]
public class ImposterTexture
{
	public int size;
	public RenderTexture texture;
	public ImposterProxy owner;
	public int x;
	public int y;
	public int h;
	public int w;
	public int createdTime;
	public int lastUsedTime;

	public float getMemoryAmount()
	{
		// 12 units per pixel over 1048576; size 1024 gives 12.
		return 12f * (size * size) / 1048576f;
	}
}
