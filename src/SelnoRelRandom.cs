using System;

namespace EvneDor
{
    /// <summary>
    /// Small deterministic generator (xorshift128) for the request obfuscation: the same seed, or
    /// the same key string, always gives the same stream, so the other side can undo the XOR.
    /// </summary>
    public class SelnoRelRandom
    {
        private uint _x, _y, _z, _w;

        public SelnoRelRandom()
        {
            ReSeed(new int[] { Environment.TickCount, 0, 0, 0 });
        }

        public void ReSeed(int[] seed)
        {
            _x = (uint)seed[0];
            _y = (uint)(seed.Length > 1 ? seed[1] : 0);
            _z = (uint)(seed.Length > 2 ? seed[2] : 0);
            _w = (uint)(seed.Length > 3 ? seed[3] : 0);
            // An all-zero state would only ever give zeros.
            if ((_x | _y | _z | _w) == 0) _w = 0x9E3779B9;
        }

        /// <summary>
        /// Folds the key's characters into the four seed words.
        /// </summary>
        public void ReSeed(string key)
        {
            int[] seed = new int[4];
            for (int i = 0; i < key.Length; i++) seed[i % 4] = seed[i % 4] * 31 + key[i];
            ReSeed(seed);
        }

        public int Next()
        {
            uint t = _x ^ (_x << 11);
            _x = _y;
            _y = _z;
            _z = _w;
            _w = _w ^ (_w >> 19) ^ t ^ (t >> 8);
            return (int)_w;
        }

        /// <summary>
        /// The next value as 4 bytes, lowest byte first.
        /// </summary>
        public byte[] NextAsBytes()
        {
            uint value = (uint)Next();
            return new byte[] { (byte)value, (byte)(value >> 8), (byte)(value >> 16), (byte)(value >> 24) };
        }

        /// <summary>
        /// The current state as text, which changes with every Next; a key for ReSeed(string).
        /// </summary>
        public string ExportSeedHash()
        {
            return _x.ToString("x8") + _y.ToString("x8") + _z.ToString("x8") + _w.ToString("x8");
        }
    }
}
