// Stand-in for NGUI's widgets (UIWidget and the sprite, label and texture kinds): they keep what the
// scripts set (size, sprite name, text, font style, texture); nothing is drawn.
using UnityEngine;

public class UIWidget : UIRect
{
	[SerializeField] int mWidth = 100;
	[SerializeField] int mHeight = 100;

	public int width
	{
		get { return mWidth; }
		set { mWidth = value; }
	}

	public int height
	{
		get { return mHeight; }
		set { mHeight = value; }
	}

	/// <summary>The widget's size in its own (local) units.</summary>
	public Vector2 localSize
	{
		get { return new Vector2(mWidth, mHeight); }
	}

	public void SetDimensions(int w, int h)
	{
		mWidth = w;
		mHeight = h;
	}
}

public class UISprite : UIWidget
{
	public string spriteName;
}

public class UILabel : UIWidget
{
	public string text = "";
	public FontStyle fontStyle = FontStyle.Normal;
}

public class UITexture : UIWidget
{
	public Texture mainTexture;
}
