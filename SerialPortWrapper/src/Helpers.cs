using System;

namespace SerialPortWrapper
{
    public static class Helpers
    {
        /// <summary>
        /// True when source holds the whole sequence starting at offset.
        /// </summary>
        public static bool CompareSequence(byte[] source, byte[] sequence, int offset)
        {
            return source.Length - offset >= sequence.Length
                && source.AsSpan(offset, sequence.Length).SequenceEqual(sequence);
        }
    }
}
