// Stand-in for NGUI's UIAtlas and UISpriteData (atlas data kept as loaded; the project's subclass fills the protected fields).
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class UISpriteData
{
	public string name;
	public int x, y, width, height;
}

public class UIAtlas : MonoBehaviour
{
	public enum Coordinates { Pixels }

	[Serializable]
	public class Sprite { }

	[SerializeField]
	protected List<UISpriteData> mSprites = new List<UISpriteData>();
	[SerializeField]
	protected float mPixelSize = 1f;
	[SerializeField]
	protected Coordinates mCoordinates = Coordinates.Pixels;
	[SerializeField]
	protected List<Sprite> sprites = new List<Sprite>();

	public Material spriteMaterial { get; set; }

	internal UISpriteData GetSprite(string name)
	{
		return mSprites != null ? mSprites.Find(s => s.name == name) : null;
	}
}
