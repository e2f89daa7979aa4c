/*
 * Turns integer ids into strings read from an embedded resource and caches the results. The static
 * constructor classifies the frame that triggered it, recording a TrustFlags value and adding a
 * value to callerHash. The first DecodeString call opens the resource, reads its header, derives
 * decryptionKey from callerHash and SeedProvider.GetSeed, and builds state, which later steps
 * compare with fixed values to choose between normal output and substitute text. Each lookup seeks
 * to an offset derived from the id, reads an entry key and a flags word, passes the payload
 * through Cipher.Decrypt, optionally decompresses it and builds the text, all under a lock on the
 * cache.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

internal static partial class StringResources
{
    /// <summary>
    /// Null until the first cache miss opens the resource, and reset to null once the cache reaches
    /// a set count, which makes the next miss open it again.
    /// </summary>
    private static BinaryStreamReader reader;
    private static TrustFlags trust;
    /// <summary>
    /// Filled by the static constructor and read once when decryptionKey is derived, after which it
    /// is set back to zero.
    /// </summary>
    private static int callerHash;
    /// <summary>
    /// Built up during first-time setup; its final value decides between the normal path and the
    /// substitute outputs in DecodeString.
    /// </summary>
    private static int state;
    private static byte[] publicKeyToken;
    /// <summary>
    /// Entry key length used when the header holds no shared key; -1 means each entry carries its
    /// own masked length prefix.
    /// </summary>
    private static short fixedLength;
    private static int decryptionKey;
    private static StringCache cache;
    /// <summary>
    /// When the header supplies it, this one key serves every entry in place of per-entry keys.
    /// </summary>
    private static byte[] sharedKey;

    /// <summary>
    /// Runs once before first use: it sizes the cache, then looks at the method one frame up the
    /// stack and puts it in exactly one of four cases, a RuntimeMethodHandle declaring type, no
    /// frame or declaring type, a type from another assembly, or a type from this assembly. Each
    /// case sets its own trust flag and XORs its own value into check, which is then added to
    /// callerHash.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    static StringResources()
    {
        int key = -823531006;
        int mix = 2078331888 + key;
        cache = new StringCache(-2078331686 - key + mix);
        int depth = 1;
        StackTrace trace = new StackTrace(depth, false);
        depth--;
        StackFrame frame = trace.GetFrame(depth);
        int check = -~~-(-~-~~(-1178623650 + key ^ mix)) ^ ~-~-(-~~-~(1902431785 - key + mix));
        MethodBase method = frame == null ? null : frame.GetMethod();
        if (frame != null)
        {
            check ^= ~-(-~-~-~~-~((key ^ -151431184) - mix));
        }
        Type caller = method == null ? null : method.DeclaringType;
        if (caller == typeof(RuntimeMethodHandle))
        {
            trust |= TrustFlags.ReflectionCaller;
            check ^= key + -431269069 + mix + depth;
        }
        else if (caller == null)
        {
            check ^= ~-~-(-~~-~(431232827 - key - mix));
            trust = TrustFlags.NoCaller | trust;
        }
        else if (caller.Assembly != typeof(StringResources).Assembly)
        {
            check ^= key + -1829313255 ^ mix;
            trust |= TrustFlags.ForeignCaller;
        }
        else
        {
            trust |= TrustFlags.OwnAssembly;
            check ^= ~-~-(-~~-~-~((2078084644 ^ key) + mix)) - depth;
        }
        callerHash += check;
    }

    /// <summary>
    /// Decodes an LZ-style stream: each flag byte governs the next eight tokens, lowest bit first.
    /// A clear bit copies one literal byte; a set bit reads two bytes giving a length (first byte
    /// shifted right by 2, plus 3) and a 10-bit back distance. For example bytes 0x0C 0x05 give
    /// length 3 + 3 = 6 and distance 0x0C05 &amp; 1023 = 5.
    /// </summary>
    private static void Decompress(byte[] source, int position, byte[] target)
    {
        int written = 0;
        int flags = 0;
        int bit = 128;
        int total = target.Length;
        while (written < total)
        {
            if ((bit <<= 1) == 256)
            {
                bit = 1;
                flags = source[position++];
            }
            if ((flags & bit) != 0)
            {
                int count = (source[position] >> 2) + 3;
                int distance = (source[position] << 8 | source[position + 1]) & 1023;
                position += 2;
                int from = written - distance;
                // A distance reaching before the start of the output ends decoding early, leaving
                // the rest of target as zeros.
                if (from < 0)
                {
                    return;
                }
                // Copying one byte at a time lets a copy overlap its own output, so a distance
                // shorter than the length repeats a pattern; the copy also stops at the end of
                // target.
                while (--count >= 0 && written < total)
                {
                    target[written++] = target[from++];
                }
            }
            else
            {
                target[written++] = source[position++];
            }
        }
    }

    /// <summary>
    /// Returns the cached text when present. On a miss it runs setup if reader is null, then reads
    /// the entry at the offset derived from id. The loop repeats only for an entry whose flags mark
    /// a redirect; its four bytes give a new id, and the final text is cached under that id rather
    /// than the one first asked for.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static string DecodeString(int id)
    {
        int seed = 301443561;
        int offset = 584257736 - seed;
        lock (cache)
        {
            byte[] entryKey;
            int flags;
            while (true)
            {
                string cached = cache.Find(id);
                if (cached != null)
                {
                    return cached;
                }
                int key;
                if (reader == null)
                {
                    // The resource name is put together from constants, two characters per value,
                    // with the half order swapped for some values.
                    Assembly assembly = Assembly.GetExecutingAssembly();
                    state = state | (-20282806 ^ seed) + offset;
                    StringBuilder nameBuilder = new StringBuilder();
                    int part = 518298860 + seed ^ offset;
                    nameBuilder.Append((char)(part >> 16)).Append((char)part);
                    part = (517673155 ^ seed) + offset;
                    nameBuilder.Append((char)(part >> 16)).Append((char)part);
                    part = 518249721 + seed - offset;
                    nameBuilder.Append((char)(part >> 16)).Append((char)part);
                    part = (seed ^ 517083333) + offset;
                    nameBuilder.Append((char)part).Append((char)(part >> 16));
                    part = 518511870 + seed - offset;
                    nameBuilder.Append((char)(part >> 16)).Append((char)part);
                    part = (seed ^ 517476545) + offset;
                    nameBuilder.Append((char)part).Append((char)(part >> 16));
                    part = -18621193 + seed - offset;
                    nameBuilder.Append((char)part);
                    Stream resource = assembly.GetManifestResourceStream(nameBuilder.ToString());
                    // Inspects the direct caller of DecodeString the same way the static
                    // constructor does, folding each outcome into state.
                    int depth = 1;
                    StackTrace trace = new StackTrace(depth, false);
                    state ^= seed ^ 19715696 ^ offset | depth;
                    depth--;
                    StackFrame frame = trace.GetFrame(depth);
                    MethodBase method = frame == null ? null : frame.GetMethod();
                    state ^= depth + (584257864 - seed - offset);
                    Type caller = method == null ? null : method.DeclaringType;
                    if (frame == null)
                    {
                        state ^= -584038421 + seed + offset;
                    }
                    bool suspicious = caller == typeof(RuntimeMethodHandle);
                    state ^= 584257896 - seed - offset;
                    if (!suspicious)
                    {
                        suspicious = caller == null;
                        if (suspicious)
                        {
                            state ^= -18836381 + seed ^ offset;
                        }
                    }
                    // Since trace is never null here, this XOR applies exactly when the caller's
                    // declaring type is RuntimeMethodHandle or missing.
                    if (suspicious == (trace != null))
                    {
                        state = 32 ^ state;
                    }
                    state ^= 584264238 - seed - offset | 1 + depth;
                    reader = new BinaryStreamReader(resource);
                    // The header starts with a masked length: nonzero means a shared key of that
                    // many bytes follows, while zero means a second masked value follows and gives
                    // fixedLength.
                    short sharedLength = (short)(reader.ReadInt16() ^ (short)(-~~-~-~-~-~((seed ^ -19696468) + offset)));
                    if (sharedLength == 0)
                    {
                        fixedLength = (short)(reader.ReadInt16() ^ (short)~-(-~-~-~~-~(-18641464 + seed ^ offset)));
                    }
                    else
                    {
                        sharedKey = reader.ReadBytes(sharedLength);
                    }
                    AssemblyName name;
                    // If GetName throws, the name is rebuilt by parsing FullName so a public key
                    // token can still be read.
                    try
                    {
                        name = assembly.GetName();
                    }
                    catch
                    {
                        name = new AssemblyName(assembly.FullName);
                    }
                    publicKeyToken = name.GetPublicKeyToken();
                    // An empty token is handled like a missing one.
                    if (publicKeyToken != null && publicKeyToken.Length == 0)
                    {
                        publicKeyToken = null;
                    }
                    // The key mixes callerHash, the provider seed and fixed constants; callerHash
                    // is cleared so it takes part only once.
                    key = callerHash;
                    key ^= -1755703300 - seed - offset;
                    callerHash = 0;
                    long providerSeed = SeedProvider.GetSeed();
                    key ^= (int)providerSeed;
                    key ^= seed + 41714833 ^ offset;
                    key ^= 1115321740 - seed - offset;
                    key ^= ~-(-~-~-~~-~(seed ^ 595252458 ^ offset));
                    state = state & -315822422 + seed + offset ^ 584264524 - seed - offset;
                    decryptionKey = key;
                    // When trust has none of the masked flags set, state is overwritten with a
                    // fixed value.
                    if (((int)trust & ~-(-~~-(-~~-~(seed ^ -19713832 ^ offset)))) == 0)
                    {
                        state = 18673348 - seed + offset;
                    }
                }
                else
                {
                    key = decryptionKey;
                }
                // With this state value every lookup returns a fixed three-character string
                // instead of decoding anything.
                if (state == (19643248 ^ seed) - offset)
                {
                    char[] fallback = new char[3];
                    fallback[0] = (char)(18629474 - seed + offset);
                    fallback[1] = '0';
                    fallback[2] = (char)((seed ^ 19713758) - offset);
                    return new string(fallback);
                }
                // The stream offset is the id XORed with the key and constants, so an id only
                // locates its entry together with the same key.
                int position = id ^ (1802512042 - seed ^ offset) ^ key;
                position ^= seed + 658267087 + offset;
                reader.GetStream().Position = position;
                if (sharedKey != null)
                {
                    entryKey = sharedKey;
                }
                else
                {
                    short entryLength;
                    // The per-entry length mask includes position, so the same stored bytes read
                    // differently at each offset.
                    if (fixedLength == -1)
                    {
                        entryLength = (short)(reader.ReadInt16() ^ (19724738 ^ seed) - offset ^ position);
                    }
                    else
                    {
                        entryLength = fixedLength;
                    }
                    if (entryLength == 0)
                    {
                        entryKey = null;
                    }
                    else
                    {
                        entryKey = reader.ReadBytes(entryLength);
                        // Each key byte is XORed with one byte of decryptionKey, cycling through
                        // its four bytes from lowest to highest; for i = 5 the shift is (5 & 3) <<
                        // 3 = 8, which picks the second-lowest byte.
                        for (int i = 0; i != entryKey.Length; i++)
                        {
                            entryKey[i] ^= (byte)(decryptionKey >> ((3 & i) << 3));
                        }
                    }
                }
                flags = reader.ReadInt32() ^ position ^ -~-~-~~-~(-765841586 + seed + offset) ^ key;
                // Any flags value other than the redirect marker ends the loop, leaving entryKey
                // and flags describing this entry.
                if (flags != (19713844 ^ seed) - offset)
                {
                    break;
                }
                byte[] redirect = reader.ReadBytes(4);
                id = 200213237 - seed + offset ^ key;
                // The redirect target is read from four bytes in a shuffled byte order and XORed
                // with the negated key-derived value; the loop then tries the cache again with the
                // new id.
                id = (redirect[2] | redirect[3] << 16 | redirect[0] << 8 | redirect[1] << 24) ^ -id;
            }
            // Three flag bits choose single-byte text, compression and whether the result bypasses
            // the cache; masking flags afterwards leaves the payload byte count.
            bool asciiOnly = (flags & (seed ^ 556584758) - offset) != 0;
            bool compressed = (flags & 489484088 + seed + offset) != 0;
            bool transient = (flags & (-1563225912 - seed ^ offset)) != 0;
            flags &= -315822281 + seed + offset;
            byte[] data = Cipher.Decrypt(entryKey, reader.ReadBytes(flags));
            // This pass XORs each byte with a public key token byte rotated left by three bits,
            // cycling over eight token bytes; token byte 0x81 becomes 0x0C.
            if ((publicKeyToken != null) != (state != (seed ^ 20203440 ^ offset)))
            {
                for (int i = 0; i < flags; i++)
                {
                    byte tokenByte = publicKeyToken[i & 7];
                    tokenByte = (byte)(tokenByte << 3 | tokenByte >> 5);
                    data[i] = (byte)(data[i] ^ tokenByte);
                }
            }
            int check = state - 12;
            int textLength;
            byte[] plain;
            if (!compressed)
            {
                textLength = flags;
                plain = data;
            }
            else
            {
                // A compressed payload starts with its decompressed length in four bytes of
                // shuffled order, and the compressed tokens begin at offset 4.
                textLength = data[2] | data[0] << 16 | data[3] << 8 | data[1] << 24;
                plain = new byte[textLength];
                Decompress(data, 4, plain);
            }
            string text;
            // The single-byte path widens each byte to a char and is taken only when the flag is
            // set and check has its expected value; otherwise the bytes are read as UTF-16
            // little-endian.
            if (asciiOnly && check == 20237188 - seed + offset)
            {
                char[] chars = new char[textLength];
                for (int i = 0; i < textLength; i++)
                {
                    chars[i] = (char)plain[i];
                }
                text = new string(chars);
            }
            else
            {
                text = Encoding.Unicode.GetString(plain, 0, plain.Length);
            }
            // If check does not come out at its expected value, the decoded text is replaced by a
            // number formatted from id, flags and check.
            check += -18629259 + seed - offset + (3 & check) << 5;
            if (check != (-20277166 ^ seed) + offset)
            {
                int number = id + flags ^ (583849616 - seed ^ offset) ^ check & -18628093 + seed - offset;
                StringBuilder format = new StringBuilder();
                int formatChar = 18629474 - seed + offset;
                format.Append((char)(byte)formatChar);
                text = number.ToString(format.ToString());
            }
            // Transient strings are neither interned nor cached, so every call decodes them again.
            if (!transient)
            {
                text = string.Intern(text);
                cache.Add(id, text);
                // When the cache count reaches a fixed value, the reader and key material are
                // released; a later cache miss finds reader null and runs setup again.
                if (cache.GetCount() == (seed + -18629588 ^ offset))
                {
                    reader.CloseStream();
                    reader = null;
                    publicKeyToken = null;
                    sharedKey = null;
                }
            }
            return text;
        }
    }

    /// <summary>
    /// Hash table from int keys to strings that uses linear probing; a slot counts as empty when
    /// its Value is null, and the size stays a power of two so key &amp; (size - 1) picks the home
    /// slot.
    /// </summary>
    [DefaultMember("Item")]
    internal sealed class StringCache
    {
        private CacheEntry[] entries;
        private int count;

        public StringCache()
        {
            entries = new CacheEntry[16];
        }

        /// <summary>
        /// Doubles the requested capacity and rounds up to a power of two of at least 16: capacity
        /// 20 becomes 40, and the loop stops at 64. If doubling overflows or the size itself
        /// overflows, the size falls back to 16.
        /// </summary>
        public StringCache(int capacity)
        {
            int size = 16;
            capacity <<= 1;
            for (; size < capacity && size > 0; size <<= 1)
            {
            }
            if (size < 0)
            {
                size = 16;
            }
            entries = new CacheEntry[size];
        }

        public int GetCount()
        {
            return count;
        }

        /// <summary>
        /// Doubles the table and reinserts every entry by probing in the new array, and count is
        /// recomputed from the entries moved; if doubling overflows, the table is left unchanged.
        /// </summary>
        private void Grow()
        {
            CacheEntry[] old = entries;
            int oldSize = old.Length;
            int newSize = oldSize * 2;
            if (newSize <= 0)
            {
                return;
            }
            CacheEntry[] grown = new CacheEntry[newSize];
            int moved = 0;
            for (int i = 0; i < oldSize; i++)
            {
                string value = old[i].Value;
                if (value != null)
                {
                    int key = old[i].Key;
                    int slot = key & newSize - 1;
                    while (true)
                    {
                        if (grown[slot].Value == null)
                        {
                            grown[slot].Value = value;
                            grown[slot].Key = key;
                            moved++;
                            break;
                        }
                        slot++;
                        if (slot >= newSize)
                        {
                            slot = 0;
                        }
                    }
                }
            }
            entries = grown;
            count = moved;
        }

        /// <summary>
        /// Probes from the home slot until it meets the key or an empty slot; with size 16, key 35
        /// starts at 35 &amp; 15 = 3. The loop ends only because Add keeps the table at most half
        /// full, so an empty slot always exists.
        /// </summary>
        public string Find(int key)
        {
            CacheEntry[] table = entries;
            int size = table.Length;
            int slot = key & size - 1;
            string result = null;
            while (true)
            {
                if (table[slot].Key == key)
                {
                    result = table[slot].Value;
                    break;
                }
                if (table[slot].Value == null)
                {
                    break;
                }
                slot++;
                if (slot >= size)
                {
                    slot = 0;
                }
            }
            return result;
        }

        /// <summary>
        /// Overwrites the value of an existing key or fills the first empty slot on the probe path;
        /// once count passes half the size the table grows, which keeps empty slots for Find.
        /// </summary>
        public void Add(int key, string value)
        {
            CacheEntry[] table = entries;
            int size = table.Length;
            int limit = size >> 1;
            int slot = key & size - 1;
            while (true)
            {
                int existing = table[slot].Key;
                bool empty = table[slot].Value == null;
                if (existing == key || empty)
                {
                    table[slot].Value = value;
                    if (empty)
                    {
                        table[slot].Key = key;
                        count++;
                        if (count > limit)
                        {
                            Grow();
                        }
                    }
                    return;
                }
                slot++;
                if (slot >= size)
                {
                    slot = 0;
                }
            }
        }

        internal struct CacheEntry
        {
            public int Key;
            public string Value;
        }
    }

    /// <summary>
    /// Reads little-endian integers and byte arrays from the resource stream through a four-byte
    /// buffer.
    /// </summary>
    private sealed class BinaryStreamReader
    {
        private Stream stream;
        private byte[] buffer;

        public BinaryStreamReader(Stream source)
        {
            stream = source;
            buffer = new byte[4];
        }

        public Stream GetStream()
        {
            return stream;
        }

        public short ReadInt16()
        {
            Fill(2);
            // Little-endian: bytes 0x34 0x12 give 0x1234.
            return (short)(buffer[0] | buffer[1] << 8);
        }

        public int ReadInt32()
        {
            Fill(4);
            return buffer[0] | buffer[1] << 8 | buffer[2] << 16 | buffer[3] << 24;
        }

        private void ThrowEndOfStream()
        {
            throw new EndOfStreamException();
        }

        /// <summary>
        /// Loops because Stream.Read may return fewer bytes than asked for; a zero-byte read means
        /// the stream ended and throws EndOfStreamException.
        /// </summary>
        private void Fill(int count)
        {
            int filled = 0;
            int read = 0;
            if (count == 1)
            {
                read = stream.ReadByte();
                if (read == -1)
                {
                    ThrowEndOfStream();
                }
                buffer[0] = (byte)read;
                return;
            }
            do
            {
                read = stream.Read(buffer, filled, count - filled);
                if (read == 0)
                {
                    ThrowEndOfStream();
                }
                filled += read;
            } while (filled < count);
        }

        /// <summary>
        /// The reader cannot be used after this; DecodeString drops it and creates a new one when
        /// it needs the resource again.
        /// </summary>
        public void CloseStream()
        {
            Stream current = stream;
            stream = null;
            if (current != null)
            {
                current.Close();
            }
            buffer = null;
        }

        /// <summary>
        /// Unlike Fill, a stream that runs out does not throw here: the result is trimmed to the
        /// bytes actually read, so a caller can get fewer than count bytes.
        /// </summary>
        public byte[] ReadBytes(int count)
        {
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException();
            }
            byte[] result = new byte[count];
            int total = 0;
            do
            {
                int read = stream.Read(result, total, count);
                if (read == 0)
                {
                    break;
                }
                total += read;
                count -= read;
            } while (count > 0);
            if (total != result.Length)
            {
                byte[] trimmed = new byte[total];
                Buffer.BlockCopy(result, 0, trimmed, 0, total);
                result = trimmed;
            }
            return result;
        }
    }
}
