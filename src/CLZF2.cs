/*
 * Packs and unpacks byte arrays in the LZF format. Compress keeps a hash table that maps each
 * 3-byte prefix to its last position. When a prefix recurs within reach and its bytes match, it
 * writes a back reference; otherwise the bytes build up and are flushed as literal runs.
 * Decompress reads control bytes to tell literal runs from back references, and grows its output
 * by doubling. Null or empty input gives an empty array both ways.
 */
using System;

/// <summary>
/// LZF compression (the liblzf format): runs of up to 32 literal bytes and back references of
/// 3 to 264 bytes reaching up to 8192 bytes back.
/// </summary>
public static class CLZF2
{
	private const int HLOG = 14;
	private const int HSIZE = 1 << HLOG;
	private const int MAX_LIT = 1 << 5;
	private const int MAX_OFF = 1 << 13;
	private const int MAX_REF = (1 << 8) + (1 << 3);

	public static byte[] Compress(byte[] input)
	{
		if (input == null || input.Length == 0)
			return new byte[0];

		int n = input.Length;
		// Worst case: every byte literal, one control byte per 32.
		byte[] output = new byte[n + n / MAX_LIT + 2];
		// Empty slots hold -1, which the r >= 0 test below treats as no earlier occurrence.
		int[] htab = new int[HSIZE];
		for (int i = 0; i < HSIZE; i++)
			htab[i] = -1;

		int op = 0;
		int ip = 0;
		int litStart = 0;

		// The last two bytes can't start a 3-byte prefix, so they stay literals for the final
		// flush.
		while (ip + 2 < n)
		{
			int h = Hash(input[ip], input[ip + 1], input[ip + 2]);
			int r = htab[h];
			htab[h] = ip;

			// Distances are stored minus one. The off < MAX_OFF test keeps them within 13 bits, so
			// the top 5 bits go into the control byte.
			int off = ip - r - 1;
			if (r >= 0 && off < MAX_OFF
				&& input[r] == input[ip] && input[r + 1] == input[ip + 1] && input[r + 2] == input[ip + 2])
			{
				int maxLen = Math.Min(MAX_REF, n - ip);
				int len = 3;
				while (len < maxLen && input[r + len] == input[ip + len])
					len++;

				op = FlushLiterals(input, litStart, ip, output, op);

				// Length 10 at distance 299 (off 298) gives l = 8. That writes 1 + (7 << 5) = 225,
				// then the extra byte 1, then 298 & 0xff = 42.
				int l = len - 2;
				if (l < 7)
				{
					output[op++] = (byte)((off >> 8) + (l << 5));
				}
				else
				{
					output[op++] = (byte)((off >> 8) + (7 << 5));
					output[op++] = (byte)(l - 7);
				}
				output[op++] = (byte)(off & 0xff);

				// Positions inside the match are skipped without entering the hash table.
				ip += len;
				litStart = ip;
			}
			else
			{
				ip++;
			}
		}

		op = FlushLiterals(input, litStart, n, output, op);

		byte[] result = new byte[op];
		Buffer.BlockCopy(output, 0, result, 0, op);
		return result;
	}

	public static byte[] Decompress(byte[] input)
	{
		if (input == null || input.Length == 0)
			return new byte[0];

		byte[] output = new byte[Math.Max(64, input.Length * 2)];
		int op = 0;
		int ip = 0;
		int n = input.Length;

		while (ip < n)
		{
			int ctrl = input[ip++];
			// Control values 0 to 31 mean a run of ctrl + 1 literal bytes. Anything higher is a
			// back reference whose length code sits in the top three bits.
			if (ctrl < MAX_LIT)
			{
				int count = ctrl + 1;
				if (ip + count > n)
					throw new ArgumentException("LZF data ends inside a literal run");
				output = Ensure(output, op + count);
				Buffer.BlockCopy(input, ip, output, op, count);
				ip += count;
				op += count;
			}
			else
			{
				int len = ctrl >> 5;
				if (len == 7)
				{
					if (ip >= n)
						throw new ArgumentException("LZF data ends inside a back reference");
					len += input[ip++];
				}
				if (ip >= n)
					throw new ArgumentException("LZF data ends inside a back reference");
				// For the example bytes 225, 1, 42, this gives op - 256 - 1 - 42 = op - 299, and
				// len becomes 7 + 1 + 2 = 10.
				int reference = op - ((ctrl & 0x1f) << 8) - 1 - input[ip++];
				if (reference < 0)
					throw new ArgumentException("LZF back reference points before the start");

				len += 2;
				output = Ensure(output, op + len);
				// Byte by byte: the source may overlap what is being written.
				for (int i = 0; i < len; i++)
					output[op++] = output[reference++];
			}
		}

		byte[] result = new byte[op];
		Buffer.BlockCopy(output, 0, result, 0, op);
		return result;
	}

	private static int Hash(byte a, byte b, byte c)
	{
		// The multiply wraps modulo 2^32. Shifting by 18 keeps the top 14 bits, so the index is
		// always below HSIZE.
		uint v = (uint)((a << 16) | (b << 8) | c);
		return (int)((v * 2654435761u) >> (32 - HLOG));
	}

	private static int FlushLiterals(byte[] input, int start, int end, byte[] output, int op)
	{
		while (start < end)
		{
			int count = Math.Min(MAX_LIT, end - start);
			output[op++] = (byte)(count - 1);
			Buffer.BlockCopy(input, start, output, op, count);
			op += count;
			start += count;
		}
		return op;
	}

	private static byte[] Ensure(byte[] buffer, int size)
	{
		if (size <= buffer.Length)
			return buffer;
		// Doubling repeats until the size fits. A 64-byte buffer that needs 200 grows to 128 and
		// then to 256.
		int newSize = buffer.Length * 2;
		while (newSize < size)
			newSize *= 2;
		byte[] grown = new byte[newSize];
		Buffer.BlockCopy(buffer, 0, grown, 0, buffer.Length);
		return grown;
	}
}
