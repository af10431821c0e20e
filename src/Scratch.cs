/*
 * Draws white marks on a writable copy of a sprite's texture. Awake copies the texture through a
 * PNG encode into a new ARGB32 texture and swaps a sprite made from it into the renderer. SetLine
 * and SetPixel map points to pixels using zero as a corner of an area 2 * |zero| wide and tall,
 * then draw a line or a 2 by 2 dot and upload the changes with Apply.
 */
using UnityEngine;

public class Scratch : MonoBehaviour
{
	public static Scratch Instance;

	public SpriteRenderer spr;
	public Sprite pole;
	public Texture2D tex;
	public Vector2 zero;

	Vector2 oldPos;

	private void Awake()
	{
		Instance = this;
		tex = new Texture2D(spr.sprite.texture.width, spr.sprite.texture.height, TextureFormat.ARGB32, false);
		tex.LoadImage(spr.sprite.texture.EncodeToPNG());
		pole = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
		pole.name = "GeneratedSpritePole";
		spr.sprite = pole;
	}

	public void SetLine(Vector2 pos1, Vector2 pos2)
	{
		float x1 = Mathf.Abs(zero.x - pos1.x);
		float y1 = Mathf.Abs(zero.y - pos1.y);

		// With zero (-5, -3) and a 500 by 300 texture, point (0, 0) maps to x 5 * 500 / 10 = 250
		// and y 300 - 3 * 300 / 6 = 150, the centre; y is flipped.
		int x11 = (int)(x1 * tex.width / Mathf.Abs(zero.x * 2));
		int y11 = (int)(tex.height - y1 * tex.height / Mathf.Abs(zero.y * 2));

		float x2 = Mathf.Abs(zero.x - pos2.x);
		float y2 = Mathf.Abs(zero.y - pos2.y);

		int x22 = (int)(x2 * tex.width / Mathf.Abs(zero.x * 2));
		int y22 = (int)(tex.height - y2 * tex.height / Mathf.Abs(zero.y * 2));

		int x = Mathf.Abs(x11 - x22);
		int y = Mathf.Abs(y11 - y22);

		int longest = Mathf.Max(x, y);

		// Both ends land on one pixel, and dividing by longest would be by zero.
		if (longest == 0)
		{
			tex.SetPixel(x11, y11, new Color(255, 255, 255));
			tex.Apply();
			return;
		}

		// Steps along the longer axis one pixel at a time; (10,10) to (14,12) gives longest 4 and
		// stepY 0.5, filling y 10, 10, 11, 11, 12.
		double stepX = (double)(x22 - x11) / longest;
		double stepY = (double)(y22 - y11) / longest;

		double xL = x11;
		double yL = y11;

		// Incremented so both end pixels are drawn: longest + 1 pixels in all.
		longest++;
		while (longest > 0)
		{
			longest--;
			tex.SetPixel((int)xL, (int)yL, new Color32(255, 255, 255, 50));
			xL += stepX;
			yL += stepY;
		}

		// One Apply after all pixels uploads the texture once instead of per pixel.
		tex.Apply();
	}

	public void SetPixel(Vector2 pos)
	{
		float x1 = Mathf.Abs(zero.x - pos.x);
		float y1 = Mathf.Abs(zero.y - pos.y);

		float x11 = x1 * tex.width / Mathf.Abs(zero.x * 2);
		float y11 = tex.height - y1 * tex.height / Mathf.Abs(zero.y * 2);

		// A 2 by 2 block extending right and up from the mapped pixel.
		tex.SetPixel((int)x11, (int)y11, new Color(255, 255, 255));
		tex.SetPixel((int)x11 + 1, (int)y11, new Color(255, 255, 255));
		tex.SetPixel((int)x11, (int)y11 + 1, new Color(255, 255, 255));
		tex.SetPixel((int)x11 + 1, (int)y11 + 1, new Color(255, 255, 255));

		tex.Apply();
	}

	void Start()
	{
	}

	void Update()
	{

	}
}
