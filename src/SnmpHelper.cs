/*
 * Reads a printer over SNMP v2c (UDP port 161, community "public"): its toner supplies from the
 * standard Printer MIB, its make and model from hrDeviceDescr or sysDescr, and its MAC from
 * ifPhysAddress. No SNMP library is served here, so the small BER encoding and decoding that
 * GET and GETNEXT need lives in this class. A printer that does not answer within the short
 * timeout counts as not reachable.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace PrinterTonerMonitor
{
    public static class SnmpHelper
    {
        /// <summary>
        /// Each column OID already ends in device index 1; a supply index such as ".3" is appended
        /// to reach one entry.
        /// </summary>
        private const string SuppliesDescription = "1.3.6.1.2.1.43.11.1.1.6.1";
        private const string SuppliesMaxCapacity = "1.3.6.1.2.1.43.11.1.1.8.1";
        private const string SuppliesLevel = "1.3.6.1.2.1.43.11.1.1.9.1";
        private const string HrDeviceDescr = "1.3.6.1.2.1.25.3.2.1.3.1";
        private const string SysDescr = "1.3.6.1.2.1.1.1.0";
        private const string IfPhysAddress = "1.3.6.1.2.1.2.2.1.6";
        private const byte GetRequest = 0xA0, GetNextRequest = 0xA1, Response = 0xA2;
        /// <summary>
        /// Applies to each Receive; one that waits longer throws SocketException, which the public
        /// methods turn into their not-reachable result.
        /// </summary>
        private const int TimeoutMs = 1500;
        /// <summary>
        /// Order matters: it fixes the dictionary's keys, and a description naming two colours
        /// counts as the one listed first.
        /// </summary>
        private static readonly string[] Colours = { "Black", "Cyan", "Magenta", "Yellow" };
        /// <summary>
        /// Seeded from the tick count, masked to 0..65535, and advanced with Interlocked so
        /// concurrent requests get distinct IDs.
        /// </summary>
        private static int requestId = Environment.TickCount & 0xFFFF;

        /// <summary>
        /// Each colour's level as a percentage of its supply's maximum capacity, null where the
        /// printer has no such supply or reports no known level or capacity (the MIB's negative
        /// values). Returns null as a whole when the printer does not answer.
        /// </summary>
        public static Dictionary<string, int?> GetTonerPercentages(string ip)
        {
            try
            {
                var toner = Colours.ToDictionary(c => c, c => (int?)null);
                foreach (var (oid, value) in Walk(ip, SuppliesDescription))
                {
                    string description = value is byte[] text ? Encoding.ASCII.GetString(text) : "";
                    string colour = Colours.FirstOrDefault(c => description.IndexOf(c, StringComparison.OrdinalIgnoreCase) >= 0);
                    // A description naming no colour is skipped, and so is a further supply of a
                    // colour that already has a level. The first readable supply of each colour
                    // wins, and one with an unreadable level leaves null for a later supply to
                    // fill.
                    if (colour == null || toner[colour].HasValue)
                        continue;

                    // The OID's tail after the column, e.g. ".3" for supply 3, picks the same row
                    // in the capacity and level columns, which are read in one GET.
                    string index = oid.Substring(SuppliesDescription.Length);
                    var values = Get(ip, SuppliesMaxCapacity + index, SuppliesLevel + index);
                    // Integer division truncates: level 150 of capacity 1000 gives 15. A negative
                    // level, or a capacity of zero or less, leaves the colour null.
                    if (values[0] is long max && values[1] is long level && max > 0 && level >= 0)
                        toner[colour] = (int)(level * 100 / max);
                }
                return toner;
            }
            catch (SocketException)
            {
                // A timeout at any point, even midway through the walk, discards the partial
                // result.
                return null;
            }
        }

        /// <summary>
        /// The first non-zero six-byte ifPhysAddress as hex pairs, and the device description split
        /// into make (its first word) and model (the rest). Empty strings where nothing answers.
        /// </summary>
        public static (string mac, string make, string model) GetPrinterInfo(string ip)
        {
            try
            {
                // One GET asks for both; hrDeviceDescr comes first, so it wins when both hold
                // non-blank text, and sysDescr fills in otherwise.
                string description = Get(ip, HrDeviceDescr, SysDescr)
                    .Select(v => v is byte[] text ? Encoding.ASCII.GetString(text).Trim() : "")
                    .FirstOrDefault(d => d.Length > 0) ?? "";
                // Walked lazily, so requests stop at the first usable address; entries that are
                // not six bytes long or are all zero are passed over.
                string mac = Walk(ip, IfPhysAddress)
                    .Select(v => v.value as byte[])
                    .Where(b => b != null && b.Length == 6 && b.Any(x => x != 0))
                    .Select(b => string.Join(":", b.Select(x => x.ToString("X2"))))
                    .FirstOrDefault() ?? "";

                // Split at the first space: "Make Model 100" gives make "Make" and model "Model
                // 100". With no space, the whole text is the make and the model is empty.
                int space = description.IndexOf(' ');
                return space < 0
                    ? (mac, description, "")
                    : (mac, description.Substring(0, space), description.Substring(space + 1).Trim());
            }
            catch (SocketException)
            {
                return ("", "", "");
            }
        }

        private static object[] Get(string ip, params string[] oids)
        {
            return Request(ip, GetRequest, oids).Select(v => v.value).ToArray();
        }

        /// <summary>
        /// Each GETNEXT step asks for the OID after the last one returned. The walk stops when the
        /// agent gives no value, the answer leaves the column, or 256 steps pass. As an iterator it
        /// sends nothing until enumerated, and it throws where it is enumerated.
        /// </summary>
        private static IEnumerable<(string oid, object value)> Walk(string ip, string column)
        {
            string oid = column;
            for (int i = 0; i < 256; i++)
            {
                var (next, value) = Request(ip, GetNextRequest, oid)[0];
                // The trailing dot keeps an OID such as "...6.10" from passing as part of column
                // "...6.1".
                if (value == null || !next.StartsWith(column + "."))
                    yield break;
                yield return (next, value);
                oid = next;
            }
        }

        /// <summary>
        /// Sends one UDP datagram to port 161 and waits for the reply with the same request ID. Any
        /// other datagram is dropped and the wait repeats, each time with the full timeout.
        /// </summary>
        private static List<(string oid, object value)> Request(string ip, byte pduType, params string[] oids)
        {
            int id = Interlocked.Increment(ref requestId);
            var varbinds = oids.Select(o => Tlv(0x30, EncodeOid(o), new byte[] { 0x05, 0x00 })).ToArray();
            // Version 1 here means SNMPv2c; error status and error index are zero in a request,
            // and each varbind carries BER NULL as its value.
            byte[] message = Tlv(0x30, EncodeInteger(1), Tlv(0x04, Encoding.ASCII.GetBytes("public")),
                Tlv(pduType, EncodeInteger(id), EncodeInteger(0), EncodeInteger(0), Tlv(0x30, varbinds)));

            using (var udp = new UdpClient())
            {
                udp.Client.ReceiveTimeout = TimeoutMs;
                udp.Connect(IPAddress.Parse(ip), 161);
                udp.Send(message, message.Length);
                while (true)
                {
                    var remote = new IPEndPoint(IPAddress.Any, 0);
                    var result = ParseResponse(udp.Receive(ref remote), id);
                    if (result != null)
                        return result;
                }
            }
        }

        /// <summary>
        /// The varbinds of a response to request <paramref name="id"/>, or null for any other
        /// datagram. A value the agent does not have (noSuchObject, noSuchInstance, endOfMibView,
        /// or an SNMPv1 error status) comes back as null.
        /// </summary>
        private static List<(string oid, object value)> ParseResponse(byte[] data, int id)
        {
            try
            {
                int pos = 0;
                // Steps into the message and past version and community, then into the PDU. A PDU
                // that is not a Response, or that carries another ID, marks the datagram as not
                // ours.
                ReadHeader(data, ref pos);
                Skip(data, ref pos);
                Skip(data, ref pos);
                if (ReadHeader(data, ref pos).tag != Response || (long)ReadValue(data, ref pos) != id)
                    return null;
                // A non-zero error status makes every value null; the error index is skipped
                // unread.
                bool error = (long)ReadValue(data, ref pos) != 0;
                Skip(data, ref pos);

                int length = ReadHeader(data, ref pos).length;
                int end = pos + length;
                var result = new List<(string oid, object value)>();
                while (pos < end)
                {
                    ReadHeader(data, ref pos);
                    string oid = (string)ReadValue(data, ref pos);
                    object value = ReadValue(data, ref pos);
                    result.Add((oid, error ? null : value));
                }
                return result;
            }
            catch (Exception ex) when (ex is IndexOutOfRangeException || ex is InvalidCastException || ex is ArgumentException)
            {
                // A truncated or malformed datagram counts as someone else's, so Request keeps
                // waiting for the real reply.
                return null;
            }
        }

        /// <summary>
        /// Short form is one length byte. In long form the low seven bits give the count of length
        /// bytes: 82 01 2C gives count 2 and length 0x012C = 300.
        /// </summary>
        private static (byte tag, int length) ReadHeader(byte[] data, ref int pos)
        {
            byte tag = data[pos++];
            int length = data[pos++];
            if (length > 0x80)
            {
                int count = length & 0x7F;
                length = 0;
                for (int i = 0; i < count; i++)
                    length = (length << 8) | data[pos++];
            }
            return (tag, length);
        }

        private static void Skip(byte[] data, ref int pos)
        {
            int length = ReadHeader(data, ref pos).length;
            pos += length;
        }

        private static object ReadValue(byte[] data, ref int pos)
        {
            var (tag, length) = ReadHeader(data, ref pos);
            int start = pos;
            pos += length;
            // Makes a length that runs past the datagram's end fail as IndexOutOfRangeException,
            // which ParseResponse catches.
            if (pos > data.Length)
                throw new IndexOutOfRangeException();

            switch (tag)
            {
                case 0x02: // INTEGER, two's complement
                    // Starting from -1 when the top bit is set sign-extends the value: the single
                    // byte FE gives (-1 << 8) | 0xFE = -2.
                    long integer = length > 0 && data[start] >= 0x80 ? -1 : 0;
                    for (int i = start; i < pos; i++)
                        integer = (integer << 8) | data[i];
                    return integer;
                case 0x41: // Counter32
                case 0x42: // Gauge32
                case 0x43: // TimeTicks
                    long unsigned = 0;
                    for (int i = start; i < pos; i++)
                        unsigned = (unsigned << 8) | data[i];
                    return unsigned;
                case 0x04: // OCTET STRING
                case 0x40: // IpAddress
                    return data.Skip(start).Take(length).ToArray();
                case 0x06: // OBJECT IDENTIFIER
                    // The first byte packs two arcs as 40*x + y, so 0x2B = 43 gives 1.3. The
                    // remaining arcs are base-128 with the top bit marking continuation: 82 2C
                    // gives (2 << 7) | 0x2C = 300.
                    var arcs = new List<long> { data[start] / 40, data[start] % 40 };
                    long arc = 0;
                    for (int i = start + 1; i < pos; i++)
                    {
                        arc = (arc << 7) | (data[i] & 0x7FL);
                        if (data[i] < 0x80)
                        {
                            arcs.Add(arc);
                            arc = 0;
                        }
                    }
                    return string.Join(".", arcs);
                default: // NULL, noSuchObject, noSuchInstance, endOfMibView
                    return null;
            }
        }

        /// <summary>
        /// The length is one byte below 128, 81 n below 256, and 82 hi lo above that, so content
        /// must stay under 65536 bytes; 200 bytes give 81 C8.
        /// </summary>
        private static byte[] Tlv(byte tag, params byte[][] parts)
        {
            byte[] content = parts.SelectMany(p => p).ToArray();
            byte[] length = content.Length < 0x80 ? new[] { (byte)content.Length }
                : content.Length < 0x100 ? new byte[] { 0x81, (byte)content.Length }
                : new byte[] { 0x82, (byte)(content.Length >> 8), (byte)content.Length };
            return new[] { tag }.Concat(length).Concat(content).ToArray();
        }

        /// <summary>
        /// Encodes minimal two's complement: a leading 00 is dropped while the next byte's top bit
        /// is clear, and a leading FF while it is set. So 1 gives 01, 200 gives 00 C8 (the 00 keeps
        /// it positive), and -1 gives FF.
        /// </summary>
        private static byte[] EncodeInteger(int value)
        {
            var bytes = BitConverter.GetBytes(value).Reverse().ToList();
            while (bytes.Count > 1 && ((bytes[0] == 0x00 && bytes[1] < 0x80) || (bytes[0] == 0xFF && bytes[1] >= 0x80)))
                bytes.RemoveAt(0);
            return Tlv(0x02, bytes.ToArray());
        }

        /// <summary>
        /// Reverses the OID decoding in ReadValue: 300 becomes 82 2C, with the low seven bits last
        /// and each higher group carrying the top bit. Every arc must parse as a uint, or
        /// uint.Parse throws.
        /// </summary>
        private static byte[] EncodeOid(string oid)
        {
            uint[] arcs = oid.Split('.').Select(uint.Parse).ToArray();
            var body = new List<byte> { (byte)(arcs[0] * 40 + arcs[1]) };
            foreach (uint arc in arcs.Skip(2))
            {
                var chunk = new List<byte> { (byte)(arc & 0x7F) };
                for (uint rest = arc >> 7; rest > 0; rest >>= 7)
                    chunk.Insert(0, (byte)(0x80 | (rest & 0x7F)));
                body.AddRange(chunk);
            }
            return Tlv(0x06, body.ToArray());
        }
    }
}
