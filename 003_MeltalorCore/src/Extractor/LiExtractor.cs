/*
 * Reads TS recordings packet by packet and rebuilds each PID's payloads into units that begin at a
 * payload-unit-start packet. A unit whose payload begins with LIF1 carries a file. Its header is
 * parsed, and the content is decrypted when a key name is given, checked against MD5 and written
 * under its path into the destination. Each input adds an LiTsStreamStat with its packet count,
 * counter gaps and file results. LiExtractorStat turns these into XML and back. Progress is the
 * percentage of total input bytes read, and cancel stops the loop between packets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Meltalor.Core;

namespace Meltalor.Extractor
{
    /// <summary>
    /// good: written out. corrupted: header cut short, a packet lost, decryption failed or MD5
    /// mismatch. noKey: encrypted with a key name that has no match.
    /// </summary>
    public enum LiFileResult { good, corrupted, noKey }

    public class LiFileStat
    {
        public string path { get; set; }
        public long size { get; set; }
        public LiFileResult result { get; set; }
    }

    public class LiTsStreamStat
    {
        public string name { get; set; }
        public long packets { get; set; }
        public int counterGaps { get; set; }
        public List<LiFileStat> files { get; set; } = new List<LiFileStat>();
    }

    public class LiExtractorStat : ILiXmlSerializable
    {
        public List<LiTsStreamStat> tsStreamStats { get; private set; } = new List<LiTsStreamStat>();

        public void serialize(XElement element)
        {
            // One ts element per input, with one file child per file; a null path is written as
            // "".
            foreach (var ts in tsStreamStats)
                element.Add(new XElement("ts", new XAttribute("name", ts.name), new XAttribute("packets", ts.packets), new XAttribute("counterGaps", ts.counterGaps),
                    ts.files.Select(f => new XElement("file", new XAttribute("path", f.path ?? ""), new XAttribute("size", f.size), new XAttribute("result", f.result)))));
        }

        public void deserialize(XElement element)
        {
            // The inverse of serialize; result is parsed back by its enum name.
            tsStreamStats = element.Elements("ts").Select(ts => new LiTsStreamStat
            {
                name = (string)ts.Attribute("name"),
                packets = (long)ts.Attribute("packets"),
                counterGaps = (int)ts.Attribute("counterGaps"),
                files = ts.Elements("file").Select(f => new LiFileStat
                {
                    path = (string)f.Attribute("path"),
                    size = (long)f.Attribute("size"),
                    result = (LiFileResult)Enum.Parse(typeof(LiFileResult), (string)f.Attribute("result"))
                }).ToList()
            }).ToList();
        }
    }

    /// <summary>
    /// Extracts the files that TS recordings carry (shared/FORMAT.md) into a destination storage.
    /// </summary>
    public class LiExtractor
    {
        /// <summary>
        /// The payloads of one unit on one PID; corrupted once a packet of it was lost.
        /// </summary>
        private class Unit : MemoryStream
        {
            /// <summary>
            /// Set when a continuity-counter gap is seen while this unit is open.
            /// </summary>
            public bool corrupted;
        }

        private readonly LiStorageItem[] storageItems;
        private readonly LiStorage destination;
        private readonly int pidToExtract;
        private bool canceled;

        public LiKey[] keys { get; set; } = new LiKey[0];
        public LiExtractorStat stat { get; private set; } = new LiExtractorStat();

        /// <summary>
        /// The percentage of the inputs' packets read.
        /// </summary>
        public int progressValue { get; private set; }
        /// <summary>
        /// Raised only when the whole percentage changes.
        /// </summary>
        public event EventHandler progressChanged;

        /// <summary>
        /// pidToExtract 0 takes every PID.
        /// </summary>
        public LiExtractor(LiStorageItem[] storageItems, LiStorage destination, int pidToExtract)
        {
            this.storageItems = storageItems;
            this.destination = destination;
            this.pidToExtract = pidToExtract;
        }

        /// <summary>
        /// Stops the extraction at the next packet; the unit being received is dropped.
        /// </summary>
        public void cancel()
        {
            canceled = true;
        }

        public void start()
        {
            var packet = new byte[LiWiseTsFileFinder.packetSize];
            // The total size of all inputs is the base of the percentage: after 37 of 100 packets,
            // progressValue is 37.
            long size = storageItems.Sum(x => x.storage.getStreamSize(x.name)), read = 0;
            // Once canceled, no further input is opened.
            foreach (var item in storageItems.TakeWhile(x => !canceled))
                using (var stream = item.storage.openStreamRead(item.name, 0))
                {
                    // A non-TS input is skipped without a stat entry. Position is reset afterwards
                    // because isTs consumed the first 377 bytes.
                    if (!LiWiseTsFileFinder.isTs(stream))
                    {
                        LiModule.logWriter.log(LiLogType.LOG_WARNING, "\"{0}\" is not a TS file!", item.name);
                        continue;
                    }
                    stream.Position = 0;
                    LiModule.logWriter.log("Extracting \"{0}\"...", item.name);
                    var tsStat = new LiTsStreamStat { name = item.name };
                    stat.tsStreamStats.Add(tsStat);
                    // Units and counters are kept per input, so a PID does not carry over between
                    // files.
                    var units = new Dictionary<int, Unit>();
                    var counters = new Dictionary<int, int>();

                    // A short final packet ends the loop and is not processed.
                    while (!canceled && LiWiseTsFileFinder.read(stream, packet) == packet.Length)
                    {
                        tsStat.packets++;
                        read += packet.Length;
                        var progress = (int)(read * 100 / size);
                        if (progress != progressValue)
                        {
                            progressValue = progress;
                            progressChanged?.Invoke(this, EventArgs.Empty);
                        }
                        // The PID is 13 bits from bytes 1 and 2: 0x41, 0x00 gives 256, and 0x40 in
                        // byte 1 is the unit-start flag. Adaptation is bits 4 and 5 of byte 3.
                        int pid = (packet[1] & 0x1F) << 8 | packet[2];
                        int adaptation = (packet[3] >> 4) & 3;
                        // Skipped but still counted: a lost 0x47 sync byte, another PID, or no
                        // payload (adaptation 0 or 2).
                        if (packet[0] != 0x47 || (pidToExtract != 0 && pid != pidToExtract) || (adaptation & 1) == 0)
                            continue;

                        Unit unit;
                        units.TryGetValue(pid, out unit);
                        int counter = packet[3] & 0x0F, last;
                        // The 4-bit counter must step by one modulo 16, so 15 is followed by 0.
                        // The first packet of a PID is not checked.
                        if (counters.TryGetValue(pid, out last) && counter != ((last + 1) & 0x0F))
                        {
                            LiModule.logWriter.log(LiLogType.LOG_WARNING, "Invalid Counter!");
                            tsStat.counterGaps++;
                            if (unit != null)
                                unit.corrupted = true;
                        }
                        counters[pid] = counter;

                        // A unit start closes the PID's open unit and opens a new one.
                        if ((packet[1] & 0x40) != 0)
                        {
                            if (unit != null)
                                finish(unit, tsStat);
                            units[pid] = unit = new Unit();
                        }

                        // With adaptation 3, byte 4 gives the adaptation field's length, so
                        // packet[4] = 10 puts the payload at 15. An offset of 188 or more means
                        // there is no payload.
                        int offset = adaptation == 3 ? 5 + packet[4] : 4;
                        // Payload with no open unit is dropped, whether it comes before the first
                        // start or after the unit was discarded.
                        if (unit == null || offset >= packet.Length)
                            continue;
                        unit.Write(packet, offset, packet.Length - offset);
                        // Units that carry no file (tables, video, ...) are dropped at once.
                        if (unit.Length >= 4 && !isFile(unit.GetBuffer(), unit.Length))
                            units.Remove(pid);
                    }

                    // Units still open at the end of the input are finished, unless the run was
                    // canceled.
                    if (!canceled)
                        foreach (var unit in units.Values)
                            finish(unit, tsStat);
                }
        }

        /// <summary>
        /// A unit carries a file when its first 4 bytes are LIF1.
        /// </summary>
        private static bool isFile(byte[] buffer, long length)
        {
            return length >= 4 && Encoding.ASCII.GetString(buffer, 0, 4) == "LIF1";
        }

        /// <summary>
        /// The header, after LIF1, holds: a 2-byte path length and a UTF-8 path, a 1-byte key-name
        /// length and the name, a 16-byte salt only when the name is non-empty, a 16-byte MD5, an
        /// 8-byte size, then the content. The entry starts as corrupted, so any early return leaves
        /// that result unless noKey is set.
        /// </summary>
        private void finish(Unit unit, LiTsStreamStat tsStat)
        {
            var data = unit.ToArray();
            if (!isFile(data, data.Length))
                return;

            var file = new LiFileStat { result = LiFileResult.corrupted };
            tsStat.files.Add(file);
            // The cursor is shared by the readers below; bytes throws when the header runs past
            // the data.
            int p = 4;
            Func<int, byte[]> bytes = n =>
            {
                if (p + n > data.Length)
                    throw new EndOfStreamException();
                p += n;
                return data.Skip(p - n).Take(n).ToArray();
            };
            // Big-endian: the bytes 0x01, 0x02 give 258.
            Func<int, long> number = n => bytes(n).Aggregate(0L, (v, b) => v << 8 | b);
            Func<int, string> text = n => Encoding.UTF8.GetString(bytes(n));

            string keyName;
            byte[] salt = null, md5;
            try
            {
                file.path = text((int)number(2));
                keyName = text((int)number(1));
                if (keyName.Length > 0)
                    salt = bytes(16);
                md5 = bytes(16);
                file.size = number(8);
            }
            catch (EndOfStreamException)
            {
                // The path is still null when the data ends within its length or text.
                LiModule.logWriter.log(LiLogType.LOG_ERROR, "File \"{0}\" is corrupted!", file.path);
                return;
            }

            var key = keys.FirstOrDefault(k => k.name == keyName);
            // Without a salt, the file is plain, and the key is not used.
            if (salt != null && key == null)
            {
                file.result = LiFileResult.noKey;
                LiModule.logWriter.log(LiLogType.LOG_WARNING, "There is no key \"{0}\" for file \"{1}\"!", keyName, file.path);
                return;
            }

            var plain = new MemoryStream();
            // Decoded only when no packet was lost and the data holds at least size bytes; bytes
            // after the content are ignored. The MD5 covers the decrypted content, and a
            // CryptographicException leaves the file corrupted.
            if (!unit.corrupted && data.Length - p >= file.size)
                try
                {
                    Stream content = new MemoryStream(data, p, (int)file.size);
                    if (salt != null)
                        content = LiModule.provider.createAesStream(content, key.value, salt);
                    content.CopyTo(plain);
                    plain.Position = 0;
                    if (LiUtil.isEqual(LiModule.provider.getMD5(plain), md5))
                        file.result = LiFileResult.good;
                }
                catch (CryptographicException)
                {
                }

            if (file.result != LiFileResult.good)
            {
                LiModule.logWriter.log(LiLogType.LOG_ERROR, "File \"{0}\" is corrupted!", file.path);
                return;
            }

            // Splits at the last '/' and creates the folders: "a/b/c.txt" gives the storage "a/b"
            // and the stream "c.txt"; without a slash, the file goes at the root.
            int slash = file.path.LastIndexOf('/');
            var storage = destination.openStorageByPath(slash < 0 ? "" : file.path.Substring(0, slash), true);
            using (var output = storage.createStream(file.path.Substring(slash + 1), 0))
                plain.WriteTo(output);
            // The recorded size becomes the written length.
            file.size = plain.Length;
            LiModule.logWriter.log("File \"{0}\" has been extracted.", file.path);
        }

        public void saveStat(Stream stream)
        {
            // The root element is "stat", which readStat in the app reads back through
            // deserialize.
            var doc = new XDocument(new XElement("stat"));
            stat.serialize(doc.Root);
            doc.Save(stream);
        }
    }
}
