using System;
using System.IO;

/// <summary>
/// Decoder for raw deflate data, with no zlib or gzip wrapper read.
/// </summary>
internal sealed class Inflater
{
	/// <summary>
	/// Copies all decoded bytes to output in 4096-byte chunks until Read returns zero.
	/// </summary>
	public static void Inflate(Stream input, Stream output)
	{
		byte[] buffer = new byte[4096];
		InflateStream stream = new InflateStream(input);
		int read;
		while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
		{
			output.Write(buffer, 0, read);
		}
	}

	public sealed class InflateStream
	{
		private BitReader reader;

		private HuffmanTrees trees;

		private bool isFinalBlock;

		private int storedRemaining;

		private long blockStart;

		private long blockEnd;

		private bool endOfStream;

		private int pendingLength;

		private bool blockFinished;

		/// <summary>
		/// One byte more than the 32768-byte deflate window, so the largest distance passes the
		/// size check in ReadBlockData.
		/// </summary>
		private OutputWindow window = new OutputWindow(32769);

		/// <summary>
		/// A value of -1 means no block is open and the next Read must parse a header.
		/// </summary>
		private int blockType = -1;

		private int pendingDistance = -1;

		public InflateStream(Stream input)
		{
			reader = new BitReader(input);
		}

		public int Read(byte[] buffer, int offset, int count)
		{
			if (count == 0)
			{
				return 0;
			}
			if (endOfStream)
			{
				return 0;
			}
			int total = 0;
			while (total < count)
			{
				// Headers are read until a block opens or the final block has already ended.
				while (blockType < 0 && !endOfStream)
				{
					endOfStream = !ReadBlockHeader();
				}
				if (endOfStream)
				{
					break;
				}
				int read = ReadBlockData(buffer, offset + total, count - total);
				// A block that yields nothing is closed so the next pass reads a new header.
				if (read > 0)
				{
					total += read;
				}
				else
				{
					blockType = -1;
				}
			}
			return total;
		}

		private bool ReadBlockHeader()
		{
			// After the final block no further header exists, which ends the stream.
			if (isFinalBlock)
			{
				return false;
			}
			blockStart = reader.BitPosition;
			isFinalBlock = reader.ReadBits(1) > 0;
			blockType = reader.ReadBits(2);
			if (blockType == 0)
			{
				// Stored blocks start on a byte boundary, then carry LEN and its one's complement;
				// the complement is read and ignored.
				reader.AlignToByte();
				int length = reader.ReadBits(16);
				reader.ReadBits(16);
				storedRemaining = length;
				trees = null;
				blockFinished = false;
			}
			else if (blockType == 1)
			{
				trees = InflateTables.FixedTrees;
				blockFinished = false;
				storedRemaining = 0;
			}
			else if (blockType == 2)
			{
				HuffmanEntry[] literals;
				HuffmanEntry[] distances;
				ReadDynamicTrees(reader, out literals, out distances);
				storedRemaining = 0;
				trees = InflateTables.CreateTrees(literals, distances);
				blockFinished = false;
			}
			blockEnd = reader.BitPosition;
			return true;
		}

		/// <summary>
		/// Returns the number of bytes placed in buffer; zero means the current block is exhausted.
		/// </summary>
		private int ReadBlockData(byte[] buffer, int offset, int count)
		{
			int start = offset;
			if (blockType == 0)
			{
				if (storedRemaining > 0)
				{
					int length = System.Math.Min(count, storedRemaining);
					reader.ReadRawBytes(buffer, offset, length);
					window.Write(buffer, offset, length);
					offset += length;
					count -= length;
					storedRemaining -= length;
				}
			}
			else if (!blockFinished)
			{
				// A match cut short by a full buffer in an earlier call is finished first.
				if (pendingLength > 0)
				{
					CopyMatch(buffer, ref offset, ref count);
				}
				while (count > 0)
				{
					int symbol = DecodeSymbol(reader, trees.LiteralTree);
					blockFinished = symbol == 256;
					if (blockFinished)
					{
						break;
					}
					if (symbol < 256)
					{
						buffer[offset++] = (byte)symbol;
						window.WriteByte((byte)symbol);
						count -= 1;
					}
					else if (symbol <= 285)
					{
						int length = DecodeLength(reader, symbol);
						int distance = DecodeDistance(reader, trees.DistanceTree);
						// A distance must point inside bytes already written and inside the
						// window.
						if (distance <= 0 || distance > window.TotalWritten || distance >= window.size)
						{
							throw new InvalidDataException("Invalid match distance in deflate stream.");
						}
						pendingDistance = distance;
						pendingLength = length;
						CopyMatch(buffer, ref offset, ref count);
					}
				}
			}
			blockEnd = reader.BitPosition;
			return offset - start;
		}

		/// <summary>
		/// Emits up to count bytes of the pending match; any remainder stays in pendingLength for
		/// the next call.
		/// </summary>
		private void CopyMatch(byte[] buffer, ref int offset, ref int count)
		{
			int length = System.Math.Min(pendingLength, count);
			// When the distance is shorter than the length, the copy overlaps its own output, so
			// the history chunk is repeated. Example: distance 1, length 5 repeats one byte five
			// times.
			byte[] chunk = window.CopyFromHistory(pendingDistance, System.Math.Min(length, pendingDistance));
			count -= length;
			pendingLength -= length;
			while (length > chunk.Length)
			{
				System.Array.Copy(chunk, 0, buffer, offset, chunk.Length);
				offset += chunk.Length;
				length -= chunk.Length;
				window.Write(chunk, 0, chunk.Length);
			}
			System.Array.Copy(chunk, 0, buffer, offset, length);
			offset += length;
			window.Write(chunk, 0, length);
		}

		/// <summary>
		/// Returns false if the stream ended before count bytes were skipped.
		/// </summary>
		public bool Skip(int count)
		{
			byte[] buffer = new byte[1024];
			int read;
			while (count > 0 && (read = Read(buffer, 0, System.Math.Min(1024, count))) > 0)
			{
				count -= read;
			}
			return count <= 0;
		}

		public void Drain()
		{
			byte[] buffer = new byte[1024];
			while (Read(buffer, 0, 1024) > 0)
			{
			}
		}

		/// <summary>
		/// A null child means the code is not in the tree, which is reported as invalid data.
		/// </summary>
		private static int DecodeSymbol(BitReader reader, HuffmanNode node)
		{
			while (node != null && !node.IsLeaf)
			{
				node = reader.ReadBits(1) > 0 ? node.Right : node.Left;
			}
			if (node == null)
			{
				throw new InvalidDataException("Invalid Huffman code in deflate stream.");
			}
			return node.Value;
		}

		private static int DecodeLength(BitReader reader, int symbol)
		{
			int lengthBase;
			int extraBits;
			InflateTables.GetLengthBase(symbol, out lengthBase, out extraBits);
			if (extraBits > 0)
			{
				return lengthBase + reader.ReadBits(extraBits);
			}
			return lengthBase;
		}

		private static int DecodeDistance(BitReader reader, HuffmanNode tree)
		{
			int symbol = DecodeSymbol(reader, tree);
			// Only distance codes 0 to 29 have table entries; 30 and 31 are rejected.
			if (symbol < 0 || symbol >= 30)
			{
				throw new InvalidDataException("Invalid distance code in deflate stream.");
			}
			int distanceBase = InflateTables.DistanceBase[symbol];
			int extraBits = InflateTables.DistanceExtraBits[symbol];
			if (extraBits > 0)
			{
				return distanceBase + reader.ReadBits(extraBits);
			}
			return distanceBase;
		}

		private void ReadDynamicTrees(BitReader reader, out HuffmanEntry[] literals, out HuffmanEntry[] distances)
		{
			// Header counts are stored minus their minimum: 257 literal codes, 1 distance code and
			// 4 code-length codes.
			int literalCount = reader.ReadBits(5) + 257;
			int distanceCount = reader.ReadBits(5) + 1;
			int codeLengthCount = reader.ReadBits(4) + 4;
			int[] order = InflateTables.CodeLengthOrder;
			int[] codeLengths = new int[19];
			// Code-length lengths arrive in the fixed CodeLengthOrder permutation, and entries not
			// sent stay zero.
			for (int i = 0; i < codeLengthCount; i++)
			{
				codeLengths[order[i]] = reader.ReadBits(3);
			}
			HuffmanNode codeTree = InflateTables.BuildTree(InflateTables.CreateEntries(codeLengths));
			// Literal and distance lengths are read as one run, so repeats may cross from one
			// table to the other.
			int[] lengths = ReadCodeLengths(reader, codeTree, literalCount + distanceCount);
			literals = new HuffmanEntry[literalCount];
			for (int i = 0; i < literalCount; i++)
			{
				literals[i].Length = lengths[i];
			}
			InflateTables.AssignCodes(literals);
			distances = new HuffmanEntry[distanceCount];
			for (int i = 0; i < distanceCount; i++)
			{
				distances[i].Length = lengths[i + literalCount];
			}
			InflateTables.AssignCodes(distances);
		}

		private static int[] ReadCodeLengths(BitReader reader, HuffmanNode codeTree, int count)
		{
			int[] lengths = new int[count];
			int index = 0;
			while (index < count)
			{
				int symbol = DecodeSymbol(reader, codeTree);
				if (symbol < 16)
				{
					lengths[index] = symbol;
				}
				else if (symbol == 16)
				{
					// Symbol 16 repeats the previous length 3 to 6 times, so it cannot come first.
					int repeat = reader.ReadBits(2) + 3;
					if (index == 0 || index + repeat > count)
					{
						throw new InvalidDataException("Invalid code length repeat in deflate stream.");
					}
					for (int i = 0; i < repeat; i++)
					{
						lengths[index + i] = lengths[index - 1];
					}
					// One is subtracted because index++ below also advances.
					index += repeat - 1;
				}
				else if (symbol == 17)
				{
					// Symbol 17 writes 3 to 10 zero lengths and symbol 18 writes 11 to 138; the
					// array already holds zeros.
					int zeros = reader.ReadBits(3) + 3;
					if (index + zeros > count)
					{
						throw new InvalidDataException("Invalid code length repeat in deflate stream.");
					}
					index += zeros - 1;
				}
				else if (symbol == 18)
				{
					int zeros = reader.ReadBits(7) + 11;
					if (index + zeros > count)
					{
						throw new InvalidDataException("Invalid code length repeat in deflate stream.");
					}
					index += zeros - 1;
				}
				index++;
			}
			return lengths;
		}
	}

	private sealed class BitReader
	{
		private uint bitBuffer;

		private int bitOffset;

		private int bitsAvailable;

		private Stream stream;

		internal long BitPosition;

		internal BitReader(Stream input)
		{
			stream = input;
		}

		/// <summary>
		/// Bits are taken least significant first. ReadByte returning -1 at end of input makes the
		/// checked cast throw OverflowException.
		/// </summary>
		internal int ReadBits(int count)
		{
			BitPosition += count;
			int needed = count - (bitsAvailable - bitOffset);
			while (needed > 0)
			{
				bitBuffer |= checked((uint)stream.ReadByte()) << bitsAvailable;
				bitsAvailable += 8;
				needed -= 8;
			}
			int result = (int)(bitBuffer >> bitOffset) & ((1 << count) - 1);
			bitOffset += count;
			if (bitsAvailable == bitOffset)
			{
				bitsAvailable = bitOffset = 0;
				bitBuffer = 0u;
				return result;
			}
			// Whole consumed bytes are shifted out so the 32-bit buffer has room for later
			// refills.
			if (bitOffset >= 8)
			{
				bitBuffer >>= bitOffset;
				bitsAvailable -= bitOffset;
				bitOffset = 0;
			}
			return result;
		}

		/// <summary>
		/// Drops the rest of the current byte; BitPosition still counts the skipped bits.
		/// </summary>
		internal void AlignToByte()
		{
			if (bitsAvailable != bitOffset)
			{
				BitPosition += bitsAvailable - bitOffset;
			}
			bitsAvailable = bitOffset = 0;
			bitBuffer = 0u;
		}

		internal void ReadRawBytes(byte[] buffer, int offset, int count)
		{
			int read = stream.Read(buffer, offset, count);
			// The shift converts bytes to bits, using the count actually read.
			BitPosition += read << 3;
		}
	}

	/// <summary>
	/// Circular history of the recent output that back-references copy from.
	/// </summary>
	private sealed class OutputWindow
	{
		private byte[] buffer;

		private int position;

		internal int size;

		internal long TotalWritten;

		internal OutputWindow(int size)
		{
			this.size = size;
			buffer = new byte[size];
		}

		internal void WriteByte(byte value)
		{
			buffer[position++] = value;
			if (position >= size)
			{
				position = 0;
			}
			TotalWritten++;
		}

		internal void Write(byte[] data, int offset, int count)
		{
			TotalWritten += count;
			// Only the last size bytes can matter, so they fill the buffer from offset zero.
			if (count >= size)
			{
				System.Array.Copy(data, offset + count - size, buffer, 0, size);
				position = 0;
				return;
			}
			if (position + count > size)
			{
				int first = size - position;
				int rest = position + count - size;
				System.Array.Copy(data, offset, buffer, position, first);
				System.Array.Copy(data, offset + first, buffer, 0, rest);
				position = rest;
				return;
			}
			System.Array.Copy(data, offset, buffer, position, count);
			position += count;
			if (position == size)
			{
				position = 0;
			}
		}

		/// <summary>
		/// The copy may wrap from the end of the ring back to its start.
		/// </summary>
		internal byte[] CopyFromHistory(int distance, int length)
		{
			byte[] result = new byte[length];
			if (position >= distance)
			{
				System.Array.Copy(buffer, position - distance, result, 0, length);
				return result;
			}
			int tail = distance - position;
			if (tail >= length)
			{
				System.Array.Copy(buffer, size - tail, result, 0, length);
				return result;
			}
			System.Array.Copy(buffer, size - tail, result, 0, tail);
			System.Array.Copy(buffer, 0, result, tail, length - tail);
			return result;
		}
	}
}
