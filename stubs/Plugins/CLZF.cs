// Replacement for the CLZF plug-in: LZF compression (the standard LZF format), written from the
// format description. Only Compress is used by the game.
using System.Collections.Generic;

public static class CLZF
{
	private const int HashSize = 1 << 14;
	private const int MaxLiteral = 32;		// control byte 0..31 = 1..32 literal bytes
	private const int MaxOffset = 1 << 13;	// 8 KB window
	private const int MaxMatch = 264;		// 7 + 255 + 2

	// Literal run: control byte (count - 1), then the bytes. Back reference: length - 2 in the top
	// three bits of the control byte (7 means an extra length byte follows), offset - 1 in the low
	// five bits and the next byte.
	public static byte[] Compress(byte[] p_input)
	{
		List<byte> output = new List<byte>(p_input.Length + p_input.Length / MaxLiteral + 1);
		int[] table = new int[HashSize];
		for (int i = 0; i < HashSize; i++)
			table[i] = -1;

		int literalStart = 0;
		int ip = 0;
		while (ip < p_input.Length)
		{
			if (ip + 2 < p_input.Length)
			{
				uint triple = (uint)(p_input[ip] << 16 | p_input[ip + 1] << 8 | p_input[ip + 2]);
				int hash = (int)(triple * 2654435761u >> 18) & (HashSize - 1);
				int reference = table[hash];
				table[hash] = ip;
				if (reference >= 0 && ip - reference <= MaxOffset &&
				    p_input[reference] == p_input[ip] && p_input[reference + 1] == p_input[ip + 1] &&
				    p_input[reference + 2] == p_input[ip + 2])
				{
					FlushLiterals(output, p_input, literalStart, ip);
					int length = 3;
					while (length < MaxMatch && ip + length < p_input.Length && p_input[reference + length] == p_input[ip + length])
						length++;
					int offset = ip - reference - 1;
					int code = length - 2;
					if (code < 7)
					{
						output.Add((byte)(code << 5 | offset >> 8));
					}
					else
					{
						output.Add((byte)(7 << 5 | offset >> 8));
						output.Add((byte)(code - 7));
					}
					output.Add((byte)offset);
					ip += length;
					literalStart = ip;
					continue;
				}
			}
			ip++;
			if (ip - literalStart == MaxLiteral)
			{
				FlushLiterals(output, p_input, literalStart, ip);
				literalStart = ip;
			}
		}
		FlushLiterals(output, p_input, literalStart, p_input.Length);
		return output.ToArray();
	}

	private static void FlushLiterals(List<byte> p_output, byte[] p_input, int p_start, int p_end)
	{
		if (p_end <= p_start)
			return;
		p_output.Add((byte)(p_end - p_start - 1));
		for (int i = p_start; i < p_end; i++)
			p_output.Add(p_input[i]);
	}
}
