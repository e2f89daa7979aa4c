// The parts of StringResources that are not in these sources. The seed and the cipher of the
// string table are not part of them: SeedProvider and Cipher are stand-ins, and the table that
// ships is empty, so every DecodeString call answers with the decoder's fallback text.
using System;

internal static partial class StringResources
{
    [Flags]
    private enum TrustFlags
    {
        ReflectionCaller = 1,
        NoCaller = 2,
        ForeignCaller = 4,
        OwnAssembly = 8
    }

    // Stand-in: the real seed is not part of these sources
    private static class SeedProvider
    {
        public static long GetSeed()
        {
            return 0;
        }
    }

    // Stand-in: the real cipher is not part of these sources, and the empty table never reaches it
    private static class Cipher
    {
        public static byte[] Decrypt(byte[] key, byte[] data)
        {
            throw new NotSupportedException();
        }
    }
}
