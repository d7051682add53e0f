/*
 * Optionally compresses and XOR-scrambles request bodies, and reverses the same steps on
 * responses. A generator seeded from the clock advances once per request while headers are built,
 * and the request key is exported from its state. A key beginning with "Z" means gzip is applied:
 * before scrambling when sending, and after unscrambling when receiving. A response is unscrambled
 * only when the server returns an OBFUSC header, whose value is the key used.
 */
using System;
using System.IO;
using System.Text;
using Unity.IO.Compression;
using UnityEngine;

namespace EvneDor
{
    public class EncryptedSelnoRelter : BasicSelnoRelter
    {
        public bool EncryptionEnabled = false;

        /// <summary>
        /// Advanced once on every PopulateRequestHeaders call whether or not encryption is on; its
        /// exported seed hash forms the request key.
        /// </summary>
        private SelnoRelRandom ObfuscKeyGenerator = new SelnoRelRandom();

        public EncryptedSelnoRelter(System.Collections.Generic.List<string> endPointUrls) : base(endPointUrls)
        {
            SeedObfuscKeyGenerator();
        }

        public EncryptedSelnoRelter(System.Collections.Generic.List<string> endPointUrls, Options defaultOptions) : base(endPointUrls, defaultOptions)
        {
            SeedObfuscKeyGenerator();
        }

        private void SeedObfuscKeyGenerator()
        {
            long ticks = DateTime.Now.Ticks;
            // The 64-bit tick count is split into two 32-bit halves, and the seed array mixes them
            // with a product and a difference that wrap under the default unchecked arithmetic.
            int MostSignificantBits = (int)((ticks >> 32) & 0xFFFFFFFFL);
            int LeastSignificantBits = (int)(ticks & 0xFFFFFFFFL);
            ObfuscKeyGenerator.ReSeed(new int[] { LeastSignificantBits, MostSignificantBits, LeastSignificantBits * MostSignificantBits, LeastSignificantBits - MostSignificantBits });
        }

        public override void HandleResponses(WWW www, SelnoRelRequest[] requests, Options options)
        {
            var bytes = www.bytes;

            // The server's OBFUSC header value is the key; without that header the bytes are
            // decoded as plain UTF-8.
            if (www.responseHeaders.ContainsKey("OBFUSC"))
            {
                bytes = Encrypt(bytes, www.responseHeaders["OBFUSC"], CompressionMode.Decompress);
            }

            var encoder = new System.Text.UTF8Encoding();
            HandleResponses(encoder.GetString(bytes), requests, options);
        }

        protected virtual string GetEncryptionKey()
        {
            // The Z prefix always asks for compression, so every body sent with encryption enabled
            // is gzip-compressed before scrambling.
            return "Z" + ObfuscKeyGenerator.ExportSeedHash();
        }

        protected override byte[] GenerateRequestBytes(string requestString)
        {
            var bytes = base.GenerateRequestBytes(requestString);

            if (EncryptionEnabled) bytes = Encrypt(bytes, GetEncryptionKey(), CompressionMode.Compress);

            return bytes;
        }

        private byte[] Encrypt(byte[] bytes, string key, CompressionMode compressionMode)
        {
            bool compressionEnabled = false;

            // check if compression is included with this request
            if (key.StartsWith("Z"))
            {
                // The prefix is removed so that only the remaining text seeds the generator.
                key = key.Substring(1);
                compressionEnabled = true;
            }

            // seed the number generator with the encryption key
            SelnoRelRandom encryptionKeyGenerator = new SelnoRelRandom();
            // XOR with the same byte sequence undoes itself, so given a generator that repeats its
            // sequence for the same key, this one routine both scrambles and unscrambles.
            encryptionKeyGenerator.ReSeed(key);

            // compress the request
            if (compressionEnabled == true && compressionMode == CompressionMode.Compress)
            {
                using (MemoryStream output = new MemoryStream())
                {
                    using (GZipStream gzip = new GZipStream(output, compressionMode))
                    {
                        gzip.Write(bytes, 0, bytes.Length);
                    }
                    bytes = output.ToArray();
                }
            }

            // xor it with our random number string to make it trickier for
            // unauthorized users to reverse engineer, and just make non-typical
            // binary data to send across the wire.
            byte[] nextRand = null;
            for (int i = 0; i < bytes.Length; i++)
            {
                // Each NextAsBytes call covers four positions (0–3, 4–7 and so on); a 10-byte body
                // draws three values and uses only the first two bytes of the last one.
                if (i % 4 == 0) nextRand = encryptionKeyGenerator.NextAsBytes();

                bytes[i] = (byte)(bytes[i] ^ nextRand[i % 4]);
            }

            // decompress the response
            if (compressionEnabled == true && compressionMode == CompressionMode.Decompress)
            {
                using (MemoryStream output = new MemoryStream(bytes))
                {
                    using (GZipStream gzip = new GZipStream(output, compressionMode))
                    {
                        // incrementally grow the buffer, this keeps us from being greedy about memory requirements...
                        bytes = new byte[0];
                        byte[] buffer = new byte[1024];
                        int nRead;
                        // The output grows by exactly the bytes read in each pass: reads of 1024
                        // and then 300 give a 1024-byte array and then a 1324-byte one, each
                        // copied from the previous.
                        while ((nRead = gzip.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            byte[] newbytes = bytes;
                            bytes = new byte[newbytes.Length + nRead];
                            Array.Copy(newbytes, bytes, newbytes.Length);
                            Array.Copy(buffer, 0, bytes, newbytes.Length, nRead);
                        }
                    }
                }
            }

            return bytes;
        }

        public override void PopulateRequestHeaders(System.Collections.Generic.Dictionary<string, string> headers, Options options)
        {
            base.PopulateRequestHeaders(headers, options);

            // Ensure that this is generated even if encryption is not enabled, to ensure consistency of the random seed on the client/server boundary
            ObfuscKeyGenerator.Next();

            // In Send, GenerateRequestBytes runs after this method with no generator step in
            // between, so the body is scrambled from the same generator state that produced this
            // header's key.
            if (EncryptionEnabled) headers["obfusc"] = GetEncryptionKey();
        }
    }
}
