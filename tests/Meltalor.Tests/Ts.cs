/*
 * Test helper that builds transport stream recordings as a list of 188-byte packets and builds the
 * file records carried inside them. add splits a unit across packets on one pid and keeps a
 * per-pid continuity counter that persists across calls. save writes the packets to disk in the
 * order they were added. file builds a record whose content may be encrypted with a
 * password-derived key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Meltalor.Tests
{
    /// <summary>
    /// Builds TS recordings as shared/FORMAT.md describes them.
    /// </summary>
    class Ts
    {
        public readonly List<byte[]> packets = new List<byte[]>();
        private readonly Dictionary<int, int> counters = new Dictionary<int, int>();

        /// <summary>
        /// Adds a unit on pid; its first packet carries an adaptation field of the given length when
        /// that is not negative.
        /// </summary>
        public Ts add(int pid, byte[] unit, int adaptation = -1)
        {
            // The loop runs at least once, so an empty unit still yields one start packet.
            for (int offset = 0, first = 1; offset < unit.Length || first == 1; first = 0)
            {
                var packet = Enumerable.Repeat((byte)0xFF, 188).ToArray();
                int counter = counters.ContainsKey(pid) ? counters[pid] : 0, start = 4;
                // The counter wraps at 16, so 15 is followed by 0.
                counters[pid] = (counter + 1) & 15;
                packet[0] = 0x47;
                // Only the first packet sets the 0x40 start flag; the pid's high bits share byte
                // 1.
                packet[1] = (byte)(first << 6 | pid >> 8);
                packet[2] = (byte)pid;
                // 0x30 marks an adaptation field followed by payload, and 0x10 marks payload only.
                packet[3] = (byte)((first == 1 && adaptation >= 0 ? 0x30 : 0x10) | counter);
                if (first == 1 && adaptation >= 0)
                {
                    packet[4] = (byte)adaptation;
                    start = 5 + adaptation;
                }
                // A 200-byte unit fills 184 bytes and then 16; the unused tail stays 0xFF.
                int n = Math.Min(188 - start, unit.Length - offset);
                Array.Copy(unit, offset, packet, start, n);
                offset += n;
                packets.Add(packet);
            }
            return this;
        }

        public static byte[] file(string path, string content, string keyName = "", string password = null, bool badMd5 = false)
        {
            var plain = Encoding.UTF8.GetBytes(content);
            var data = plain;
            // The salt is written only when a key name is given.
            var salt = new byte[keyName.Length > 0 ? 16 : 0];
            if (keyName.Length > 0)
                using (var derive = new Rfc2898DeriveBytes(password, salt, 1000))
                using (var aes = Aes.Create())
                {
                    // The 48 derived bytes split into a 32-byte AES key and a 16-byte IV.
                    var bytes = derive.GetBytes(48);
                    data = aes.CreateEncryptor(bytes.Take(32).ToArray(), bytes.Skip(32).ToArray()).TransformFinalBlock(plain, 0, plain.Length);
                }
            // The digest covers the plaintext, not the encrypted data.
            var md5 = badMd5 ? new byte[16] : MD5.Create().ComputeHash(plain);
            var pathBytes = Encoding.UTF8.GetBytes(path);
            // Lengths are big-endian: two bytes for the path, one for the key name, and eight for
            // the data on little-endian hosts.
            return Encoding.ASCII.GetBytes("LIF1").Concat(new[] { (byte)(pathBytes.Length >> 8), (byte)pathBytes.Length }).Concat(pathBytes)
                .Concat(new[] { (byte)keyName.Length }).Concat(Encoding.UTF8.GetBytes(keyName)).Concat(salt).Concat(md5)
                .Concat(BitConverter.GetBytes((long)data.Length).Reverse()).Concat(data).ToArray();
        }

        public void save(string path)
        {
            File.WriteAllBytes(path, packets.SelectMany(x => x).ToArray());
        }

        public static string newFolder()
        {
            var path = Path.Combine(Path.GetTempPath(), "meltalor-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
