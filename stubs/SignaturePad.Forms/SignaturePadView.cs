// Stand-in for the SignaturePad control: `sign NAME` on the text screen adds a stroke; the image is a PNG
// with one horizontal line drawn per stroke.
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SignaturePad.Forms
{
    public enum SignatureImageFormat { Png, Jpeg }

    public class SignaturePadView : View
    {
        private int _strokes;
        public string CaptionText { get; set; }
        public double CaptionFontSize { get; set; }
        public Color CaptionTextColor { get; set; }
        public Color ClearTextColor { get; set; }
        public Color SignatureLineColor { get; set; }
        public Color StrokeColor { get; set; }
        public float StrokeWidth { get; set; }

        public void Clear() => _strokes = 0;

        /// <summary>
        /// Format, crop and aspect-ratio arguments are ignored here: the stream is always a PNG 64
        /// pixels wide and 8 + 4 per stroke high (3 strokes give 20 rows), unlike SignaturePad,
        /// which encodes JPEG when that format is asked.
        /// </summary>
        public Task<Stream> GetImageStreamAsync(SignatureImageFormat format, bool shouldCrop = true, bool keepAspectRatio = true) =>
            Task.FromResult<Stream>(_strokes == 0 ? null : new MemoryStream(Png(64, 8 + 4 * _strokes)));

        internal override string Describe(string name) => Line("SignaturePad", name, _strokes + " trazos");
        internal override string Act(string verb, string arg)
        {
            if (verb != "sign") return null;
            _strokes++;
            return "";
        }

        // greyscale PNG, white with a black row for each stroke
        private byte[] Png(int width, int height)
        {
            var raw = new MemoryStream();
            for (int y = 0; y < height; y++)
            {
                raw.WriteByte(0);
                bool stroke = y >= 4 && (y - 4) % 4 == 0 && (y - 4) / 4 < _strokes;
                for (int x = 0; x < width; x++) raw.WriteByte(stroke ? (byte)0 : (byte)255);
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var header = new List<byte>();
            header.AddRange(BigEndian(width)); header.AddRange(BigEndian(height));
            header.AddRange(new byte[] { 8, 0, 0, 0, 0 });
            Chunk(png, "IHDR", header.ToArray());
            var packed = new MemoryStream();
            using (var z = new ZLibStream(packed, CompressionLevel.Optimal, true)) raw.WriteTo(z);
            Chunk(png, "IDAT", packed.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static byte[] BigEndian(int v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };

        private static void Chunk(Stream s, string type, byte[] data)
        {
            var body = new List<byte>(Encoding.ASCII.GetBytes(type));
            body.AddRange(data);
            uint crc = 0xFFFFFFFF;
            foreach (var b in body)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            s.Write(BigEndian(data.Length));
            s.Write(body.ToArray());
            s.Write(BigEndian((int)~crc));
        }
    }
}
