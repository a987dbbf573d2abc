/*
 * Serializes values into a fixed-size byte array and reads them back, using one cursor, `index`,
 * that every Write advances and every Read consumes. Writers return the same Datagram so calls can
 * be chained. Multi-byte numbers go through BitConverter in the host's byte order. Strings, byte
 * arrays and every collection are preceded by a 4-byte int count. Each Read overload mirrors its
 * Write in field order, so a message is decoded by issuing the same sequence of Reads after Reset
 * or Seek moves the cursor back. The bool-returning Reads spend a caller-supplied byte budget,
 * readMaxLength, and report false instead of reading once that budget would go negative. Custom
 * types join in through the nested reader and writer interfaces, and enumeration yields only the
 * bytes before the cursor.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;

namespace NorroRix.Network
{
	/// <summary>
	/// Pairs a byte buffer with a single cursor shared by writing and reading. The buffer never
	/// grows, so the size chosen at construction caps the message. The cursor must be repositioned
	/// between building a message and decoding it, because both directions move the same index.
	/// </summary>
	public class Datagram : IEnumerable<byte>
	{
		/// <summary>
		/// Value-type enumerator over data[0 .. datagram.index), so iteration sees only the bytes
		/// written or consumed so far, never the unused tail. It reads the live datagram on every
		/// MoveNext, so moving the cursor during iteration changes where iteration stops.
		/// </summary>
		public struct Enumerator : IEnumerator<byte>, IEnumerator, IDisposable
		{
			Datagram datagram;
			byte current;
			public byte Current => current;
			object IEnumerator.Current => current;
			/// <summary>
			/// Starts at -1 so the first MoveNext lands on position 0 before any byte is read.
			/// Current only holds a byte after MoveNext has returned true; before that it holds the
			/// default 0.
			/// </summary>
			int index;

			/// <summary>
			/// Keeps a reference to the datagram rather than copying its bytes, which is why later
			/// writes can become visible to an enumerator that is still running.
			/// </summary>
			public Enumerator(Datagram datagram)
			{
				this.datagram = datagram;
				current = default;
				index = -1;
			}
			public void Dispose()
			{
				// Dispose releases nothing; it only rewinds. An enumerator that has been disposed
				// can therefore be driven again from the first byte.
				index = -1;
			}
			public bool MoveNext()
			{
				++index;
				// The bound is the datagram's cursor rather than data.Length. For a 45000-byte
				// buffer with index 3, exactly three bytes are yielded and the fourth MoveNext
				// returns false.
				if(index >= datagram.index) return false;
				current = datagram.data[index];
				return true;
			}
			/// <summary>
			/// Rewinds to before the first byte, so the next MoveNext yields data[0] again.
			/// </summary>
			public void Reset()
			{
				index = -1;
			}
		}

		/// <summary>
		/// Implemented by a type that fills its own fields from the cursor and returns the datagram
		/// so reads can chain. Read&lt;T&gt;(out T) creates the instance with new T() before
		/// calling this, so implementers receive a freshly constructed object.
		/// </summary>
		public interface IReadable
		{
			Datagram ReadFromDatagram(Datagram datagram);
		}
		/// <summary>
		/// Budgeted counterpart of IReadable. An implementer is expected to pass readMaxLength by
		/// ref into the bool Read overloads, so each field is charged against the same budget. It
		/// should return false as soon as any of them does.
		/// </summary>
		public interface ISafelyReadable
		{
			bool ReadFromDatagram(Datagram datagram, ref int readMaxLength);
		}
		/// <summary>
		/// Implemented by a type that writes its own fields at the cursor. Its field order must
		/// match what its reading counterpart consumes, because nothing in the byte stream marks
		/// where one field ends.
		/// </summary>
		public interface IWritable
		{
			Datagram WriteToDatagram(Datagram datagram);
		}
		/// <summary>
		/// External deserializer for a type T that does not implement IReadable itself. It must
		/// assign value and return the datagram, which keeps the single-value and collection
		/// readers chainable.
		/// </summary>
		public interface IReader<T>
		{
			Datagram ReadFromDatagram(Datagram datagram, out T value);
		}
		/// <summary>
		/// Budgeted external deserializer. The bool result is passed straight through by
		/// Read&lt;T&gt;(out T, ISafelyReader&lt;T&gt;, ref int) and by the collection reader that
		/// loops over it.
		/// </summary>
		public interface ISafelyReader<T>
		{
			bool ReadFromDatagram(Datagram datagram, out T value, ref int readMaxLength);
		}
		/// <summary>
		/// External serializer for a type T that does not implement IWritable. The collection
		/// writer calls it once per element between reserving and filling the count prefix.
		/// </summary>
		public interface IWriter<T>
		{
			Datagram WriteToDatagram(Datagram datagram, T value);
		}

		/// <summary>
		/// Backing storage shared by reads and writes. When supplied by the caller it is the
		/// caller's own array, so writes through this datagram change that array too.
		/// </summary>
		public byte[] data;
		/// <summary>
		/// The next byte position to write or read. After a message is built it equals the number
		/// of bytes produced, which is the length the enumerator, ToString and Write(Datagram)
		/// treat as content.
		/// </summary>
		public int index;

		/// <summary>
		/// Wraps the given array without copying and starts the cursor at 0, the form used to
		/// decode a received buffer; this datagram and the caller then share storage.
		/// </summary>
		public Datagram(byte[] data)
		{
			this.data = data;
			this.index = 0;
		}
		/// <summary>
		/// Allocates a zero-filled buffer of maxSize bytes, 45000 by default, for building a
		/// message. Nothing ever resizes data, so a write past maxSize throws
		/// IndexOutOfRangeException.
		/// </summary>
		public Datagram(int maxSize = 45000)
		{
			this.data = new byte[maxSize];
			this.index = 0;
		}
		/// <summary>
		/// Copies the first length bytes of another datagram's buffer into a new array of exactly
		/// that size. Passing source.index, for example, trims a built message to its used bytes.
		/// The copy's cursor is 0, ready for reading, and a length larger than the source buffer
		/// throws.
		/// </summary>
		public Datagram(Datagram datagram, int length)
		{
			this.data = new byte[length];
			this.index = 0;
			CopyBuffer(datagram.data, this.data, 0, 0, length);
		}

		/// <summary>
		/// Moves the cursor to 0 without clearing data. Bytes from an earlier message stay in place
		/// until new writes reach them, so the cursor, not the array contents, marks the valid
		/// length.
		/// </summary>
		public Datagram Reset()
		{
			this.index = 0;
			return this;
		}

		/// <summary>
		/// Sets the cursor to an absolute position with no range check. An out-of-range value only
		/// surfaces as an exception at the next read or write.
		/// </summary>
		public Datagram Seek(int index)
		{
			this.index = index;
			return this;
		}
		/// <summary>
		/// Advances the cursor without touching the bytes; a negative length moves it back.
		/// Skipping a field requires knowing its encoded size, for example 12 for a Vector3 or 4 +
		/// n for a string of n UTF-8 bytes.
		/// </summary>
		public Datagram Skip(int length)
		{
			this.index += length;
			return this;
		}

		#region Write
		/// <summary>
		/// writt a 8-bit interger (1 byte) to datagram data.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public Datagram Write(byte   value)
		{ data[index++] = value;                                  return this; }
		/// <summary>
		/// writt a 8-bit char (1 byte) to datagram data.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public Datagram Write(char   value)
		{ data[index++] = (byte)value;                            return this; }
		/// <summary>
		/// writt a 8-bit boolean (1 byte / true : 1, false : 0) to datagram data.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public Datagram Write(bool   value)
		{ data[index++] = Convert.ToByte(value);                  return this; }

		/// <summary>
		/// writt a 16-bit interger (2 bytes) to datagram data.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public Datagram Write(short  value)
		{ index = CopyBuffer(BitConverter.GetBytes(value), data, index); return this; }
		/// <summary>
		/// writt a 16-bit unsigned interger (2 bytes) to datagram data.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public Datagram Write(ushort value)
		{ index = CopyBuffer(BitConverter.GetBytes(value), data, index); return this; }
		/// <summary>
		/// writt a 32-bit interger (4 bytes) to datagram data.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public Datagram Write(int    value)
		{ index = CopyBuffer(BitConverter.GetBytes(value), data, index); return this; }
		/// <summary>
		/// writt a 32-bit unsigned interger (4 bytes) to datagram data.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public Datagram Write(uint   value)
		{ index = CopyBuffer(BitConverter.GetBytes(value), data, index); return this; }
		/// <summary>
		/// writt a 64-bit interger (8 bytes) to datagram data.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public Datagram Write(long   value)
		{ index = CopyBuffer(BitConverter.GetBytes(value), data, index); return this; }
		/// <summary>
		/// writt a 64-bit unsigned interger (8 bytes) to datagram data.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public Datagram Write(ulong  value)
		{ index = CopyBuffer(BitConverter.GetBytes(value), data, index); return this; }
		/// <summary>
		/// writt a 32-bit floating point number (4 bytes) to datagram data.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public Datagram Write(float  value)
		{ index = CopyBuffer(BitConverter.GetBytes(value), data, index); return this; }
		/// <summary>
		/// writt a 64-bit floating point number (8 bytes) to datagram data.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public Datagram Write(double value)
		{ index = CopyBuffer(BitConverter.GetBytes(value), data, index); return this; }

		//============================================================SYSTEM===========================================================//

		/// <summary>
		/// writt a variable length string of characters to datagram data.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public Datagram Write(string   value)
		{ var buffer = Encoding.UTF8.GetBytes(value); Write(buffer, 0, -1);                                  return this; }
		/// <summary>
		/// writt a 64-bit time (8 bytes) to datagram data.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public Datagram Write(DateTime value)
		{ Write(value.Ticks);                                                                                return this; }

		//============================================================UNITY============================================================//

		/// <summary>
		/// writt a 32-bit 2d vector (8 bytes) to datagram data. variables : int x, int y.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public Datagram Write(Vector2Int            value)
		{ Write(value.x); Write(value.y);                                                                    return this; }
		/// <summary>
		/// writt a 32-bit 2d floating-point vector (8 bytes) to datagram data. variables : float x, float y.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public Datagram Write(Vector2               value)
		{ Write(value.x); Write(value.y);                                                                    return this; }
		/// <summary>
		/// writt a 32-bit 3d vector (12 bytes) to datagram data. variables : int x, int y, int z.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public Datagram Write(Vector3Int            value)
		{ Write(value.x); Write(value.y); Write(value.z);                                                    return this; }
		/// <summary>
		/// writt a 32-bit 3d floating-point vector (12 bytes) to datagram data. variables : float x, float y, float z.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public Datagram Write(Vector3               value)
		{ Write(value.x); Write(value.y); Write(value.z);                                                    return this; }
		/// <summary>
		/// writt a 32-bit 4d floating-point vector (16 bytes) to datagram data. variables : float x, float y, float z, float w.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public Datagram Write(Vector4               value)
		{ Write(value.x); Write(value.y); Write(value.z); Write(value.w);                                    return this; }
		/// <summary>
		/// writt a 32-bit 4d floating-point vector (16 bytes) to datagram data. variables : float x, float y, float z, float w.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public Datagram Write(Quaternion            value)
		{ Write(value.x); Write(value.y); Write(value.z); Write(value.w);                                    return this; }
		/// <summary>
		/// writt a BoneWeight component variables. weight 0 : 32-bit interger + floating-point number.
		/// weight 1 : 32-bit interger + floating-point number. weight 2 : 32-bit interger + floating-point number. weight 3 : 32-bit interger + floating-point number.
		/// (8 x 4 = 32 bytes) to datagram data.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public Datagram Write(BoneWeight            value)
		{ Write(value.boneIndex0); Write(value.weight0); Write(value.boneIndex1); Write(value.weight1);
		// BoneWeight is laid out as four interleaved (int bone index, float weight) pairs in slot
		// order 0 to 3, 32 bytes in all. Read(out BoneWeight) consumes them in exactly this
		// interleaved order.
		Write(value.boneIndex2);   Write(value.weight2); Write(value.boneIndex3); Write(value.weight3);      return this; }
		/// <summary>
		/// writt a BoneWeight1 component variables. bone index : interger, weight : 32-bit floating-point number.
		/// (2 x 4 = 8 bytes) to datagram data.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public Datagram Write(BoneWeight1           value)
		{ Write(value.boneIndex); Write(value.weight);                                                       return this; }
		/// <summary>
		/// writt a BoundingSphere component variables. position : Vector3, radius : 32-bit floating-point number.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public Datagram Write(BoundingSphere        value)
		{ Write(value.position); Write(value.radius);                                                        return this; }
		/// <summary>
		/// writt a Bounds component variables. center : Vector3, size : Vector3.
		/// (12 + 12 = 24 bytes) to datagram data.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public Datagram Write(Bounds                value)
		{ Write(value.center); Write(value.size);                                                            return this; }
		/// <summary>
		/// writt a BoundsInt component variables. position : Vector3Int, size : Vector3Int.
		/// (12 + 12 = 24 bytes) to datagram data.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public Datagram Write(BoundsInt             value)
		{ Write(value.position); Write(value.size);                                                          return this; }
		/// <summary>
		/// writt a Color component variables. convert 32-bit floating-point number to 8-bit interger.
		/// r : 8-bit interger, g : 8-bit interger, b : 8-bit interger, a : 8-bit interger.
		/// (1 + 1 + 1 + 1 = 4 bytes) to datagram data.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public Datagram Write(Color                 value)
		{ Write((Color32)(value));                                                                           return this; }
		/// <summary>
		/// writt a Color32 component variables. r : 8-bit interger, g : 8-bit interger, b : 8-bit interger, a : 8-bit interger.
		/// (1 + 1 + 1 + 1 = 4 bytes) to datagram data.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public Datagram Write(Color32               value)
		{ Write(value.r); Write(value.g); Write(value.b); Write(value.a);                                    return this; }
		/// <summary>
		/// writt a GradientAlphaKey component variables. alpha : 32-bit floating-point number, time : 32-bit floating-point number.
		/// (2 x 4 = 8 bytes) to datagram data.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public Datagram Write(GradientAlphaKey     value)
		{ Write(value.alpha); Write(value.time);                                                             return this; }
		/// <summary>
		/// writt a GradientColorKey component variables. color : Color, time : 32-bit floating-point number.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public Datagram Write(GradientColorKey      value)
		{ Write(value.color); Write(value.time);                                                             return this; }
		/// <summary>
		/// writt a 128-bit Guid (16 bytes) to datagram data.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public Datagram Write(Guid                  value)
		{ Write(value.ToByteArray(), 0, -1);                                                                 return this; }
		/// <summary>
		/// writt a LayerMask component variables. value : 32-bit interger. (4 bytes) to datagram data.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public Datagram Write(LayerMask             value)
		{ Write(value.value);                                                                                return this; }
		/// <summary>
		/// writt a Plane component variables. distance : 32-bit floating-point number, normal : Vector3.
		/// (4 + 12 = 16 bytes) to datagram data.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public Datagram Write(Plane                 value)
		{ Write(value.distance); Write(value.normal);                                                        return this; }
		/// <summary>
		/// writt a Pose component variables. position : Vector3, rotation : Quaternion.
		/// (12 + 16 = 28 bytes) to datagram data.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public Datagram Write(Pose                  value)
		{ Write(value.position); Write(value.rotation);                                                      return this; }
		/// <summary>
		/// writt a RangeInt component variables. start : 32-bit interger, length : 32-bit interger.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public Datagram Write(RangeInt              value)
		{ Write(value.start); Write(value.length);                                                           return this; }
		/// <summary>
		/// writt a Ray component variables. origin : Vector3, direction : Vector3.
		/// (12 + 12 = 24 bytes) to datagram data.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public Datagram Write(Ray                   value)
		{ Write(value.origin); Write(value.direction);                                                       return this; }
		/// <summary>
		/// writt a Ray2D component variables. origin : Vector2, direction : Vector2. (8 + 8 = 16 bytes) to datagram data.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public Datagram Write(Ray2D                 value)
		{ Write(value.origin); Write(value.direction);                                                       return this; }
		/// <summary>
		/// writt a Rect component variables. x : 32-bit floating-point number, y : 32-bit floating-point number,
		/// width : 32-bit floating-point number, height : 32-bit floating-point number.
		/// (4 x 4 = 16 bytes) to datagram data.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public Datagram Write(Rect                  value)
		{ Write(value.x); Write(value.y); Write(value.width); Write(value.height);                           return this; }
		/// <summary>
		/// writt a RectInt component variables. x : 32-bit interger, y : 32-bit interger, width : 32-bit interger, height : 32-bit interger.
		/// (4 x 4 = 16 bytes) to datagram data.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public Datagram Write(RectInt               value)
		{ Write(value.x); Write(value.y); Write(value.width); Write(value.height);                           return this; }
		/// <summary>
		/// writt a Resolution component variables. width : 32-bit interger, height : 32-bit interger.
		/// (4 + 4 = 8 bytes) to datagram data.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public Datagram Write(Resolution            value)
		{ Write(value.width); Write(value.height);                                                           return this; }
		/// <summary>
		/// writt a 64-bit time span (8 bytes) to datagram data.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public Datagram Write(TimeSpan              value)
		{ Write(value.Ticks);                                                                                return this; }

		//=========================================================Custom Class========================================================//

		/// <summary>
		/// writt a custom writable class to datagram data.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="value"></param>
		/// <returns></returns>
		public Datagram Write<T>(T value) where T : IWritable
		{ return value.WriteToDatagram(this); }
		/// <summary>
		/// writt a custom writer class to datagram data.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="value"></param>
		/// <param name="writer"></param>
		/// <returns></returns>
		public Datagram Write<T>(T value, IWriter<T> writer)
		{ return writer.WriteToDatagram(this, value); }

		//===========================================================Collection========================================================//

		/// <summary>
		/// write a datagram data to datagram data.
		/// </summary>
		/// <param name="datagram"></param>
		/// <returns></returns>
		public Datagram Write(Datagram datagram)
		{ index = CopyBuffer(datagram, this.data, this.index, 0, datagram.index);                       return this; }
		/// <summary>
		/// Writes a 4-byte count followed by that many bytes taken from data starting at
		/// data[index]. For example, a 10-byte array with index 3 and count -1 gives count 7, so 11
		/// bytes are written and the cursor moves by 11. Read(out byte[]) decodes this layout, and
		/// Write(string) and Write(Guid) rely on it for their length prefix.
		/// </summary>
		public Datagram Write(byte[] data, int index = 0, int count = -1)
		{
			// The -1 default, meaning the rest of the array, is resolved before the prefix is
			// written. The stored count therefore always equals the number of bytes copied.
			if(count.Equals(-1)) count = data.Length - index;
			// The parameter named index shadows the field. this.index is the datagram cursor and
			// index is the offset into the source array; the prefix has to land before the copied
			// bytes.
			this.Write(count);
			// CopyBuffer copies data[index .. index + count) to the cursor and returns the
			// position just past them, which becomes the new cursor.
			this.index = CopyBuffer(data, this.data, this.index, index, index + count);
			return this;
		}

		//==========================================================Collection=========================================================//

		/// <summary>
		/// write a collection of 8-bit interger.
		/// </summary>
		/// <param name="collection"></param>
		/// <returns></returns>
		public Datagram Write(IEnumerable<byte>     collection)
		{
			// Reserves 4 bytes at the current cursor for the element count, because an IEnumerable
			// cannot be counted without enumerating it. The local index remembers where that count
			// belongs.
			var index = this.index; this.index += 4;
			var count = 0;
			// Each byte takes one buffer byte, so n bytes cost 4 + n in total. An empty sequence
			// still produces a 4-byte prefix holding 0.
			foreach(var value in collection)
			{ Write(value); ++count; }
			var end = this.index;
			// Seeks back to store the final count, then restores the cursor past the elements.
			// Starting at 10 with bytes {7, 8, 9}, the elements fill 14..16 and the cursor reaches
			// 17. The count 3 is then written at 10..13, and the cursor is set back to 17.
			this.index = index; Write(count); this.index = end;
			return this;
		}
		/// <summary>
		/// write a collection of 8-bit characters.
		/// </summary>
		/// <param name="collection"></param>
		/// <returns></returns>
		public Datagram Write(IEnumerable<char>     collection)
		{
			// Each char is cut to one byte by Write(char), so three chars cost 4 + 3 = 7 bytes,
			// and only codes 0..255 survive. A plain string argument binds to Write(string)
			// instead, which uses UTF-8 and a byte-length prefix.
			var index = this.index; this.index += 4;
			var count = 0;
			foreach(var value in collection)
			{ Write(value); ++count; }
			var end = this.index;
			this.index = index; Write(count); this.index = end;
			return this;
		}
		/// <summary>
		/// write a collection of 8-bit boolean.
		/// </summary>
		/// <param name="collection"></param>
		/// <returns></returns>
		public Datagram Write(IEnumerable<bool>     collection)
		{
			// Each bool becomes a single 1 or 0 byte, so {true, false, true} occupies 4 + 3 = 7
			// bytes with the prefix holding 3.
			var index = this.index; this.index += 4;
			var count = 0;
			foreach(var value in collection)
			{ Write(value); ++count; }
			var end = this.index;
			this.index = index; Write(count); this.index = end;
			return this;
		}

		/// <summary>
		/// write a collection of 16-bit interger.
		/// </summary>
		/// <param name="collection"></param>
		/// <returns></returns>
		public Datagram Write(IEnumerable<short>    collection)
		{
			// Each short takes 2 bytes in host byte order, so five shorts cost 4 + 10 = 14 bytes.
			// If the collection is null, foreach throws after the cursor has already moved past
			// the reserved slot.
			var index = this.index; this.index += 4;
			var count = 0;
			foreach(var value in collection)
			{ Write(value); ++count; }
			var end = this.index;
			this.index = index; Write(count); this.index = end;
			return this;
		}
		/// <summary>
		/// write a collection of 16-bit unsigned interger.
		/// </summary>
		/// <param name="collection"></param>
		/// <returns></returns>
		public Datagram Write(IEnumerable<ushort>   collection)
		{
			// Each ushort takes 2 bytes, so three values starting at cursor 0 leave the cursor at
			// 10 and the count 3 in bytes 0..3.
			var index = this.index; this.index += 4;
			var count = 0;
			foreach(var value in collection)
			{ Write(value); ++count; }
			var end = this.index;
			this.index = index; Write(count); this.index = end;
			return this;
		}
		/// <summary>
		/// write a collection of 32-bit interger.
		/// </summary>
		/// <param name="collection"></param>
		/// <returns></returns>
		public Datagram Write(IEnumerable<int>      collection)
		{
			// Each int takes 4 bytes, so the prefix and the elements have the same width. Two ints
			// starting at cursor 20 occupy 20..31, and the count 2 sits at 20..23.
			var index = this.index; this.index += 4;
			var count = 0;
			foreach(var value in collection)
			{ Write(value); ++count; }
			var end = this.index;
			this.index = index; Write(count); this.index = end;
			return this;
		}
		/// <summary>
		/// write a collection of 32-bit unsigned interger.
		/// </summary>
		/// <param name="collection"></param>
		/// <returns></returns>
		public Datagram Write(IEnumerable<uint>     collection)
		{
			// Each uint takes 4 bytes, so n elements cost 4 + 4n. The count written is the number
			// actually enumerated, even if the sequence yields different items on another pass.
			var index = this.index; this.index += 4;
			var count = 0;
			foreach(var value in collection)
			{ Write(value); ++count; }
			var end = this.index;
			this.index = index; Write(count); this.index = end;
			return this;
		}
		/// <summary>
		/// write a collection of 64-bit interger.
		/// </summary>
		/// <param name="collection"></param>
		/// <returns></returns>
		public Datagram Write(IEnumerable<long>     collection)
		{
			// Each long takes 8 bytes, so three longs cost 4 + 24 = 28 bytes.
			var index = this.index; this.index += 4;
			var count = 0;
			foreach(var value in collection)
			{ Write(value); ++count; }
			var end = this.index;
			this.index = index; Write(count); this.index = end;
			return this;
		}
		/// <summary>
		/// write a collection of 64-bit unsigned interger.
		/// </summary>
		/// <param name="collection"></param>
		/// <returns></returns>
		public Datagram Write(IEnumerable<ulong>    collection)
		{
			// Each ulong takes 8 bytes. The prefix is a signed int, so the count is written with
			// the same 4-byte int overload that every other collection uses.
			var index = this.index; this.index += 4;
			var count = 0;
			foreach(var value in collection)
			{ Write(value); ++count; }
			var end = this.index;
			this.index = index; Write(count); this.index = end;
			return this;
		}
		/// <summary>
		/// write a collection of 32-bit floating-point number.
		/// </summary>
		/// <param name="collection"></param>
		/// <returns></returns>
		public Datagram Write(IEnumerable<float>    collection)
		{
			// Each float takes 4 bytes in host byte order, so a sequence of 100 floats occupies
			// 404 bytes of the buffer.
			var index = this.index; this.index += 4;
			var count = 0;
			foreach(var value in collection)
			{ Write(value); ++count; }
			var end = this.index;
			this.index = index; Write(count); this.index = end;
			return this;
		}
		/// <summary>
		/// write a collection of 64-bit floating-point number.
		/// </summary>
		/// <param name="collection"></param>
		/// <returns></returns>
		public Datagram Write(IEnumerable<double>   collection)
		{
			// Each double takes 8 bytes, so two doubles cost 4 + 16 = 20 bytes.
			var index = this.index; this.index += 4;
			var count = 0;
			foreach(var value in collection)
			{ Write(value); ++count; }
			var end = this.index;
			this.index = index; Write(count); this.index = end;
			return this;
		}

		//======================================================System.Collections.Generic============================================//

		/// <summary>
		/// write a collection of variable length string of characters.
		/// </summary>
		/// <param name="collection"></param>
		/// <returns></returns>
		public Datagram Write(IEnumerable<string>       collection)
		{
			// Each string is itself length-prefixed by Write(string), giving nested prefixes.
			// {"ab", "c"} costs 4 for the outer count, 4 + 2 for "ab" and 4 + 1 for "c", 15 bytes
			// in total.
			var index = this.index; this.index += 4;
			var count = 0;
			foreach(var value in collection)
			{ Write(value); ++count; }
			var end = this.index;
			this.index = index; Write(count); this.index = end;
			return this;
		}
		/// <summary>
		/// write a collection of 64-bit time.
		/// </summary>
		/// <param name="collection"></param>
		/// <returns></returns>
		public Datagram Write(IEnumerable<DateTime>     collection)
		{
			// Each DateTime is stored as its 8-byte tick count only, so n values cost 4 + 8n and
			// their Kind is not carried.
			var index = this.index; this.index += 4;
			var count = 0;
			foreach(var value in collection)
			{ Write(value); ++count; }
			var end = this.index;
			this.index = index; Write(count); this.index = end;
			return this;
		}

		//=========================================================UnityEngine.Collections===========================================//

		/// <summary>
		/// write a collection of 32-bit 2d vector.
		/// </summary>
		/// <param name="collection"></param>
		/// <returns></returns>
		public Datagram Write(IEnumerable<Vector2Int>   collection)
		{
			// Each Vector2Int is two 4-byte ints, x then y, so three vectors cost 4 + 24 = 28
			// bytes.
			var index = this.index; this.index += 4;
			var count = 0;
			foreach(var value in collection)
			{ Write(value); ++count; }
			var end = this.index;
			this.index = index; Write(count); this.index = end;
			return this;
		}
		/// <summary>
		/// write a collection of 32-bit 2d floating-point vector.
		/// </summary>
		/// <param name="collection"></param>
		/// <returns></returns>
		public Datagram Write(IEnumerable<Vector2>      collection)
		{
			// Each Vector2 is two 4-byte floats, so n vectors cost 4 + 8n.
			var index = this.index; this.index += 4;
			var count = 0;
			foreach(var value in collection)
			{ Write(value); ++count; }
			var end = this.index;
			this.index = index; Write(count); this.index = end;
			return this;
		}
		/// <summary>
		/// write a collection of 32-bit 3d vector.
		/// </summary>
		/// <param name="collection"></param>
		/// <returns></returns>
		public Datagram Write(IEnumerable<Vector3Int>   collection)
		{
			// Each Vector3Int is three ints, x, y, z, 12 bytes, so two of them occupy 4 + 24 = 28
			// bytes.
			var index = this.index; this.index += 4;
			var count = 0;
			foreach(var value in collection)
			{ Write(value); ++count; }
			var end = this.index;
			this.index = index; Write(count); this.index = end;
			return this;
		}
		/// <summary>
		/// write a collection of 32-bit 3d floating-point vector.
		/// </summary>
		/// <param name="collection"></param>
		/// <returns></returns>
		public Datagram Write(IEnumerable<Vector3>      collection)
		{
			// Each Vector3 is three floats, 12 bytes, so 1000 positions need 12004 bytes, well
			// within the default 45000-byte buffer.
			var index = this.index; this.index += 4;
			var count = 0;
			foreach(var value in collection)
			{ Write(value); ++count; }
			var end = this.index;
			this.index = index; Write(count); this.index = end;
			return this;
		}
		/// <summary>
		/// write a collection of 32-bit 4d floating-point vector.
		/// </summary>
		/// <param name="collection"></param>
		/// <returns></returns>
		public Datagram Write(IEnumerable<Vector4>      collection)
		{
			// Each Vector4 is four floats in x, y, z, w order, 16 bytes, so three of them cost 4 +
			// 48 = 52 bytes.
			var index = this.index; this.index += 4;
			var count = 0;
			foreach(var value in collection)
			{ Write(value); ++count; }
			var end = this.index;
			this.index = index; Write(count); this.index = end;
			return this;
		}
		/// <summary>
		/// write a collection of 32-bit 4d floating-point vector.
		/// </summary>
		/// <param name="collection"></param>
		/// <returns></returns>
		public Datagram Write(IEnumerable<Quaternion>   collection)
		{
			// Each Quaternion is its raw x, y, z, w floats, 16 bytes, with no compression or
			// normalization applied.
			var index = this.index; this.index += 4;
			var count = 0;
			foreach(var value in collection)
			{ Write(value); ++count; }
			var end = this.index;
			this.index = index; Write(count); this.index = end;
			return this;
		}
		/// <summary>
		/// write a collection of BoneWeight component.
		/// </summary>
		/// <param name="collection"></param>
		/// <returns></returns>
		public Datagram Write(IEnumerable<BoneWeight>   collection)
		{
			// Each BoneWeight is 32 bytes of interleaved index and weight pairs, so a mesh of 500
			// vertices needs 4 + 16000 bytes.
			var index = this.index; this.index += 4;
			var count = 0;
			foreach(var value in collection)
			{ Write(value); ++count; }
			var end = this.index;
			this.index = index; Write(count); this.index = end;
			return this;
		}
		/// <summary>
		/// write a collection of BoneWeight1 component.
		/// </summary>
		/// <param name="collection"></param>
		/// <returns></returns>
		public Datagram Write(IEnumerable<BoneWeight1>  collection)
		{
			// Each BoneWeight1 is an int index followed by a float weight, 8 bytes per element.
			var index = this.index; this.index += 4;
			var count = 0;
			foreach(var value in collection)
			{ Write(value); ++count; }
			var end = this.index;
			this.index = index; Write(count); this.index = end;
			return this;
		}
		/// <summary>
		/// write a collection of BoundingSphere component.
		/// </summary>
		/// <param name="collection"></param>
		/// <returns></returns>
		public Datagram Write(IEnumerable<BoundingSphere>   collection)
		{
			// Each BoundingSphere is a Vector3 position then a float radius, 16 bytes, so two
			// spheres cost 4 + 32 = 36 bytes.
			var index = this.index; this.index += 4;
			var count = 0;
			foreach(var value in collection)
			{ Write(value); ++count; }
			var end = this.index;
			this.index = index; Write(count); this.index = end;
			return this;
		}
		/// <summary>
		/// write a collection of Bounds component.
		/// </summary>
		/// <param name="collection"></param>
		/// <returns></returns>
		public Datagram Write(IEnumerable<Bounds>           collection)
		{
			// Each Bounds is its center then its size, two Vector3 values, 24 bytes per element.
			var index = this.index; this.index += 4;
			var count = 0;
			foreach(var value in collection)
			{ Write(value); ++count; }
			var end = this.index;
			this.index = index; Write(count); this.index = end;
			return this;
		}
		/// <summary>
		/// write a collection of BoundsInt component.
		/// </summary>
		/// <param name="collection"></param>
		/// <returns></returns>
		public Datagram Write(IEnumerable<BoundsInt>        collection)
		{
			// Each BoundsInt is its position then its size, two Vector3Int values, 24 bytes per
			// element.
			var index = this.index; this.index += 4;
			var count = 0;
			foreach(var value in collection)
			{ Write(value); ++count; }
			var end = this.index;
			this.index = index; Write(count); this.index = end;
			return this;
		}
		/// <summary>
		/// write a collection of Color component.
		/// </summary>
		/// <param name="collection"></param>
		/// <returns></returns>
		public Datagram Write(IEnumerable<Color>            collection)
		{
			// Each Color is converted to Color32 first, 4 bytes per element, so precision is
			// limited to 1/255 per channel.
			var index = this.index; this.index += 4;
			var count = 0;
			foreach(var value in collection)
			{ Write(value); ++count; }
			var end = this.index;
			this.index = index; Write(count); this.index = end;
			return this;
		}
		/// <summary>
		/// write a collection of Color32 component.
		/// </summary>
		/// <param name="collection"></param>
		/// <returns></returns>
		public Datagram Write(IEnumerable<Color32>          collection)
		{
			// Each Color32 is its r, g, b, a bytes in that order, so ten colors cost 4 + 40 = 44
			// bytes.
			var index = this.index; this.index += 4;
			var count = 0;
			foreach(var value in collection)
			{ Write(value); ++count; }
			var end = this.index;
			this.index = index; Write(count); this.index = end;
			return this;
		}
		/// <summary>
		/// write a collection of GradientAlphaKey component.
		/// </summary>
		/// <param name="collection"></param>
		/// <returns></returns>
		public Datagram Write(IEnumerable<GradientAlphaKey> collection)
		{
			// Each GradientAlphaKey is alpha then time, two floats, 8 bytes per element.
			var index = this.index; this.index += 4;
			var count = 0;
			foreach(var value in collection)
			{ Write(value); ++count; }
			var end = this.index;
			this.index = index; Write(count); this.index = end;
			return this;
		}
		/// <summary>
		/// write a collection of GradientColorKey component.
		/// </summary>
		/// <param name="collection"></param>
		/// <returns></returns>
		public Datagram Write(IEnumerable<GradientColorKey> collection)
		{
			// Each GradientColorKey is a 4-byte Color32 plus a 4-byte time, 8 bytes per element.
			var index = this.index; this.index += 4;
			var count = 0;
			foreach(var value in collection)
			{ Write(value); ++count; }
			var end = this.index;
			this.index = index; Write(count); this.index = end;
			return this;
		}
		/// <summary>
		/// write a collection of Guid.
		/// </summary>
		/// <param name="collection"></param>
		/// <returns></returns>
		public Datagram Write(IEnumerable<Guid>             collection)
		{
			// Each Guid goes through the byte-array writer, so every element carries its own
			// 4-byte prefix plus 16 bytes. Two Guids cost 4 + 40 = 44 bytes.
			var index = this.index; this.index += 4;
			var count = 0;
			foreach(var value in collection)
			{ Write(value); ++count; }
			var end = this.index;
			this.index = index; Write(count); this.index = end;
			return this;
		}
		/// <summary>
		/// write a collection of LayerMask component.
		/// </summary>
		/// <param name="collection"></param>
		/// <returns></returns>
		public Datagram Write(IEnumerable<LayerMask>        collection)
		{
			// Each LayerMask is its 4-byte int value, so n masks cost 4 + 4n.
			var index = this.index; this.index += 4;
			var count = 0;
			foreach(var value in collection)
			{ Write(value); ++count; }
			var end = this.index;
			this.index = index; Write(count); this.index = end;
			return this;
		}
		/// <summary>
		/// write a collection of Plane component.
		/// </summary>
		/// <param name="collection"></param>
		/// <returns></returns>
		public Datagram Write(IEnumerable<Plane>            collection)
		{
			// Each Plane is its distance then its normal, 4 + 12 = 16 bytes, in the order Read(out
			// Plane) expects.
			var index = this.index; this.index += 4;
			var count = 0;
			foreach(var value in collection)
			{ Write(value); ++count; }
			var end = this.index;
			this.index = index; Write(count); this.index = end;
			return this;
		}
		/// <summary>
		/// write a collection of Pose component.
		/// </summary>
		/// <param name="collection"></param>
		/// <returns></returns>
		public Datagram Write(IEnumerable<Pose>             collection)
		{
			// Each Pose is a Vector3 position then a Quaternion rotation, 28 bytes, so two poses
			// cost 4 + 56 = 60 bytes.
			var index = this.index; this.index += 4;
			var count = 0;
			foreach(var value in collection)
			{ Write(value); ++count; }
			var end = this.index;
			this.index = index; Write(count); this.index = end;
			return this;
		}
		/// <summary>
		/// write a collection of RangeInt component.
		/// </summary>
		/// <param name="collection"></param>
		/// <returns></returns>
		public Datagram Write(IEnumerable<RangeInt>         collection)
		{
			// Each RangeInt is start then length, two ints, 8 bytes per element.
			var index = this.index; this.index += 4;
			var count = 0;
			foreach(var value in collection)
			{ Write(value); ++count; }
			var end = this.index;
			this.index = index; Write(count); this.index = end;
			return this;
		}
		/// <summary>
		/// write a collection of Ray component.
		/// </summary>
		/// <param name="collection"></param>
		/// <returns></returns>
		public Datagram Write(IEnumerable<Ray>              collection)
		{
			// Each Ray is origin then direction, two Vector3 values, 24 bytes per element.
			var index = this.index; this.index += 4;
			var count = 0;
			foreach(var value in collection)
			{ Write(value); ++count; }
			var end = this.index;
			this.index = index; Write(count); this.index = end;
			return this;
		}
		/// <summary>
		/// write a collection of Ray2D component.
		/// </summary>
		/// <param name="collection"></param>
		/// <returns></returns>
		public Datagram Write(IEnumerable<Ray2D>            collection)
		{
			// Each Ray2D is origin then direction, two Vector2 values, 16 bytes per element.
			var index = this.index; this.index += 4;
			var count = 0;
			foreach(var value in collection)
			{ Write(value); ++count; }
			var end = this.index;
			this.index = index; Write(count); this.index = end;
			return this;
		}
		/// <summary>
		/// write a collection of Rect component.
		/// </summary>
		/// <param name="collection"></param>
		/// <returns></returns>
		public Datagram Write(IEnumerable<Rect>             collection)
		{
			// Each Rect is x, y, width, height as floats, 16 bytes, so three rects cost 4 + 48 =
			// 52 bytes.
			var index = this.index; this.index += 4;
			var count = 0;
			foreach(var value in collection)
			{ Write(value); ++count; }
			var end = this.index;
			this.index = index; Write(count); this.index = end;
			return this;
		}
		/// <summary>
		/// write a collection of RectInt component.
		/// </summary>
		/// <param name="collection"></param>
		/// <returns></returns>
		public Datagram Write(IEnumerable<RectInt>          collection)
		{
			// Each RectInt is x, y, width, height as ints, 16 bytes per element.
			var index = this.index; this.index += 4;
			var count = 0;
			foreach(var value in collection)
			{ Write(value); ++count; }
			var end = this.index;
			this.index = index; Write(count); this.index = end;
			return this;
		}
		/// <summary>
		/// write a collection of Resolution component.
		/// </summary>
		/// <param name="collection"></param>
		/// <returns></returns>
		public Datagram Write(IEnumerable<Resolution>       collection)
		{
			// Each Resolution carries only width and height, 8 bytes per element; no other
			// Resolution field is written.
			var index = this.index; this.index += 4;
			var count = 0;
			foreach(var value in collection)
			{ Write(value); ++count; }
			var end = this.index;
			this.index = index; Write(count); this.index = end;
			return this;
		}
		/// <summary>
		/// write a collection of 64-bit time span.
		/// </summary>
		/// <param name="collection"></param>
		/// <returns></returns>
		public Datagram Write(IEnumerable<TimeSpan>         collection)
		{
			// Each TimeSpan is its 8-byte tick count, so n spans cost 4 + 8n.
			var index = this.index; this.index += 4;
			var count = 0;
			foreach(var value in collection)
			{ Write(value); ++count; }
			var end = this.index;
			this.index = index; Write(count); this.index = end;
			return this;
		}

		//==================================================Custom Class (collection)================================================//

		/// <summary>
		/// write a collection of custom writable class.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="collection"></param>
		/// <returns></returns>
		public Datagram Write<T>(IEnumerable<T> collection) where T : IWritable
		{
			// Each element is written through the single-value IWritable overload, which hands
			// control to the element's own WriteToDatagram. The count is only patched in once
			// every element has returned, so element writers must leave the cursor at their end.
			var index = this.index; this.index += 4;
			var count = 0;
			foreach(var value in collection)
			{ Write(value); ++count; }
			var end = this.index;
			this.index = index; Write(count); this.index = end;
			return this;
		}
		/// <summary>
		/// write a collection of custom writer class.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="collection"></param>
		/// <param name="writer"></param>
		/// <returns></returns>
		public Datagram Write<T>(IEnumerable<T> collection, IWriter<T> writer)
		{
			// The supplied writer's return value is ignored; the elements are assumed to advance
			// this datagram's cursor themselves. The count is then patched into the reserved slot
			// as in the other collection writers.
			var index = this.index; this.index += 4;
			var count = 0;
			foreach(var value in collection)
			{ writer.WriteToDatagram(this, value); ++count; }
			var end = this.index;
			this.index = index; Write(count); this.index = end;
			return this;
		}

		#endregion

		#region Read

		/// <summary>
		/// Unchecked read: takes the byte at the cursor and advances by one. Reading at or past
		/// data.Length throws IndexOutOfRangeException.
		/// </summary>
		public Datagram Read(out byte   value)
		{ value = data[index++];                               return this; }
		/// <summary>
		/// Budgeted read: readMaxLength is the number of bytes the caller still allows. The cost is
		/// subtracted first, and if the result is negative the method returns false with value 0
		/// and the cursor unchanged, though the budget stays reduced. A budget of 1 becomes 0 and
		/// the read succeeds; a budget of 0 becomes -1 and it fails.
		/// </summary>
		public bool     Read(out byte   value, ref int readMaxLength)
		{ value = 0; readMaxLength -= 1; if(readMaxLength < 0) return false;
		  value = data[index++];                               return true; }
		/// <summary>
		/// Widens the stored byte back to a char. Write(char) keeps only the low 8 bits, so U+0141
		/// comes back as U+0041.
		/// </summary>
		public Datagram Read(out char   value)
		{ value = (char)(data[index++]);                       return this; }
		/// <summary>
		/// Costs one byte of budget; on failure value is '\0'.
		/// </summary>
		public bool     Read(out char   value, ref int readMaxLength)
		{ value = '\0'; readMaxLength -= 1; if(readMaxLength < 0) return false;
		  value = (char)(data[index++]);                       return true; }
		/// <summary>
		/// Any nonzero byte reads as true, so a stored 2 is also true, while Write(bool) only ever
		/// stores 1 or 0.
		/// </summary>
		public Datagram Read(out bool   value)
		{ value = Convert.ToBoolean(data[index++]);            return this; }
		/// <summary>
		/// Costs one byte of budget; on failure value is false.
		/// </summary>
		public bool     Read(out bool   value, ref int readMaxLength)
		{ value = default; readMaxLength -= 1; if(readMaxLength < 0) return false;
		  value = Convert.ToBoolean(data[index++]);            return true; }
		/// <summary>
		/// BitConverter reads in the host's byte order, the order GetBytes used when writing, so
		/// sender and receiver must share endianness. Fewer than 2 bytes left before data.Length
		/// makes BitConverter throw.
		/// </summary>
		public Datagram Read(out short  value)
		{ value = BitConverter.ToInt16(data, index); index += 2;   return this; }
		/// <summary>
		/// The full 2 bytes are charged before reading, so a value whose bytes do not all fit the
		/// budget is never partly consumed.
		/// </summary>
		public bool     Read(out short  value, ref int readMaxLength)
		{ value = 0; readMaxLength -= 2; if(readMaxLength < 0) return false;
		  value = BitConverter.ToInt16(data, index); index += 2;   return true; }
		/// <summary>
		/// Same 2-byte layout as short, read unsigned, so bytes written as short -1 come back as
		/// 65535.
		/// </summary>
		public Datagram Read(out ushort value)
		{ value = BitConverter.ToUInt16(data, index); index += 2;  return this; }
		public bool     Read(out ushort value, ref int readMaxLength)
		{ value = 0; readMaxLength -= 2; if(readMaxLength < 0) return false;
		  value = BitConverter.ToUInt16(data, index); index += 2;  return true; }
		/// <summary>
		/// This 4-byte int is also the count or length prefix decoded by the string reader, the
		/// byte-array reader and every collection reader.
		/// </summary>
		public Datagram Read(out int    value)
		{ value = BitConverter.ToInt32(data, index); index += 4;   return this; }
		/// <summary>
		/// Every budgeted collection reader starts with this call for its count prefix. A budget of
		/// 3 drops to -1, and the call returns false before the prefix is touched.
		/// </summary>
		public bool     Read(out int    value, ref int readMaxLength)
		{ value = 0; readMaxLength -= 4; if(readMaxLength < 0) return false;
		  value = BitConverter.ToInt32(data, index); index += 4;   return true; }
		/// <summary>
		/// Reads the same 4 bytes as int, unsigned; a stored int -1 reads as 4294967295.
		/// </summary>
		public Datagram Read(out uint   value)
		{ value = BitConverter.ToUInt32(data, index); index += 4;  return this; }
		public bool     Read(out uint   value, ref int readMaxLength)
		{ value = default; readMaxLength -= 4; if(readMaxLength < 0) return false;
		  value = BitConverter.ToUInt32(data, index); index += 4;  return true; }
		/// <summary>
		/// Reads 8 bytes; the DateTime and TimeSpan readers go through this for their tick counts.
		/// </summary>
		public Datagram Read(out long   value)
		{ value = BitConverter.ToInt64(data, index); index += 8;   return this; }
		/// <summary>
		/// Charges 8 bytes, so a budget of 7 fails here and the cursor stays put.
		/// </summary>
		public bool     Read(out long   value, ref int readMaxLength)
		{ value = default; readMaxLength -= 8; if(readMaxLength < 0) return false;
		  value = BitConverter.ToInt64(data, index); index += 8;   return true; }
		public Datagram Read(out ulong  value)
		{ value = BitConverter.ToUInt64(data, index); index += 8;  return this; }
		public bool     Read(out ulong  value, ref int readMaxLength)
		{ value = default; readMaxLength -= 8; if(readMaxLength < 0) return false;
		  value = BitConverter.ToUInt64(data, index); index += 8;  return true; }
		/// <summary>
		/// Reads a 4-byte single in host byte order; the vector, quaternion, rect and weight
		/// readers are built from this.
		/// </summary>
		public Datagram Read(out float  value)
		{ value = BitConverter.ToSingle(data, index); index += 4;  return this; }
		public bool     Read(out float  value, ref int readMaxLength)
		{ value = 0; readMaxLength -= 4; if(readMaxLength < 0) return false;
		  value = BitConverter.ToSingle(data, index); index += 4;  return true; }
		/// <summary>
		/// Reads an 8-byte double in host byte order.
		/// </summary>
		public Datagram Read(out double value)
		{ value = BitConverter.ToDouble(data, index); index += 8;  return this; }
		public bool     Read(out double value, ref int readMaxLength)
		{ value = 0; readMaxLength -= 8; if(readMaxLength < 0) return false;
		  value = BitConverter.ToDouble(data, index); index += 8;  return true; }

		//==========================================================System============================================//

		public Datagram Read(out string value)
		{ this.Read(out int length);
		  // Decodes length bytes at the cursor as UTF-8, after the 4-byte length that
		  // Write(string) produced through Write(byte[]). The length counts bytes, not characters:
		  // "héllo" is stored with length 6. A negative length, or one running past the buffer,
		  // throws from GetString.
		  value = Encoding.UTF8.GetString(data, index, length); index += length; return this; }
		/// <summary>
		/// Charges 4 bytes for the prefix and then length bytes for the text. With budget 10 and
		/// prefix 5, the budget is 6 after the prefix and 1 after the text, and the read succeeds.
		/// With prefix 8 the budget reaches 6 - 8 = -2, so the method returns false, leaves value
		/// null and keeps the cursor just after the prefix.
		/// </summary>
		public bool     Read(out string value, ref int readMaxLength)
		{ value = null;
		  if(!this.Read(out int length, ref readMaxLength)) return false;
		  // A negative length is rejected together with budget exhaustion, so GetString is never
		  // reached with it.
		  readMaxLength -= length; if(length < 0 || readMaxLength < 0) return false;
		  value = Encoding.UTF8.GetString(data, index, length); index += length; return true; }
		/// <summary>
		/// Rebuilds the value from ticks alone, so the result has DateTimeKind.Unspecified whatever
		/// Kind was written. Ticks outside DateTime's range throw from the constructor.
		/// </summary>
		public Datagram Read(out DateTime value)
		{ this.Read(out long ticks); value = new DateTime(ticks); return this; }
		/// <summary>
		/// Costs 8 bytes of budget through the long reader; on failure value is default(DateTime).
		/// </summary>
		public bool     Read(out DateTime value, ref int readMaxLength)
		{ value = default;
		  if(!this.Read(out long ticks, ref readMaxLength)) return false;
		  value = new DateTime(ticks); return true; }

		//==========================================================Unity=============================================//
		
		public Datagram Read(out Vector2Int value)
		{ this.Read(out int x); this.Read(out int y); value = default; value.x = x; value.y = y; return this; }
		/// <summary>
		/// Needs 8 bytes of budget. If x succeeds and y fails, the cursor has already moved past x
		/// and value stays default, so a false result leaves the cursor mid-field.
		/// </summary>
		public bool     Read(out Vector2Int value, ref int readMaxLength)
		{ value = default;
		  if(!this.Read(out int x, ref readMaxLength)) return false;
		  if(!this.Read(out int y, ref readMaxLength)) return false;
		  value.x = x; value.y = y; return true; }
		/// <summary>
		/// Both floats are read before value is built, so the component order on the wire is x then
		/// y.
		/// </summary>
		public Datagram Read(out Vector2 value)
		{ this.Read(out float x); this.Read(out float y); value = default; value.x = x; value.y = y; return this; }
		/// <summary>
		/// Costs 8 bytes of budget, charged 4 at a time per component.
		/// </summary>
		public bool     Read(out Vector2 value, ref int readMaxLength)
		{ value = default;
		  if(!this.Read(out float x, ref readMaxLength)) return false;
		  if(!this.Read(out float y, ref readMaxLength)) return false;
		  value.x = x; value.y = y; return true; }
		/// <summary>
		/// Reads three ints, x, y, z, 12 bytes, and assigns them into a default vector.
		/// </summary>
		public Datagram Read(out Vector3Int value)
		{ this.Read(out int x); this.Read(out int y); this.Read(out int z); value = default; value.x = x; value.y = y; value.z = z; return this; }
		/// <summary>
		/// A budget of 10 covers x and y but fails on z. That leaves 8 bytes consumed, the budget
		/// at -2 and value default.
		/// </summary>
		public bool     Read(out Vector3Int value, ref int readMaxLength)
		{ value = default;
		  if(!this.Read(out int x, ref readMaxLength)) return false;
		  if(!this.Read(out int y, ref readMaxLength)) return false;
		  if(!this.Read(out int z, ref readMaxLength)) return false;
		  value.x = x; value.y = y; value.z = z; return true; }
		/// <summary>
		/// Reads three floats, 12 bytes, in x, y, z order.
		/// </summary>
		public Datagram Read(out Vector3 value)
		{ this.Read(out float x); this.Read(out float y); this.Read(out float z); value = default; value.x = x; value.y = y; value.z = z; return this; }
		/// <summary>
		/// Costs 12 bytes of budget in total.
		/// </summary>
		public bool     Read(out Vector3 value, ref int readMaxLength)
		{ value = default;
		  if(!this.Read(out float x, ref readMaxLength)) return false;
		  if(!this.Read(out float y, ref readMaxLength)) return false;
		  if(!this.Read(out float z, ref readMaxLength)) return false;
		  value.x = x; value.y = y; value.z = z; return true; }
		/// <summary>
		/// Reads four floats, 16 bytes, in x, y, z, w order.
		/// </summary>
		public Datagram Read(out Vector4 value)
		{ this.Read(out float x); this.Read(out float y); this.Read(out float z); this.Read(out float w);
		  value = default; value.x = x; value.y = y; value.z = z; value.w = w; return this; }
		/// <summary>
		/// Costs 16 bytes of budget; value is only assigned once all four components succeed.
		/// </summary>
		public bool     Read(out Vector4 value, ref int readMaxLength)
		{ value = default;
		  if(!this.Read(out float x, ref readMaxLength)) return false;
		  if(!this.Read(out float y, ref readMaxLength)) return false;
		  if(!this.Read(out float z, ref readMaxLength)) return false;
		  if(!this.Read(out float w, ref readMaxLength)) return false;
		  value.x = x; value.y = y; value.z = z; value.w = w; return true; }
		/// <summary>
		/// Components are assigned exactly as stored, so the quaternion is whatever was written,
		/// unit length or not.
		/// </summary>
		public Datagram Read(out Quaternion     value)
		{ this.Read(out float x); this.Read(out float y); this.Read(out float z); this.Read(out float w);
		  value = default; value.x = x; value.y = y; value.z = z; value.w = w; return this; }
		/// <summary>
		/// Costs 16 bytes of budget, the same as Vector4.
		/// </summary>
		public bool     Read(out Quaternion     value, ref int readMaxLength)
		{ value = default;
		  if(!this.Read(out float x, ref readMaxLength)) return false;
		  if(!this.Read(out float y, ref readMaxLength)) return false;
		  if(!this.Read(out float z, ref readMaxLength)) return false;
		  if(!this.Read(out float w, ref readMaxLength)) return false;
		  value.x = x; value.y = y; value.z = z; value.w = w; return true; }
		/// <summary>
		/// Reads the interleaved index/weight pairs in slot order 0 to 3, mirroring
		/// Write(BoneWeight), 32 bytes.
		/// </summary>
		public Datagram Read(out BoneWeight     value)
		{ this.Read(out int bi0); this.Read(out float w0); this.Read(out int bi1); this.Read(out float w1);
		  this.Read(out int bi2); this.Read(out float w2); this.Read(out int bi3); this.Read(out float w3);
		  value = default; value.boneIndex0 = bi0; value.weight0 = w0;
		  value.boneIndex1 = bi1; value.weight1 = w1;
		  value.boneIndex2 = bi2; value.weight2 = w2;
		  value.boneIndex3 = bi3; value.weight3 = w3;
		  return this; }
		/// <summary>
		/// Costs 32 bytes of budget in eight 4-byte steps; any failing step leaves value default
		/// even though earlier fields were consumed.
		/// </summary>
		public bool     Read(out BoneWeight     value, ref int readMaxLength)
		{ value = default;
		  if(!this.Read(out int bi0, ref readMaxLength)) return false;
		  if(!this.Read(out float w0, ref readMaxLength)) return false;
		  if(!this.Read(out int bi1, ref readMaxLength)) return false;
		  if(!this.Read(out float w1, ref readMaxLength)) return false;
		  if(!this.Read(out int bi2, ref readMaxLength)) return false;
		  if(!this.Read(out float w2, ref readMaxLength)) return false;
		  if(!this.Read(out int bi3, ref readMaxLength)) return false;
		  if(!this.Read(out float w3, ref readMaxLength)) return false;
		  value.boneIndex0 = bi0; value.weight0 = w0;
		  value.boneIndex1 = bi1; value.weight1 = w1;
		  value.boneIndex2 = bi2; value.weight2 = w2;
		  value.boneIndex3 = bi3; value.weight3 = w3;
		  return true; }
		/// <summary>
		/// Reads an int index then a float weight, 8 bytes.
		/// </summary>
		public Datagram Read(out BoneWeight1    value)
		{ this.Read(out int boneIndex); this.Read(out float weight);
		  value = default; value.boneIndex = boneIndex; value.weight = weight; return this; }
		/// <summary>
		/// Costs 8 bytes of budget.
		/// </summary>
		public bool     Read(out BoneWeight1    value, ref int readMaxLength)
		{ value = default;
		  if(!this.Read(out int boneIndex, ref readMaxLength)) return false;
		  if(!this.Read(out float weight, ref readMaxLength)) return false;
		  value.boneIndex = boneIndex; value.weight = weight; return true; }
		/// <summary>
		/// Reads straight into the out struct's position and radius fields, 16 bytes.
		/// </summary>
		public Datagram Read(out BoundingSphere value)
		{ value = default; this.Read(out value.position); this.Read(out value.radius); return this; }
		/// <summary>
		/// Costs 16 bytes of budget; on a partial failure the fields already read stay set in
		/// value.
		/// </summary>
		public bool     Read(out BoundingSphere value, ref int readMaxLength)
		{ value = default;
		  if(!this.Read(out value.position, ref readMaxLength)) return false;
		  if(!this.Read(out value.radius, ref readMaxLength)) return false; return true; }
		/// <summary>
		/// Reads center then size, 24 bytes, and assigns them only after both are read.
		/// </summary>
		public Datagram Read(out Bounds         value)
		{ value = default; this.Read(out Vector3 center); this.Read(out Vector3 size);
		  value.center = center; value.size = size; return this; }
		/// <summary>
		/// Costs 24 bytes of budget.
		/// </summary>
		public bool     Read(out Bounds         value, ref int readMaxLength)
		{ value = default;
		  if(!this.Read(out Vector3 center, ref readMaxLength)) return false;
		  if(!this.Read(out Vector3 size, ref readMaxLength)) return false;
		  value.center = center; value.size = size; return true; }
		/// <summary>
		/// Reads position then size as Vector3Int values, 24 bytes.
		/// </summary>
		public Datagram Read(out BoundsInt      value)
		{ value = default; this.Read(out Vector3Int position); this.Read(out Vector3Int size);
		  value.position = position; value.size = size; return this; }
		/// <summary>
		/// Costs 24 bytes of budget.
		/// </summary>
		public bool     Read(out BoundsInt      value, ref int readMaxLength)
		{ value = default;
		  if(!this.Read(out Vector3Int position, ref readMaxLength)) return false;
		  if(!this.Read(out Vector3Int size, ref readMaxLength)) return false;
		  value.position = position; value.size = size; return true; }
		/// <summary>
		/// Reads 4 bytes as Color32 and converts implicitly to Color, so each channel comes back as
		/// n/255. A channel of 1.0 round-trips exactly, but most fractions return only the nearest
		/// 1/255 step.
		/// </summary>
		public Datagram Read(out Color          value)
		{ this.Read(out Color32 c); value = c; return this; }
		/// <summary>
		/// Costs 4 bytes of budget.
		/// </summary>
		public bool     Read(out Color          value, ref int readMaxLength)
		{ value = default;
		  if(!this.Read(out Color32 c, ref readMaxLength)) return false;
		  value = c; return true; }
		/// <summary>
		/// Reads r, g, b, a one byte each, straight into the struct's fields.
		/// </summary>
		public Datagram Read(out Color32        value)
		{ value = default; this.Read(out value.r); this.Read(out value.g); this.Read(out value.b); this.Read(out value.a); return this; }
		/// <summary>
		/// Costs 4 bytes of budget, one per channel; a failure partway leaves the earlier channels
		/// set.
		/// </summary>
		public bool     Read(out Color32        value, ref int readMaxLength)
		{ value = default;
		  if(!this.Read(out value.r, ref readMaxLength)) return false;
		  if(!this.Read(out value.g, ref readMaxLength)) return false;
		  if(!this.Read(out value.b, ref readMaxLength)) return false;
		  if(!this.Read(out value.a, ref readMaxLength)) return false; return true; }
		/// <summary>
		/// Reads alpha then time as floats, 8 bytes, directly into the struct fields.
		/// </summary>
		public Datagram Read(out GradientAlphaKey value)
		{ this.Read(out value.alpha); this.Read(out value.time); return this; }
		/// <summary>
		/// Costs 8 bytes of budget.
		/// </summary>
		public bool     Read(out GradientAlphaKey value, ref int readMaxLength)
		{ value = default;
		  if(!this.Read(out value.alpha, ref readMaxLength)) return false;
		  if(!this.Read(out value.time, ref readMaxLength)) return false; return true; }
		/// <summary>
		/// Reads a Color through its Color32 form and then a float time, 8 bytes.
		/// </summary>
		public Datagram Read(out GradientColorKey value)
		{ this.Read(out value.color); this.Read(out value.time); return this; }
		/// <summary>
		/// Costs 8 bytes of budget.
		/// </summary>
		public bool     Read(out GradientColorKey value, ref int readMaxLength)
		{ value = default;
		  if(!this.Read(out value.color, ref readMaxLength)) return false;
		  if(!this.Read(out value.time, ref readMaxLength)) return false; return true; }
		/// <summary>
		/// Reads a length-prefixed byte array, matching Write(Guid), which stores ToByteArray with
		/// a 4-byte count for 20 bytes in total. new Guid(byte[]) throws unless exactly 16 bytes
		/// arrive.
		/// </summary>
		public Datagram Read(out Guid           value)
		{ this.Read(out byte[] buffer); value = new Guid(buffer); return this; }
		/// <summary>
		/// Costs 4 + 16 = 20 bytes of budget through the byte-array reader, which rejects a count
		/// above the remaining budget before allocating. A count other than 16 that fits the budget
		/// still reaches the Guid constructor, which throws.
		/// </summary>
		public bool     Read(out Guid           value, ref int readMaxLength)
		{ value = default;
		  if(!this.Read(out byte[] buffer, ref readMaxLength)) return false;
		  value = new Guid(buffer); return true; }
		/// <summary>
		/// Reads the 4-byte mask value and stores it in a default LayerMask.
		/// </summary>
		public Datagram Read(out LayerMask      value)
		{ this.Read(out int v); value = default; value.value = v; return this; }
		/// <summary>
		/// Costs 4 bytes of budget.
		/// </summary>
		public bool     Read(out LayerMask      value, ref int readMaxLength)
		{ value = default;
		  if(!this.Read(out int v, ref readMaxLength)) return false; value.value = v; return true; }
		/// <summary>
		/// Reads distance before normal, matching Write(Plane), then builds the plane through its
		/// (normal, distance) constructor. The wire order and the argument order therefore differ.
		/// </summary>
		public Datagram Read(out Plane          value)
		{ this.Read(out float distance); this.Read(out Vector3 normal); value = new Plane(normal, distance); return this; }
		/// <summary>
		/// Costs 4 + 12 = 16 bytes of budget.
		/// </summary>
		public bool     Read(out Plane          value, ref int readMaxLength)
		{ value = default;
		  if(!this.Read(out float distance, ref readMaxLength)) return false;
		  if(!this.Read(out Vector3 normal, ref readMaxLength)) return false;
		  value = new Plane(normal, distance); return true; }
		/// <summary>
		/// Reads position then rotation into the out struct's fields, 28 bytes.
		/// </summary>
		public Datagram Read(out Pose           value)
		{ value = default; this.Read(out value.position); this.Read(out value.rotation); return this; }
		/// <summary>
		/// Costs 28 bytes of budget.
		/// </summary>
		public bool     Read(out Pose           value, ref int readMaxLength)
		{ value = default;
		  if(!this.Read(out value.position, ref readMaxLength)) return false;
		  if(!this.Read(out value.rotation, ref readMaxLength)) return false; return true; }
		/// <summary>
		/// Reads start then length into the struct's fields, 8 bytes.
		/// </summary>
		public Datagram Read(out RangeInt       value)
		{ value = default; this.Read(out value.start); this.Read(out value.length); return this; }
		/// <summary>
		/// Costs 8 bytes of budget.
		/// </summary>
		public bool     Read(out RangeInt       value, ref int readMaxLength)
		{ value = default;
		  if(!this.Read(out value.start, ref readMaxLength)) return false;
		  if(!this.Read(out value.length, ref readMaxLength)) return false; return true; }
		/// <summary>
		/// Reads origin then direction and builds the ray through its constructor, 24 bytes.
		/// </summary>
		public Datagram Read(out Ray            value)
		{ this.Read(out Vector3 origin); this.Read(out Vector3 direction); value = new Ray(origin, direction); return this; }
		/// <summary>
		/// Costs 24 bytes of budget.
		/// </summary>
		public bool     Read(out Ray            value, ref int readMaxLength)
		{ value = default;
		  if(!this.Read(out Vector3 origin, ref readMaxLength)) return false;
		  if(!this.Read(out Vector3 direction, ref readMaxLength)) return false;
		  value = new Ray(origin, direction); return true; }
		/// <summary>
		/// Reads origin then direction as Vector2 values and builds through the Ray2D constructor,
		/// 16 bytes.
		/// </summary>
		public Datagram Read(out Ray2D          value)
		{ this.Read(out Vector2 origin); this.Read(out Vector2 direction); value = new Ray2D(origin, direction); return this; }
		/// <summary>
		/// Costs 16 bytes of budget.
		/// </summary>
		public bool     Read(out Ray2D          value, ref int readMaxLength)
		{ value = default;
		  if(!this.Read(out Vector2 origin, ref readMaxLength)) return false;
		  if(!this.Read(out Vector2 direction, ref readMaxLength)) return false;
		  value = new Ray2D(origin, direction); return true; }
		/// <summary>
		/// Reads x, y, width, height in that order and passes them to the Rect constructor, 16
		/// bytes.
		/// </summary>
		public Datagram Read(out Rect           value)
		{ this.Read(out float x); this.Read(out float y); this.Read(out float width); this.Read(out float height);
		  value = new Rect(x, y, width, height); return this; }
		/// <summary>
		/// Costs 16 bytes of budget; the Rect is built only after all four floats succeed.
		/// </summary>
		public bool     Read(out Rect           value, ref int readMaxLength)
		{ value = default;
		  if(!this.Read(out float x, ref readMaxLength)) return false;
		  if(!this.Read(out float y, ref readMaxLength)) return false;
		  if(!this.Read(out float width, ref readMaxLength)) return false;
		  if(!this.Read(out float height, ref readMaxLength)) return false;
		  value = new Rect(x, y, width, height); return true; }
		/// <summary>
		/// Reads x, y, width, height as ints into the RectInt constructor, 16 bytes.
		/// </summary>
		public Datagram Read(out RectInt        value)
		{ this.Read(out int x); this.Read(out int y); this.Read(out int width); this.Read(out int height);
		  value = new RectInt(x, y, width, height); return this; }
		/// <summary>
		/// Costs 16 bytes of budget.
		/// </summary>
		public bool     Read(out RectInt        value, ref int readMaxLength)
		{ value = default;
		  if(!this.Read(out int x, ref readMaxLength)) return false;
		  if(!this.Read(out int y, ref readMaxLength)) return false;
		  if(!this.Read(out int width, ref readMaxLength)) return false;
		  if(!this.Read(out int height, ref readMaxLength)) return false;
		  value = new RectInt(x, y, width, height); return true; }
		/// <summary>
		/// Only width and height are read, 8 bytes; every other Resolution field stays at its
		/// default.
		/// </summary>
		public Datagram Read(out Resolution     value)
		{ this.Read(out int width); this.Read(out int height); value = default; value.width = width; value.height = height; return this; }
		/// <summary>
		/// Costs 8 bytes of budget.
		/// </summary>
		public bool     Read(out Resolution     value, ref int readMaxLength)
		{ value = default;
		  if(!this.Read(out int width, ref readMaxLength)) return false;
		  if(!this.Read(out int height, ref readMaxLength)) return false;
		  value.width = width; value.height = height; return true; }
		/// <summary>
		/// Rebuilds the span from its 8-byte tick count; any long is a valid TimeSpan.
		/// </summary>
		public Datagram Read(out TimeSpan       value)
		{ this.Read(out long ticks); value = new TimeSpan(ticks); return this; }
		/// <summary>
		/// Costs 8 bytes of budget.
		/// </summary>
		public bool     Read(out TimeSpan       value, ref int readMaxLength)
		{ value = default;
		  if(!this.Read(out long ticks, ref readMaxLength)) return false;
		  value = new TimeSpan(ticks); return true; }

		//======================================================Custom Class==========================================================//

		/// <summary>
		/// read a custom readable class value from datagram data.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="value"></param>
		/// <returns></returns>
		public Datagram Read<T>(out T value) where T : IReadable, new()
		{ value = new T(); return value.ReadFromDatagram(this); }
		/// <summary>
		/// read a custom readable class value from datagram data safely.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="value"></param>
		/// <returns></returns>
		public bool     Read<T>(out T value, ref int readMaxLength) where T : ISafelyReadable, new()
		{ value = new T(); return value.ReadFromDatagram(this, ref readMaxLength); }
		/// <summary>
		/// read a custom reader class value from datagram data.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="value"></param>
		/// <param name="reader"></param>
		/// <returns></returns>
		public Datagram Read<T>(out T value, IReader<T> reader)
		{ return reader.ReadFromDatagram(this, out value); }
		/// <summary>
		/// read a custom reader class value from datagram data safely.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="value"></param>
		/// <param name="reader"></param>
		/// <returns></returns>
		public bool     Read<T>(out T   value, ISafelyReader<T> reader, ref int readMaxLength)
		{ if(!reader.ReadFromDatagram(this, out value, ref readMaxLength)) return false; return true; }

		//============================================================Collection======================================================//

		public Datagram Read(out byte[]     collection)
		{
			// Reads the count, allocates, then reads byte by byte. A negative count throws
			// OverflowException at allocation, and a count larger than the remaining bytes throws
			// from the element reads.
			this.Read(out int count);
			collection = new byte[count];
			for(int i = 0; i < count; ++i)
			{
				this.Read(out collection[i]);
			}
			return this;
		}
		public bool     Read(out byte[]     collection, ref int readMaxLength)
		{
			// Rejects a negative count, and any count above the budget left after the 4-byte
			// prefix, before allocating; since each element costs at least one byte, this bounds
			// the array to the budget. With budget 100 the prefix leaves 96: count 97 fails, while
			// count 96 is allocated and the loop spends exactly 96.
			collection = null; if(!this.Read(out int count, ref readMaxLength) || count < 0 || count > readMaxLength) return false;
			collection = new byte[count];
			for(int i = 0; i < count; ++i)
			{
				if(!this.Read(out collection[i], ref readMaxLength)) return false;
			}
			return true;
		}
		/// <summary>
		/// Reads a count then one byte per char, widening each back to a char.
		/// </summary>
		public Datagram Read(out char[]     collection)
		{
			this.Read(out int count);
			collection = new char[count];
			for(int i = 0; i < count; ++i)
			{
				this.Read(out collection[i]);
			}
			return this;
		}
		/// <summary>
		/// Each char costs 1 byte, so the count check already matches the true cost: budget 96
		/// after the prefix allows exactly 96 chars.
		/// </summary>
		public bool     Read(out char[]     collection, ref int readMaxLength)
		{
			collection = null; if(!this.Read(out int count, ref readMaxLength) || count < 0 || count > readMaxLength) return false;
			collection = new char[count];
			for(int i = 0; i < count; ++i)
			{
				if(!this.Read(out collection[i], ref readMaxLength)) return false;
			}
			return true;
		}
		/// <summary>
		/// Reads a count then one byte per bool, nonzero meaning true.
		/// </summary>
		public Datagram Read(out bool[]     collection)
		{
			this.Read(out int count);
			collection = new bool[count];
			for(int i = 0; i < count; ++i)
			{
				this.Read(out collection[i]);
			}
			return this;
		}
		/// <summary>
		/// Each bool costs 1 byte, so a count that passes the check always fits the remaining
		/// budget.
		/// </summary>
		public bool     Read(out bool[]     collection, ref int readMaxLength)
		{
			collection = null; if(!this.Read(out int count, ref readMaxLength) || count < 0 || count > readMaxLength) return false;
			collection = new bool[count];
			for(int i = 0; i < count; ++i)
			{
				if(!this.Read(out collection[i], ref readMaxLength)) return false;
			}
			return true;
		}
		/// <summary>
		/// Reads a count then 2 bytes per short.
		/// </summary>
		public Datagram Read(out short[]    collection)
		{
			this.Read(out int count);
			collection = new short[count];
			for(int i = 0; i < count; ++i)
			{
				this.Read(out collection[i]);
			}
			return this;
		}
		public bool     Read(out short[]    collection, ref int readMaxLength)
		{
			// The check assumes one byte per element, but shorts cost 2. With 96 bytes left, count
			// 60 passes, allocates 60 and fails on the 49th element, leaving collection holding
			// the partly filled array.
			collection = null; if(!this.Read(out int count, ref readMaxLength) || count < 0 || count > readMaxLength) return false;
			collection = new short[count];
			for(int i = 0; i < count; ++i)
			{
				if(!this.Read(out collection[i], ref readMaxLength)) return false;
			}
			return true;
		}
		/// <summary>
		/// Reads a count then 2 bytes per ushort.
		/// </summary>
		public Datagram Read(out ushort[]   collection)
		{
			this.Read(out int count);
			collection = new ushort[count];
			for(int i = 0; i < count; ++i)
			{
				this.Read(out collection[i]);
			}
			return this;
		}
		/// <summary>
		/// Shorts and ushorts cost 2 bytes each, so only counts up to half the remaining budget
		/// complete.
		/// </summary>
		public bool     Read(out ushort[]   collection, ref int readMaxLength)
		{
			collection = null; if(!this.Read(out int count, ref readMaxLength) || count < 0 || count > readMaxLength) return false;
			collection = new ushort[count];
			for(int i = 0; i < count; ++i)
			{
				if(!this.Read(out collection[i], ref readMaxLength)) return false;
			}
			return true;
		}
		/// <summary>
		/// Reads a count then 4 bytes per int.
		/// </summary>
		public Datagram Read(out int[]      collection)
		{
			this.Read(out int count);
			collection = new int[count];
			for(int i = 0; i < count; ++i)
			{
				this.Read(out collection[i]);
			}
			return this;
		}
		public bool     Read(out int[]      collection, ref int readMaxLength)
		{
			// With 96 bytes left after the prefix, count 30 passes the check and allocates 30
			// ints, but 96 / 4 = 24 elements fit, so the loop fails on the 25th and returns false.
			collection = null; if(!this.Read(out int count, ref readMaxLength) || count < 0 || count > readMaxLength) return false;
			collection = new int[count];
			for(int i = 0; i < count; ++i)
			{
				if(!this.Read(out collection[i], ref readMaxLength)) return false;
			}
			return true;
		}
		/// <summary>
		/// Reads a count then 4 bytes per uint.
		/// </summary>
		public Datagram Read(out uint[]     collection)
		{
			this.Read(out int count);
			collection = new uint[count];
			for(int i = 0; i < count; ++i)
			{
				this.Read(out collection[i]);
			}
			return this;
		}
		/// <summary>
		/// Costs 4 + 4n bytes of budget for n elements; the count check alone only guarantees n
		/// does not exceed the remaining bytes.
		/// </summary>
		public bool     Read(out uint[]     collection, ref int readMaxLength)
		{
			collection = null; if(!this.Read(out int count, ref readMaxLength) || count < 0 || count > readMaxLength) return false;
			collection = new uint[count];
			for(int i = 0; i < count; ++i)
			{
				if(!this.Read(out collection[i], ref readMaxLength)) return false;
			}
			return true;
		}
		/// <summary>
		/// Reads a count then 8 bytes per long.
		/// </summary>
		public Datagram Read(out long[]     collection)
		{
			this.Read(out int count);
			collection = new long[count];
			for(int i = 0; i < count; ++i)
			{
				this.Read(out collection[i]);
			}
			return this;
		}
		/// <summary>
		/// Each long costs 8 bytes, so a budget of 84 holds a count prefix plus at most 10
		/// elements.
		/// </summary>
		public bool     Read(out long[]     collection, ref int readMaxLength)
		{
			collection = null; if(!this.Read(out int count, ref readMaxLength) || count < 0 || count > readMaxLength) return false;
			collection = new long[count];
			for(int i = 0; i < count; ++i)
			{
				if(!this.Read(out collection[i], ref readMaxLength)) return false;
			}
			return true;
		}
		/// <summary>
		/// Reads a count then 8 bytes per ulong.
		/// </summary>
		public Datagram Read(out ulong[]    collection)
		{
			this.Read(out int count);
			collection = new ulong[count];
			for(int i = 0; i < count; ++i)
			{
				this.Read(out collection[i]);
			}
			return this;
		}
		/// <summary>
		/// Costs 4 + 8n bytes of budget; a failure partway leaves the earlier elements filled and
		/// the rest zero.
		/// </summary>
		public bool     Read(out ulong[]    collection, ref int readMaxLength)
		{
			collection = null; if(!this.Read(out int count, ref readMaxLength) || count < 0 || count > readMaxLength) return false;
			collection = new ulong[count];
			for(int i = 0; i < count; ++i)
			{
				if(!this.Read(out collection[i], ref readMaxLength)) return false;
			}
			return true;
		}
		/// <summary>
		/// Reads a count then 4 bytes per float.
		/// </summary>
		public Datagram Read(out float[]    collection)
		{
			this.Read(out int count);
			collection = new float[count];
			for(int i = 0; i < count; ++i)
			{
				this.Read(out collection[i]);
			}
			return this;
		}
		/// <summary>
		/// Costs 4 + 4n bytes of budget.
		/// </summary>
		public bool     Read(out float[]    collection, ref int readMaxLength)
		{
			collection = null; if(!this.Read(out int count, ref readMaxLength) || count < 0 || count > readMaxLength) return false;
			collection = new float[count];
			for(int i = 0; i < count; ++i)
			{
				if(!this.Read(out collection[i], ref readMaxLength)) return false;
			}
			return true;
		}
		/// <summary>
		/// Reads a count then 8 bytes per double.
		/// </summary>
		public Datagram Read(out double[]   collection)
		{
			this.Read(out int count);
			collection = new double[count];
			for(int i = 0; i < count; ++i)
			{
				this.Read(out collection[i]);
			}
			return this;
		}
		/// <summary>
		/// Costs 4 + 8n bytes of budget.
		/// </summary>
		public bool     Read(out double[]   collection, ref int readMaxLength)
		{
			collection = null; if(!this.Read(out int count, ref readMaxLength) || count < 0 || count > readMaxLength) return false;
			collection = new double[count];
			for(int i = 0; i < count; ++i)
			{
				if(!this.Read(out collection[i], ref readMaxLength)) return false;
			}
			return true;
		}

		//======================================================System.Collections.Generic============================================//

		public Datagram Read(out string[]       collection)
		{
			// Reads the outer count, then each string with its own length prefix, mirroring the
			// nested layout of the string collection writer.
			this.Read(out int count);
			collection = new string[count];
			for(int i = 0; i < count; ++i)
			{
				this.Read(out collection[i]);
			}
			return this;
		}
		public bool     Read(out string[]     collection, ref int readMaxLength)
		{
			// Each string costs at least its 4-byte prefix, so the one-byte-per-element count
			// check is loose here. The per-string length checks stop any text that would overrun
			// the budget.
			collection = null; if(!this.Read(out int count, ref readMaxLength) || count < 0 || count > readMaxLength) return false;
			collection = new string[count];
			for(int i = 0; i < count; ++i)
			{
				if(!this.Read(out collection[i], ref readMaxLength)) return false;
			}
			return true;
		}
		/// <summary>
		/// Reads a count then one 8-byte tick value per DateTime.
		/// </summary>
		public Datagram Read(out DateTime[]     collection)
		{
			this.Read(out int count);
			collection = new DateTime[count];
			for(int i = 0; i < count; ++i)
			{
				this.Read(out collection[i]);
			}
			return this;
		}
		public bool     Read(out DateTime[]     collection, ref int readMaxLength)
		{
			// Costs 4 + 8n bytes of budget; every element comes back with
			// DateTimeKind.Unspecified.
			collection = null; if(!this.Read(out int count, ref readMaxLength) || count < 0 || count > readMaxLength) return false;
			collection = new DateTime[count];
			for(int i = 0; i < count; ++i)
			{
				if(!this.Read(out collection[i], ref readMaxLength)) return false;
			}
			return true;
		}

		//=======================================================UnityEngine.Collections==============================================//

		public Datagram Read(out Vector2Int[]   collection)
		{
			// Reads a count then two ints per Vector2Int.
			this.Read(out int count);
			collection = new Vector2Int[count];
			for(int i = 0; i < count; ++i)
			{
				this.Read(out collection[i]);
			}
			return this;
		}
		public bool     Read(out Vector2Int[]   collection, ref int readMaxLength)
		{
			// Costs 4 + 8n bytes of budget.
			collection = null; if(!this.Read(out int count, ref readMaxLength) || count < 0 || count > readMaxLength) return false;
			collection = new Vector2Int[count];
			for(int i = 0; i < count; ++i)
			{
				if(!this.Read(out collection[i], ref readMaxLength)) return false;
			}
			return true;
		}
		public Datagram Read(out Vector2[]      collection)
		{
			// Reads a count then two floats per Vector2.
			this.Read(out int count);
			collection = new Vector2[count];
			for(int i = 0; i < count; ++i)
			{
				this.Read(out collection[i]);
			}
			return this;
		}
		public bool     Read(out Vector2[]      collection, ref int readMaxLength)
		{
			// Costs 4 + 8n bytes of budget.
			collection = null; if(!this.Read(out int count, ref readMaxLength) || count < 0 || count > readMaxLength) return false;
			collection = new Vector2[count];
			for(int i = 0; i < count; ++i)
			{
				if(!this.Read(out collection[i], ref readMaxLength)) return false;
			}
			return true;
		}
		public Datagram Read(out Vector3Int[]   collection)
		{
			// Reads a count then three ints per Vector3Int.
			this.Read(out int count);
			collection = new Vector3Int[count];
			for(int i = 0; i < count; ++i)
			{
				this.Read(out collection[i]);
			}
			return this;
		}
		public bool     Read(out Vector3Int[]   collection, ref int readMaxLength)
		{
			// Costs 4 + 12n bytes of budget.
			collection = null; if(!this.Read(out int count, ref readMaxLength) || count < 0 || count > readMaxLength) return false;
			collection = new Vector3Int[count];
			for(int i = 0; i < count; ++i)
			{
				if(!this.Read(out collection[i], ref readMaxLength)) return false;
			}
			return true;
		}
		public Datagram Read(out Vector3[]      collection)
		{
			// Reads a count then three floats per Vector3, mirroring the Vector3 collection
			// writer.
			this.Read(out int count);
			collection = new Vector3[count];
			for(int i = 0; i < count; ++i)
			{
				this.Read(out collection[i]);
			}
			return this;
		}
		public bool     Read(out Vector3[]      collection, ref int readMaxLength)
		{
			// Costs 4 + 12n bytes of budget. A budget of 40 fits the prefix and three vectors, 36
			// bytes, and fails on a fourth.
			collection = null; if(!this.Read(out int count, ref readMaxLength) || count < 0 || count > readMaxLength) return false;
			collection = new Vector3[count];
			for(int i = 0; i < count; ++i)
			{
				if(!this.Read(out collection[i], ref readMaxLength)) return false;
			}
			return true;
		}
		public Datagram Read(out Vector4[]      collection)
		{
			// Reads a count then four floats per Vector4.
			this.Read(out int count);
			collection = new Vector4[count];
			for(int i = 0; i < count; ++i)
			{
				this.Read(out collection[i]);
			}
			return this;
		}
		public bool     Read(out Vector4[]      collection, ref int readMaxLength)
		{
			// Costs 4 + 16n bytes of budget.
			collection = null; if(!this.Read(out int count, ref readMaxLength) || count < 0 || count > readMaxLength) return false;
			collection = new Vector4[count];
			for(int i = 0; i < count; ++i)
			{
				if(!this.Read(out collection[i], ref readMaxLength)) return false;
			}
			return true;
		}
		public Datagram Read(out Quaternion[]   collection)
		{
			// Reads a count then four raw floats per Quaternion.
			this.Read(out int count);
			collection = new Quaternion[count];
			for(int i = 0; i < count; ++i)
			{
				this.Read(out collection[i]);
			}
			return this;
		}
		public bool     Read(out Quaternion[]   collection, ref int readMaxLength)
		{
			// Costs 4 + 16n bytes of budget.
			collection = null; if(!this.Read(out int count, ref readMaxLength) || count < 0 || count > readMaxLength) return false;
			collection = new Quaternion[count];
			for(int i = 0; i < count; ++i)
			{
				if(!this.Read(out collection[i], ref readMaxLength)) return false;
			}
			return true;
		}
		public Datagram Read(out BoneWeight[]   collection)
		{
			// Reads a count then 32 bytes per BoneWeight.
			this.Read(out int count);
			collection = new BoneWeight[count];
			for(int i = 0; i < count; ++i)
			{
				this.Read(out collection[i]);
			}
			return this;
		}
		public bool     Read(out BoneWeight[]   collection, ref int readMaxLength)
		{
			// Costs 4 + 32n bytes of budget, so a 45000-byte budget allows at most 1406 bone
			// weights.
			collection = null; if(!this.Read(out int count, ref readMaxLength) || count < 0 || count > readMaxLength) return false;
			collection = new BoneWeight[count];
			for(int i = 0; i < count; ++i)
			{
				if(!this.Read(out collection[i], ref readMaxLength)) return false;
			}
			return true;
		}
		public Datagram Read(out BoneWeight1[]  collection)
		{
			// Reads a count then an index and a weight per BoneWeight1.
			this.Read(out int count);
			collection = new BoneWeight1[count];
			for(int i = 0; i < count; ++i)
			{
				this.Read(out collection[i]);
			}
			return this;
		}
		public bool     Read(out BoneWeight1[]  collection, ref int readMaxLength)
		{
			// Costs 4 + 8n bytes of budget.
			collection = null; if(!this.Read(out int count, ref readMaxLength) || count < 0 || count > readMaxLength) return false;
			collection = new BoneWeight1[count];
			for(int i = 0; i < count; ++i)
			{
				if(!this.Read(out collection[i], ref readMaxLength)) return false;
			}
			return true;
		}
		public Datagram Read(out BoundingSphere[] collection)
		{
			// Reads a count then a position and a radius per BoundingSphere.
			this.Read(out int count);
			collection = new BoundingSphere[count];
			for(int i = 0; i < count; ++i)
			{
				this.Read(out collection[i]);
			}
			return this;
		}
		public bool     Read(out BoundingSphere[] collection, ref int readMaxLength)
		{
			// Costs 4 + 16n bytes of budget.
			collection = null; if(!this.Read(out int count, ref readMaxLength) || count < 0 || count > readMaxLength) return false;
			collection = new BoundingSphere[count];
			for(int i = 0; i < count; ++i)
			{
				if(!this.Read(out collection[i], ref readMaxLength)) return false;
			}
			return true;
		}
		public Datagram Read(out Bounds[]       collection)
		{
			// Reads a count then center and size per Bounds.
			this.Read(out int count);
			collection = new Bounds[count];
			for(int i = 0; i < count; ++i)
			{
				this.Read(out collection[i]);
			}
			return this;
		}
		public bool     Read(out Bounds[]       collection, ref int readMaxLength)
		{
			// Costs 4 + 24n bytes of budget.
			collection = null; if(!this.Read(out int count, ref readMaxLength) || count < 0 || count > readMaxLength) return false;
			collection = new Bounds[count];
			for(int i = 0; i < count; ++i)
			{
				if(!this.Read(out collection[i], ref readMaxLength)) return false;
			}
			return true;
		}
		public Datagram Read(out BoundsInt[]    collection)
		{
			// Reads a count then position and size per BoundsInt.
			this.Read(out int count);
			collection = new BoundsInt[count];
			for(int i = 0; i < count; ++i)
			{
				this.Read(out collection[i]);
			}
			return this;
		}
		public bool     Read(out BoundsInt[]    collection, ref int readMaxLength)
		{
			// Costs 4 + 24n bytes of budget.
			collection = null; if(!this.Read(out int count, ref readMaxLength) || count < 0 || count > readMaxLength) return false;
			collection = new BoundsInt[count];
			for(int i = 0; i < count; ++i)
			{
				if(!this.Read(out collection[i], ref readMaxLength)) return false;
			}
			return true;
		}
		public Datagram Read(out Color[]        collection)
		{
			// Reads a count then 4 bytes per Color, each quantized through Color32.
			this.Read(out int count);
			collection = new Color[count];
			for(int i = 0; i < count; ++i)
			{
				this.Read(out collection[i]);
			}
			return this;
		}
		public bool     Read(out Color[]        collection, ref int readMaxLength)
		{
			// Costs 4 + 4n bytes of budget.
			collection = null; if(!this.Read(out int count, ref readMaxLength) || count < 0 || count > readMaxLength) return false;
			collection = new Color[count];
			for(int i = 0; i < count; ++i)
			{
				if(!this.Read(out collection[i], ref readMaxLength)) return false;
			}
			return true;
		}
		public Datagram Read(out Color32[]      collection)
		{
			// Reads a count then r, g, b, a bytes per Color32.
			this.Read(out int count);
			collection = new Color32[count];
			for(int i = 0; i < count; ++i)
			{
				this.Read(out collection[i]);
			}
			return this;
		}
		public bool     Read(out Color32[]      collection, ref int readMaxLength)
		{
			// Costs 4 + 4n bytes of budget.
			collection = null; if(!this.Read(out int count, ref readMaxLength) || count < 0 || count > readMaxLength) return false;
			collection = new Color32[count];
			for(int i = 0; i < count; ++i)
			{
				if(!this.Read(out collection[i], ref readMaxLength)) return false;
			}
			return true;
		}
		public Datagram Read(out GradientAlphaKey[] collection)
		{
			// Reads a count then alpha and time per GradientAlphaKey.
			this.Read(out int count);
			collection = new GradientAlphaKey[count];
			for(int i = 0; i < count; ++i)
			{
				this.Read(out collection[i]);
			}
			return this;
		}
		public bool     Read(out GradientAlphaKey[] collection, ref int readMaxLength)
		{
			// Costs 4 + 8n bytes of budget.
			collection = null; if(!this.Read(out int count, ref readMaxLength) || count < 0 || count > readMaxLength) return false;
			collection = new GradientAlphaKey[count];
			for(int i = 0; i < count; ++i)
			{
				if(!this.Read(out collection[i], ref readMaxLength)) return false;
			}
			return true;
		}
		public Datagram Read(out GradientColorKey[] collection)
		{
			// Reads a count then a Color32-based color and a time per GradientColorKey.
			this.Read(out int count);
			collection = new GradientColorKey[count];
			for(int i = 0; i < count; ++i)
			{
				this.Read(out collection[i]);
			}
			return this;
		}
		public bool     Read(out GradientColorKey[] collection, ref int readMaxLength)
		{
			// Costs 4 + 8n bytes of budget.
			collection = null; if(!this.Read(out int count, ref readMaxLength) || count < 0 || count > readMaxLength) return false;
			collection = new GradientColorKey[count];
			for(int i = 0; i < count; ++i)
			{
				if(!this.Read(out collection[i], ref readMaxLength)) return false;
			}
			return true;
		}
		public Datagram Read(out Guid[]         collection)
		{
			// Reads a count, then for each Guid a nested 4-byte length and 16 bytes.
			this.Read(out int count);
			collection = new Guid[count];
			for(int i = 0; i < count; ++i)
			{
				this.Read(out collection[i]);
			}
			return this;
		}
		public bool     Read(out Guid[]         collection, ref int readMaxLength)
		{
			// Each Guid costs 20 bytes of budget, so with 96 bytes left after the outer prefix at
			// most 4 Guids complete, 80 bytes, before the fifth fails.
			collection = null; if(!this.Read(out int count, ref readMaxLength) || count < 0 || count > readMaxLength) return false;
			collection = new Guid[count];
			for(int i = 0; i < count; ++i)
			{
				if(!this.Read(out collection[i], ref readMaxLength)) return false;
			}
			return true;
		}
		public Datagram Read(out LayerMask[]    collection)
		{
			// Reads a count then one 4-byte value per LayerMask.
			this.Read(out int count);
			collection = new LayerMask[count];
			for(int i = 0; i < count; ++i)
			{
				this.Read(out collection[i]);
			}
			return this;
		}
		public bool     Read(out LayerMask[]    collection, ref int readMaxLength)
		{
			// Costs 4 + 4n bytes of budget.
			collection = null; if(!this.Read(out int count, ref readMaxLength) || count < 0 || count > readMaxLength) return false;
			collection = new LayerMask[count];
			for(int i = 0; i < count; ++i)
			{
				if(!this.Read(out collection[i], ref readMaxLength)) return false;
			}
			return true;
		}
		public Datagram Read(out Plane[]        collection)
		{
			// Reads a count then distance and normal per Plane.
			this.Read(out int count);
			collection = new Plane[count];
			for(int i = 0; i < count; ++i)
			{
				this.Read(out collection[i]);
			}
			return this;
		}
		public bool     Read(out Plane[]        collection, ref int readMaxLength)
		{
			// Costs 4 + 16n bytes of budget.
			collection = null; if(!this.Read(out int count, ref readMaxLength) || count < 0 || count > readMaxLength) return false;
			collection = new Plane[count];
			for(int i = 0; i < count; ++i)
			{
				if(!this.Read(out collection[i], ref readMaxLength)) return false;
			}
			return true;
		}
		public Datagram Read(out Pose[]         collection)
		{
			// Reads a count then position and rotation per Pose.
			this.Read(out int count);
			collection = new Pose[count];
			for(int i = 0; i < count; ++i)
			{
				this.Read(out collection[i]);
			}
			return this;
		}
		public bool     Read(out Pose[]         collection, ref int readMaxLength)
		{
			// Costs 4 + 28n bytes of budget.
			collection = null; if(!this.Read(out int count, ref readMaxLength) || count < 0 || count > readMaxLength) return false;
			collection = new Pose[count];
			for(int i = 0; i < count; ++i)
			{
				if(!this.Read(out collection[i], ref readMaxLength)) return false;
			}
			return true;
		}
		public Datagram Read(out RangeInt[]     collection)
		{
			// Reads a count then start and length per RangeInt.
			this.Read(out int count);
			collection = new RangeInt[count];
			for(int i = 0; i < count; ++i)
			{
				this.Read(out collection[i]);
			}
			return this;
		}
		public bool     Read(out RangeInt[]     collection, ref int readMaxLength)
		{
			// Costs 4 + 8n bytes of budget.
			collection = null; if(!this.Read(out int count, ref readMaxLength) || count < 0 || count > readMaxLength) return false;
			collection = new RangeInt[count];
			for(int i = 0; i < count; ++i)
			{
				if(!this.Read(out collection[i], ref readMaxLength)) return false;
			}
			return true;
		}
		public Datagram Read(out Ray[]          collection)
		{
			// Reads a count then origin and direction per Ray.
			this.Read(out int count);
			collection = new Ray[count];
			for(int i = 0; i < count; ++i)
			{
				this.Read(out collection[i]);
			}
			return this;
		}
		public bool     Read(out Ray[]          collection, ref int readMaxLength)
		{
			// Costs 4 + 24n bytes of budget.
			collection = null; if(!this.Read(out int count, ref readMaxLength) || count < 0 || count > readMaxLength) return false;
			collection = new Ray[count];
			for(int i = 0; i < count; ++i)
			{
				if(!this.Read(out collection[i], ref readMaxLength)) return false;
			}
			return true;
		}
		public Datagram Read(out Ray2D[]        collection)
		{
			// Reads a count then origin and direction per Ray2D.
			this.Read(out int count);
			collection = new Ray2D[count];
			for(int i = 0; i < count; ++i)
			{
				this.Read(out collection[i]);
			}
			return this;
		}
		public bool     Read(out Ray2D[]        collection, ref int readMaxLength)
		{
			// Costs 4 + 16n bytes of budget.
			collection = null; if(!this.Read(out int count, ref readMaxLength) || count < 0 || count > readMaxLength) return false;
			collection = new Ray2D[count];
			for(int i = 0; i < count; ++i)
			{
				if(!this.Read(out collection[i], ref readMaxLength)) return false;
			}
			return true;
		}
		public Datagram Read(out Rect[]         collection)
		{
			// Reads a count then x, y, width, height per Rect.
			this.Read(out int count);
			collection = new Rect[count];
			for(int i = 0; i < count; ++i)
			{
				this.Read(out collection[i]);
			}
			return this;
		}
		public bool     Read(out Rect[]         collection, ref int readMaxLength)
		{
			// Costs 4 + 16n bytes of budget.
			collection = null; if(!this.Read(out int count, ref readMaxLength) || count < 0 || count > readMaxLength) return false;
			collection = new Rect[count];
			for(int i = 0; i < count; ++i)
			{
				if(!this.Read(out collection[i], ref readMaxLength)) return false;
			}
			return true;
		}
		public Datagram Read(out RectInt[]      collection)
		{
			// Reads a count then x, y, width, height per RectInt.
			this.Read(out int count);
			collection = new RectInt[count];
			for(int i = 0; i < count; ++i)
			{
				this.Read(out collection[i]);
			}
			return this;
		}
		public bool     Read(out RectInt[]      collection, ref int readMaxLength)
		{
			// Costs 4 + 16n bytes of budget.
			collection = null; if(!this.Read(out int count, ref readMaxLength) || count < 0 || count > readMaxLength) return false;
			collection = new RectInt[count];
			for(int i = 0; i < count; ++i)
			{
				if(!this.Read(out collection[i], ref readMaxLength)) return false;
			}
			return true;
		}
		public Datagram Read(out Resolution[]   collection)
		{
			// Reads a count then width and height per Resolution.
			this.Read(out int count);
			collection = new Resolution[count];
			for(int i = 0; i < count; ++i)
			{
				this.Read(out collection[i]);
			}
			return this;
		}
		public bool     Read(out Resolution[]   collection, ref int readMaxLength)
		{
			// Costs 4 + 8n bytes of budget.
			collection = null; if(!this.Read(out int count, ref readMaxLength) || count < 0 || count > readMaxLength) return false;
			collection = new Resolution[count];
			for(int i = 0; i < count; ++i)
			{
				if(!this.Read(out collection[i], ref readMaxLength)) return false;
			}
			return true;
		}
		public Datagram Read(out TimeSpan[]     collection)
		{
			// Reads a count then one tick count per TimeSpan.
			this.Read(out int count);
			collection = new TimeSpan[count];
			for(int i = 0; i < count; ++i)
			{
				this.Read(out collection[i]);
			}
			return this;
		}
		public bool     Read(out TimeSpan[]     collection, ref int readMaxLength)
		{
			// Costs 4 + 8n bytes of budget.
			collection = null; if(!this.Read(out int count, ref readMaxLength) || count < 0 || count > readMaxLength) return false;
			collection = new TimeSpan[count];
			for(int i = 0; i < count; ++i)
			{
				if(!this.Read(out collection[i], ref readMaxLength)) return false;
			}
			return true;
		}

		//==============================================Custom Class (Collection)==================================================//

		/// <summary>
		/// read a collection of custom readable class from datagram data.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="collection"></param>
		/// <returns></returns>
		public Datagram Read<T>(out T[]     collection) where T : IReadable, new()
		{
			// Reads a count, then builds each element with new T() and lets it read itself through
			// the IReadable overload.
			this.Read(out int count);
			collection = new T[count];
			for(int i = 0; i < count; ++i)
			{
				// Passing the array slot as the out argument lets the element be created and read
				// in place, without a temporary.
				this.Read(out collection[i]);
			}
			return this;
		}
		/// <summary>
		/// read a collection of custom readable class from datagram data safely.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="collection"></param>
		/// <returns></returns>
		public bool     Read<T>(out T[]     collection, ref int readMaxLength) where T : ISafelyReadable, new()
		{
			// The same count check as the built-in readers applies. Each element then charges its
			// own fields against the shared budget, and the first false stops the loop.
			collection = null; if(!this.Read(out int count, ref readMaxLength) || count < 0 || count > readMaxLength) return false;
			collection = new T[count];
			for(int i = 0; i < count; ++i)
			{
				if(!this.Read(out collection[i], ref readMaxLength)) return false;
			}
			return true;
		}
		/// <summary>
		/// read a collection of custom readable class from datagram data.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="collection"></param>
		/// <param name="reader"></param>
		/// <returns></returns>
		public Datagram Read<T>(out T[]     collection, IReader<T> reader)
		{
			// Reads a count, then delegates each element to the supplied reader in order.
			this.Read(out int count);
			collection = new T[count];
			for(int i = 0; i < count; ++i)
			{
				this.Read(out collection[i], reader);
			}
			return this;
		}
		/// <summary>
		/// read a collection of custom readable class from datagram data safely.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="collection"></param>
		/// <param name="reader"></param>
		/// <returns></returns>
		public bool     Read<T>(out T[]     collection, ISafelyReader<T> reader, ref int readMaxLength)
		{
			// Rejects a count that is negative or above the remaining budget before allocating.
			// Each element is then read through the budgeted reader, and its false result ends the
			// loop.
			collection = null; if(!this.Read(out int count, ref readMaxLength) || count < 0 || count > readMaxLength) return false;
			collection = new T[count];
			for(int i = 0; i < count; ++i)
			{
				if(!this.Read(out collection[i], reader, ref readMaxLength)) return false;
			}
			return true;
		}

		#endregion

		//============================================================================================================================//

		public static implicit operator byte[](Datagram datagram)
		{ return datagram.data; }
		/// <summary>
		/// Wraps an array without copying, like the byte[] constructor, with the cursor at 0. The
		/// reverse implicit conversion returns data whole, including bytes past the cursor, so a
		/// sender uses index as the message length.
		/// </summary>
		public static explicit operator Datagram(byte[] data)
		{ return new Datagram(data); }

		#region Functions

		/// <summary>
		/// Copies fromBuffer[fromStart .. fromEnd) into toBuffer starting at index and returns the
		/// position just past the copied bytes. A 4-byte source copied at index 6 fills 6..9 and
		/// returns 10.
		/// </summary>
		public static int CopyBuffer(byte[] fromBuffer, byte[] toBuffer, int index, int fromStart = 0, int fromEnd = -1)
		{
			// -1 means copy up to the end of fromBuffer, which is how the fixed-size primitive
			// writers copy all of BitConverter's output.
			if(fromEnd == -1) fromEnd = fromBuffer.Length;
			// Copies byte by byte. If toBuffer is too short, the bytes before the failing position
			// are already written when IndexOutOfRangeException is thrown, and the caller's cursor
			// is not updated.
			for(int i = fromStart; i < fromEnd; ++i)
				toBuffer[i + index - fromStart] = fromBuffer[i];
			// The returned value is the caller's new cursor; every writer stores it back into
			// this.index.
			return index + (fromEnd - fromStart);
		}

		#endregion

		/// <summary>
		/// Returns the struct enumerator boxed through the interface, so foreach over a Datagram
		/// yields the bytes before the cursor.
		/// </summary>
		public IEnumerator<byte> GetEnumerator()
		{
			return new Enumerator(this);
		}
		/// <summary>
		/// Non-generic form for IEnumerable; it yields the same bytes, boxed one at a time through
		/// IEnumerator.Current.
		/// </summary>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return new Enumerator(this);
		}

		/// <summary>
		/// Lists the bytes before the cursor as decimal numbers. Index 3 over bytes 1, 2, 3 gives
		/// "[1, 2, 3]", and index 0 gives "[]".
		/// </summary>
		public override string ToString()
		{
			var builder = new StringBuilder();
			builder.Append('[');
			// Appends every byte but the last with a trailing separator, so the final one can be
			// added without a dangling comma.
			for(int i = 0;         i < (index - 1); i++)
			{ builder.Append(data[i]); builder.Append(", "); }
			// The guard keeps an empty datagram from reading data[-1].
			if(index > 0) builder.Append(data[index - 1]);
			builder.Append("]");
			return builder.ToString();
		}

		/// <summary>
		/// Equality is by reference: two datagrams holding identical bytes and cursor are not equal
		/// unless they are the same object.
		/// </summary>
		public override bool Equals(object obj)
		{
			return base.Equals(obj);
		}
		/// <summary>
		/// Consistent with the reference-based Equals, so datagrams used as dictionary keys are
		/// distinguished by identity, not content.
		/// </summary>
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}
}
