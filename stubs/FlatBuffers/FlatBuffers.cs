// Stands in for the old FlatBuffers C# runtime (namespace FlatBuffers): a thin layer that hands the work on to Google.FlatBuffers.
using System;

namespace FlatBuffers
{
	public struct Offset<T> where T : class
	{
		public int Value;

		public Offset(int value)
		{
			Value = value;
		}
	}

	public struct StringOffset
	{
		public int Value;

		public StringOffset(int value)
		{
			Value = value;
		}
	}

	public struct VectorOffset
	{
		public int Value;

		public VectorOffset(int value)
		{
			Value = value;
		}
	}

	public class ByteBuffer
	{
		internal readonly Google.FlatBuffers.ByteBuffer Inner;

		public ByteBuffer(byte[] buffer) : this(new Google.FlatBuffers.ByteBuffer(buffer))
		{
		}

		internal ByteBuffer(Google.FlatBuffers.ByteBuffer inner)
		{
			Inner = inner;
		}

		/// <summary>
		/// The whole backing array; the data written by a builder runs from Position to the end.
		/// </summary>
		public byte[] Data { get { return Inner.ToFullArray(); } }
		public int Position { get { return Inner.Position; } }

		public sbyte GetSbyte(int index) { return Inner.GetSbyte(index); }
		public short GetShort(int offset) { return Inner.GetShort(offset); }
		public int GetInt(int offset) { return Inner.GetInt(offset); }
		public long GetLong(int offset) { return Inner.GetLong(offset); }
	}

	public class FlatBufferBuilder
	{
		private readonly Google.FlatBuffers.FlatBufferBuilder _builder;

		public FlatBufferBuilder(int initialSize)
		{
			_builder = new Google.FlatBuffers.FlatBufferBuilder(initialSize);
		}

		public int Offset { get { return _builder.Offset; } }
		/// <summary>
		/// Each read wraps the inner buffer in a new ByteBuffer, so two reads give two different
		/// objects, whereas the old runtime handed back the same ByteBuffer every time.
		/// </summary>
		public ByteBuffer DataBuffer { get { return new ByteBuffer(_builder.DataBuffer); } }

		public StringOffset CreateString(string s)
		{
			return new StringOffset(_builder.CreateString(s).Value);
		}

		public void StartObject(int numFields) { _builder.StartTable(numFields); }
		public int EndObject() { return _builder.EndTable(); }

		public void StartVector(int elemSize, int count, int alignment) { _builder.StartVector(elemSize, count, alignment); }
		public VectorOffset EndVector() { return new VectorOffset(_builder.EndVector().Value); }

		public void AddOffset(int off) { _builder.AddOffset(off); }
		public void AddOffset(int o, int x, int d) { _builder.AddOffset(o, x, d); }
		public void AddSbyte(int o, sbyte x, sbyte d) { _builder.AddSbyte(o, x, d); }
		public void AddShort(int o, short x, int d) { _builder.AddShort(o, x, d); }
		public void AddInt(int o, int x, int d) { _builder.AddInt(o, x, d); }
		public void AddLong(int o, long x, long d) { _builder.AddLong(o, x, d); }

		public void Finish(int rootTable, string fileIdentifier) { _builder.Finish(rootTable, fileIdentifier); }
	}

	/// <summary>
	/// Base of the generated table classes: bb_pos and bb locate the table, and the helpers read
	/// its fields through Google.FlatBuffers.Table.
	/// </summary>
	public abstract class Table
	{
		protected int bb_pos;
		protected ByteBuffer bb;

		private Google.FlatBuffers.Table Inner { get { return new Google.FlatBuffers.Table(bb_pos, bb.Inner); } }

		protected int __offset(int vtableOffset) { return Inner.__offset(vtableOffset); }
		protected int __indirect(int offset) { return Inner.__indirect(offset); }
		protected string __string(int offset) { return Inner.__string(offset); }
		protected int __vector_len(int offset) { return Inner.__vector_len(offset); }
		protected int __vector(int offset) { return Inner.__vector(offset); }

		protected static bool __has_identifier(ByteBuffer bb, string ident)
		{
			return Google.FlatBuffers.Table.__has_identifier(bb.Inner, ident);
		}
	}
}
