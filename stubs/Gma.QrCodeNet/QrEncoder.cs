// Stand-in for Gma.QrCodeNet's QrEncoder, QrCode, BitMatrix and ErrorCorrectionLevel: the symbol is encoded by QRCoder.
using System;
using QRCoder;

namespace Gma.QrCodeNet.Encoding
{
    /// <summary>
    /// Null content or any exception thrown by QRCoder, such as content too long for the level,
    /// gives false with qrCode left null.
    /// </summary>
    public enum ErrorCorrectionLevel { L, M, Q, H }

    /// <summary>Dark (true) and light modules of a symbol, without quiet zone.</summary>
    public sealed class BitMatrix
    {
        private readonly bool[,] m_Modules;

        public BitMatrix(bool[,] modules) { m_Modules = modules; }

        public int Width => m_Modules.GetLength(0);

        public int Height => m_Modules.GetLength(1);

        public bool this[int x, int y] => m_Modules[x, y];
    }

    public sealed class QrCode
    {
        public QrCode(BitMatrix matrix) { Matrix = matrix; }

        public BitMatrix Matrix { get; }
    }

    public sealed class QrEncoder
    {
        private readonly ErrorCorrectionLevel m_Level;

        public QrEncoder(ErrorCorrectionLevel level) { m_Level = level; }

        public bool TryEncode(string content, out QrCode qrCode)
        {
            qrCode = null;
            if (content == null)
            {
                return false;
            }

            try
            {
                using (var generator = new QRCodeGenerator())
                using (var data = generator.CreateQrCode(content, (QRCodeGenerator.ECCLevel)Enum.Parse(typeof(QRCodeGenerator.ECCLevel), m_Level.ToString())))
                {
                    // QRCoder's matrix carries a quiet zone of 4 modules on each side.
                    const int quietZone = 4;
                    int size = data.ModuleMatrix.Count - 2 * quietZone;
                    var modules = new bool[size, size];
                    for (int y = 0; y < size; y++)
                    {
                        for (int x = 0; x < size; x++)
                        {
                            modules[x, y] = data.ModuleMatrix[y + quietZone][x + quietZone];
                        }
                    }

                    qrCode = new QrCode(new BitMatrix(modules));
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
