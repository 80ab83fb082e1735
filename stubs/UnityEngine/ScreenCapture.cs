// Stand-in for UnityEngine.ScreenCapture until the rendering stand-in's lands: a blank (black) PNG of
// Screen's size, written on a later frame as Unity does; a relative path is under persistentDataPath,
// as on a phone.
using System.IO;
using System.IO.Compression;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class ScreenCapture
    {
        public static void CaptureScreenshot(string filename)
        {
            string path = Path.Combine(Application.persistentDataPath, filename);
            int w = Screen.width, h = Screen.height;
            Later.Do(() =>
            {
                var pixels = new MemoryStream();
                using (var z = new ZLibStream(pixels, CompressionLevel.Fastest, true))
                    for (int y = 0; y < h; y++) z.Write(new byte[1 + w], 0, 1 + w);
                var header = new byte[13];
                Big(header, 0, (uint)w);
                Big(header, 4, (uint)h);
                header[8] = 8;
                var png = new MemoryStream();
                png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
                Chunk(png, "IHDR", header);
                Chunk(png, "IDAT", pixels.ToArray());
                Chunk(png, "IEND", new byte[0]);
                File.WriteAllBytes(path, png.ToArray());
            });
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var b = new byte[12 + data.Length];
            Big(b, 0, (uint)data.Length);
            for (int i = 0; i < 4; i++) b[4 + i] = (byte)type[i];
            data.CopyTo(b, 8);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8 + data.Length; i++)
            {
                crc ^= b[i];
                for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1));
            }
            Big(b, 8 + data.Length, ~crc);
            s.Write(b, 0, b.Length);
        }

        static void Big(byte[] b, int at, uint v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }
    }
}
