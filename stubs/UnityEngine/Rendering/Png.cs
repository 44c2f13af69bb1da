// Stand-in for the engine's PNG codec behind Texture2D.EncodeToPNG/LoadImage: 8-bit RGB(A), non-interlaced, zlib-compressed image data.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	internal static class Png
	{
		static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
		static uint[] s_crcTable;

		// pixels: row 0 at the bottom (Unity); PNG rows run from the top.
		public static byte[] Encode(Color[] pixels, int width, int height, bool alpha)
		{
			int channels = alpha ? 4 : 3;
			var raw = new byte[height * (1 + width * channels)];
			int o = 0;
			for (int row = 0; row < height; row++)
			{
				raw[o++] = 0; // filter: none
				int y = height - 1 - row;
				for (int x = 0; x < width; x++)
				{
					Color32 c = pixels[y * width + x];
					raw[o++] = c.r;
					raw[o++] = c.g;
					raw[o++] = c.b;
					if (alpha)
						raw[o++] = c.a;
				}
			}

			byte[] compressed;
			using (var buffer = new MemoryStream())
			{
				using (var z = new ZLibStream(buffer, CompressionLevel.Optimal, true))
					z.Write(raw, 0, raw.Length);
				compressed = buffer.ToArray();
			}

			var ihdr = new byte[13];
			WriteBigEndian(ihdr, 0, (uint)width);
			WriteBigEndian(ihdr, 4, (uint)height);
			ihdr[8] = 8; // bit depth
			ihdr[9] = (byte)(alpha ? 6 : 2); // colour type: RGBA or RGB
			// compression, filter and interlace methods stay 0

			using (var png = new MemoryStream())
			{
				png.Write(Signature, 0, Signature.Length);
				WriteChunk(png, "IHDR", ihdr);
				WriteChunk(png, "IDAT", compressed);
				WriteChunk(png, "IEND", new byte[0]);
				return png.ToArray();
			}
		}

		public static bool TryDecode(byte[] data, out Color[] pixels, out int width, out int height)
		{
			pixels = null;
			width = height = 0;
			if (data == null || data.Length < 8 + 25)
				return false;
			// JPEG data, which Unity's LoadImage also reads, fails this check and gives false.
			for (int i = 0; i < Signature.Length; i++)
				if (data[i] != Signature[i])
					return false;

			int channels = 0;
			var idat = new MemoryStream();
			int p = 8;
			while (p + 8 <= data.Length)
			{
				int length = (int)ReadBigEndian(data, p);
				string type = System.Text.Encoding.ASCII.GetString(data, p + 4, 4);
				int body = p + 8;
				if (length < 0 || body + length > data.Length)
					return false;
				if (type == "IHDR")
				{
					width = (int)ReadBigEndian(data, body);
					height = (int)ReadBigEndian(data, body + 4);
					byte depth = data[body + 8];
					byte colorType = data[body + 9];
					byte interlace = data[body + 12];
					// Unlike Unity's LoadImage, which also reads greyscale, palette, 16-bit and
					// interlaced PNGs, any such image is refused here.
					if (depth != 8 || interlace != 0 || (colorType != 2 && colorType != 6))
						return false;
					channels = colorType == 6 ? 4 : 3;
				}
				else if (type == "IDAT")
					idat.Write(data, body, length);
				else if (type == "IEND")
					break;
				p = body + length + 4;
			}
			if (channels == 0 || width <= 0 || height <= 0)
				return false;

			int stride = width * channels;
			var raw = new byte[height * (stride + 1)];
			idat.Position = 0;
			using (var z = new ZLibStream(idat, CompressionMode.Decompress))
			{
				int read = 0, n;
				while (read < raw.Length && (n = z.Read(raw, read, raw.Length - read)) > 0)
					read += n;
				if (read < raw.Length)
					return false;
			}

			pixels = new Color[width * height];
			var prev = new byte[stride];
			var cur = new byte[stride];
			for (int row = 0; row < height; row++)
			{
				int filter = raw[row * (stride + 1)];
				Array.Copy(raw, row * (stride + 1) + 1, cur, 0, stride);
				for (int i = 0; i < stride; i++)
				{
					int a = i >= channels ? cur[i - channels] : 0;
					int b = prev[i];
					int c = i >= channels ? prev[i - channels] : 0;
					int predictor = filter switch
					{
						1 => a,
						2 => b,
						3 => (a + b) / 2,
						4 => Paeth(a, b, c),
						_ => 0,
					};
					cur[i] = (byte)(cur[i] + predictor);
				}
				int y = height - 1 - row;
				for (int x = 0; x < width; x++)
				{
					int k = x * channels;
					pixels[y * width + x] = new Color32(cur[k], cur[k + 1], cur[k + 2], channels == 4 ? cur[k + 3] : (byte)255);
				}
				var swap = prev;
				prev = cur;
				cur = swap;
			}
			return true;
		}

		static int Paeth(int a, int b, int c)
		{
			int p = a + b - c;
			int pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
			if (pa <= pb && pa <= pc)
				return a;
			return pb <= pc ? b : c;
		}

		static void WriteChunk(Stream s, string type, byte[] body)
		{
			var header = new byte[8];
			WriteBigEndian(header, 0, (uint)body.Length);
			System.Text.Encoding.ASCII.GetBytes(type, 0, 4, header, 4);
			s.Write(header, 0, 8);
			s.Write(body, 0, body.Length);
			var crcBytes = new byte[4];
			WriteBigEndian(crcBytes, 0, Crc32(header, 4, 4, body));
			s.Write(crcBytes, 0, 4);
		}

		// CRC-32 (ISO 3309) over the chunk type and body.
		static uint Crc32(byte[] type, int offset, int count, byte[] body)
		{
			if (s_crcTable == null)
			{
				var table = new uint[256];
				for (uint n = 0; n < 256; n++)
				{
					uint c = n;
					for (int k = 0; k < 8; k++)
						c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
					table[n] = c;
				}
				s_crcTable = table;
			}
			uint crc = 0xFFFFFFFFu;
			for (int i = offset; i < offset + count; i++)
				crc = s_crcTable[(crc ^ type[i]) & 0xFF] ^ (crc >> 8);
			foreach (byte b in body)
				crc = s_crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
			return crc ^ 0xFFFFFFFFu;
		}

		static void WriteBigEndian(byte[] buffer, int offset, uint value)
		{
			buffer[offset] = (byte)(value >> 24);
			buffer[offset + 1] = (byte)(value >> 16);
			buffer[offset + 2] = (byte)(value >> 8);
			buffer[offset + 3] = (byte)value;
		}

		static uint ReadBigEndian(byte[] buffer, int offset)
		{
			return (uint)(buffer[offset] << 24 | buffer[offset + 1] << 16 | buffer[offset + 2] << 8 | buffer[offset + 3]);
		}
	}
}
