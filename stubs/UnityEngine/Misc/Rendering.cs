// Stand-in for Unity's rendering-side objects: no drawing, only the state the scripts set and read back
// (renderers, materials with colour, lights, textures; Texture2D.EncodeToPNG writes a real, blank PNG).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public class Renderer : Component
	{
		public bool enabled = true;
		internal Material mat;

		public Material sharedMaterial { get { return mat; } set { mat = value; } }
		// a per-renderer copy, made on first use as in Unity
		public Material material
		{
			get
			{
				// The copy keeps the source material's name. Unity renames its per-renderer copy
				// to "Name (Instance)".
				if (mat == null || !ReferenceEquals(mat.owner, this))
				{
					mat = mat != null ? new Material(mat) : new Material();
					mat.owner = this;
				}
				return mat;
			}
			set { mat = value; }
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class Material : Object
	{
		internal Renderer owner;
		readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

		public Vector2 mainTextureOffset;
		public Vector2 mainTextureScale = Vector2.one;
		public Texture mainTexture;

		public Material() { name = "Material"; colors["_Color"] = Color.white; }
		public Material(Material source)
		{
			name = source.name;
			colors = new Dictionary<string, Color>(source.colors);
			mainTextureOffset = source.mainTextureOffset;
			mainTextureScale = source.mainTextureScale;
			mainTexture = source.mainTexture;
		}

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Color GetColor(string propertyName) { Color c; return colors.TryGetValue(propertyName, out c) ? c : Color.white; }
		public void SetColor(string propertyName, Color value) { colors[propertyName] = value; }
	}

	public class Light : Behaviour
	{
		public LightShadows shadows = LightShadows.None;
	}

	public class Texture : Object
	{
		internal int w, h;

		public virtual int width { get { return w; } set { w = value; } }
		public virtual int height { get { return h; } set { h = value; } }
	}

	public class Texture2D : Texture
	{
		byte[] rgba;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }
		/// <summary>
		/// Format and mipmap are ignored: the texture always holds 4 bytes per pixel and
		/// EncodeToPNG always writes an RGBA image. Unity stores the given format, and an RGB24
		/// texture has no alpha there.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			w = width;
			h = height;
			rgba = new byte[w * h * 4];
		}

		// no frame buffer here: the area read becomes opaque black
		public void ReadPixels(Rect source, int destX, int destY)
		{
			for (int y = destY; y < Math.Min(h, destY + (int)source.height); y++)
			{
				for (int x = destX; x < Math.Min(w, destX + (int)source.width); x++)
				{
					int i = (y * w + x) * 4;
					rgba[i] = rgba[i + 1] = rgba[i + 2] = 0;
					rgba[i + 3] = 255;
				}
			}
		}
		public void Apply() { }
		public void Resize(int width, int height)
		{
			w = width;
			h = height;
			rgba = new byte[w * h * 4];
		}

		public byte[] EncodeToPNG()
		{
			MemoryStream ms = new MemoryStream();
			ms.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			byte[] ihdr = new byte[13];
			BigEndian(ihdr, 0, (uint)w);
			BigEndian(ihdr, 4, (uint)h);
			ihdr[8] = 8;
			ihdr[9] = 6;
			Chunk(ms, "IHDR", ihdr);
			MemoryStream raw = new MemoryStream();
			using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Fastest, true))
			{
				for (int y = h - 1; y >= 0; y--)
				{
					z.WriteByte(0);
					z.Write(rgba, y * w * 4, w * 4);
				}
			}
			Chunk(ms, "IDAT", raw.ToArray());
			Chunk(ms, "IEND", new byte[0]);
			return ms.ToArray();
		}

		// reads the size from the PNG header and resizes (pixels are not decoded)
		public bool LoadImage(byte[] data)
		{
			// Only PNG data is recognised. Unity's LoadImage also accepts JPG.
			if (data == null || data.Length < 24 || data[0] != 137 || data[1] != 80 || data[12] != (byte)'I' || data[13] != (byte)'H')
			{
				return false;
			}
			Resize((int)ReadBigEndian(data, 16), (int)ReadBigEndian(data, 20));
			return true;
		}

		static void Chunk(Stream s, string type, byte[] data)
		{
			byte[] len = new byte[4];
			BigEndian(len, 0, (uint)data.Length);
			s.Write(len, 0, 4);
			byte[] body = new byte[4 + data.Length];
			for (int i = 0; i < 4; i++)
			{
				body[i] = (byte)type[i];
			}
			Array.Copy(data, 0, body, 4, data.Length);
			s.Write(body, 0, body.Length);
			byte[] crc = new byte[4];
			BigEndian(crc, 0, Crc32(body));
			s.Write(crc, 0, 4);
		}

		static uint[] crcTable;

		static uint Crc32(byte[] data)
		{
			if (crcTable == null)
			{
				uint[] t = new uint[256];
				for (uint n = 0; n < 256; n++)
				{
					uint c = n;
					for (int k = 0; k < 8; k++)
					{
						c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
					}
					t[n] = c;
				}
				crcTable = t;
			}
			uint crc = 0xFFFFFFFFu;
			foreach (byte b in data)
			{
				crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
			}
			return crc ^ 0xFFFFFFFFu;
		}

		static void BigEndian(byte[] b, int at, uint v)
		{
			b[at] = (byte)(v >> 24);
			b[at + 1] = (byte)(v >> 16);
			b[at + 2] = (byte)(v >> 8);
			b[at + 3] = (byte)v;
		}

		static uint ReadBigEndian(byte[] b, int at)
		{
			return ((uint)b[at] << 24) | ((uint)b[at + 1] << 16) | ((uint)b[at + 2] << 8) | b[at + 3];
		}
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active { get; set; }

		public RenderTexture(int width, int height, int depth)
		{
			w = width;
			h = height;
		}
	}

	public class TextAsset : Object
	{
		readonly string content;

		public TextAsset(string text) { content = text ?? ""; }

		public string text { get { return content; } }
		public override string ToString() { return content; }
	}

	public class ParticleSystem : Component
	{
		public float duration = 5f;
	}
}
