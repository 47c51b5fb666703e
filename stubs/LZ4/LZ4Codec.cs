// Stand-in for lz4net's LZ4.LZ4Codec (the legacy save reader decodes its payload with it), handed on to the NuGet
// package K4os.Compression.LZ4: both read and write the raw LZ4 block format.
using System.IO;

namespace LZ4
{
	public static class LZ4Codec
	{
		/// <summary>Decodes an LZ4 block from input into output; returns the number of bytes written. A block that
		/// doesn't decode, or (with knownOutputLength) doesn't fill outputLength exactly, throws InvalidDataException.</summary>
		public static int Decode(byte[] input, int inputOffset, int inputLength, byte[] output, int outputOffset, int outputLength, bool knownOutputLength)
		{
			int written = global::K4os.Compression.LZ4.LZ4Codec.Decode(input, inputOffset, inputLength, output, outputOffset, outputLength);
			if (written < 0)
				throw new InvalidDataException("LZ4 block is corrupted, or the output buffer is too small");
			if (knownOutputLength && written != outputLength)
				throw new InvalidDataException("LZ4 block decoded to " + written + " bytes, expected " + outputLength);
			return written;
		}
	}
}
