/*
 * Round-trip tests for Datagram. Each test writes values through chained Write calls, rewinds with
 * Reset or Seek, reads them back in the same order and compares them, so a change to how any type
 * is laid out shows up as a wrong value further down the chain. Custom types go through either
 * their own IWritable and IReadable members or a separate codec object. The bounded reads take a
 * ref byte budget, take from it what they consume, and return false rather than read past it. The
 * last test covers copying, joining and wrapping raw byte arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace NorroRix.Network.Tests
{
    public class DatagramTests
    {
        /// <summary>
        /// Implements both the plain and the bounded read. The bounded one chains with &amp;&amp;,
        /// so a name that does not fit stops the score from being read.
        /// </summary>
        private class Player : Datagram.IWritable, Datagram.IReadable, Datagram.ISafelyReadable
        {
            public string name;
            public int score;

            public Datagram WriteToDatagram(Datagram datagram)
            {
                return datagram.Write(name).Write(score);
            }
            public Datagram ReadFromDatagram(Datagram datagram)
            {
                return datagram.Read(out name).Read(out score);
            }
            public bool ReadFromDatagram(Datagram datagram, ref int readMaxLength)
            {
                return datagram.Read(out name, ref readMaxLength) && datagram.Read(out score, ref readMaxLength);
            }
        }

        /// <summary>
        /// Handles a tuple, which cannot implement the interfaces itself, so every call for it
        /// passes the codec alongside the value.
        /// </summary>
        private class PointCodec : Datagram.IWriter<(int x, int y)>, Datagram.IReader<(int x, int y)>, Datagram.ISafelyReader<(int x, int y)>
        {
            public Datagram WriteToDatagram(Datagram datagram, (int x, int y) value)
            {
                return datagram.Write(value.x).Write(value.y);
            }
            public Datagram ReadFromDatagram(Datagram datagram, out (int x, int y) value)
            {
                datagram.Read(out int x).Read(out int y);
                value = (x, y);
                return datagram;
            }
            public bool ReadFromDatagram(Datagram datagram, out (int x, int y) value, ref int readMaxLength)
            {
                // An out parameter must be assigned on every path, and this also leaves a failed
                // read at (0, 0).
                value = default;
                if (!datagram.Read(out int x, ref readMaxLength) || !datagram.Read(out int y, ref readMaxLength)) return false;
                value = (x, y);
                return true;
            }
        }

        [Fact]
        public void SystemValuesReadBackInOrder()
        {
            DateTime time = new DateTime(2026, 12, 14, 19, 9, 0);
            Guid guid = Guid.NewGuid();
            Datagram datagram = new Datagram(256);
            // The text with characters beyond ASCII checks that those characters survive the round
            // trip too.
            datagram.Write((byte)200).Write('A').Write(true).Write((short)-300).Write((ushort)60000).Write(-70000).Write(4000000000u)
                .Write(-5000000000L).Write(ulong.MaxValue).Write(1.5f).Write(-2.25).Write("héllo wörld ✓").Write(time).Write(TimeSpan.FromMinutes(90)).Write(guid);
            // The reads must match the writes in order and type. The count tests below show that
            // an int written alone reads back as a collection's count, so no type mark is stored.
            datagram.Reset()
                .Read(out byte b).Read(out char c).Read(out bool flag).Read(out short s).Read(out ushort us).Read(out int i).Read(out uint ui)
                .Read(out long l).Read(out ulong ul).Read(out float f).Read(out double d).Read(out string text).Read(out DateTime t).Read(out TimeSpan span).Read(out Guid g);
            Assert.Equal((200, 'A', true, (short)-300, (ushort)60000, -70000, 4000000000u), (b, c, flag, s, us, i, ui));
            Assert.Equal((-5000000000L, ulong.MaxValue, 1.5f, -2.25, "héllo wörld ✓"), (l, ul, f, d, text));
            Assert.Equal((time, TimeSpan.FromMinutes(90), guid), (t, span, g));
        }

        [Fact]
        public void EngineValuesReadBack()
        {
            Vector3 vector = new Vector3 { x = 1, y = -2, z = 3.5f };
            Quaternion rotation = new Quaternion { x = 0.1f, y = 0.2f, z = 0.3f, w = 0.9f };
            var values = (new Vector2Int { x = 1, y = -2 }, new Vector2 { x = 0.5f, y = -1 }, new Vector3Int { x = 4, y = 5, z = -6 }, vector,
                new Vector4 { x = 1, y = 2, z = 3, w = 4 }, rotation,
                new BoneWeight { boneIndex0 = 1, weight0 = 0.1f, boneIndex1 = 2, weight1 = 0.2f, boneIndex2 = 3, weight2 = 0.3f, boneIndex3 = 4, weight3 = 0.4f },
                new BoneWeight1 { boneIndex = 7, weight = 0.7f }, new BoundingSphere { position = vector, radius = 2 });
            // r is 51/255, so the key's colour can be compared exactly even if its channels pass
            // through a byte, which 51 does without loss.
            var more = (new Bounds { center = vector, size = new Vector3 { x = 2, y = 2, z = 2 } }, new BoundsInt { position = new Vector3Int { x = 1 }, size = new Vector3Int { y = 9 } },
                new Color32 { r = 1, g = 2, b = 3, a = 4 }, new GradientAlphaKey { alpha = 0.25f, time = 0.5f },
                new GradientColorKey { color = new Color { r = 51 / 255f, g = 1, b = 0, a = 1 }, time = 0.75f }, new LayerMask { value = 1 << 8 },
                new Plane(vector, -4), new Pose { position = vector, rotation = rotation });
            var rest = (new RangeInt { start = 3, length = 10 }, new Ray(vector, new Vector3 { z = 1 }), new Ray2D(new Vector2 { x = 1 }, new Vector2 { y = 1 }),
                new Rect(1, 2, 30, 40), new RectInt(-1, -2, 3, 4), new Resolution { width = 1920, height = 1080 });
            Color color = new Color { r = 0.25f, g = 0.6f, b = 1, a = 0 };

            Datagram datagram = new Datagram(1024);
            datagram.Write(values.Item1).Write(values.Item2).Write(values.Item3).Write(values.Item4).Write(values.Item5).Write(values.Item6).Write(values.Item7).Write(values.Item8).Write(values.Item9)
                .Write(more.Item1).Write(more.Item2).Write(more.Item3).Write(more.Item4).Write(more.Item5).Write(more.Item6).Write(more.Item7).Write(more.Item8)
                .Write(rest.Item1).Write(rest.Item2).Write(rest.Item3).Write(rest.Item4).Write(rest.Item5).Write(rest.Item6).Write(color);
            datagram.Reset()
                .Read(out Vector2Int v2i).Read(out Vector2 v2).Read(out Vector3Int v3i).Read(out Vector3 v3).Read(out Vector4 v4).Read(out Quaternion q).Read(out BoneWeight bw).Read(out BoneWeight1 bw1).Read(out BoundingSphere sphere)
                .Read(out Bounds bounds).Read(out BoundsInt boundsInt).Read(out Color32 c32).Read(out GradientAlphaKey alphaKey).Read(out GradientColorKey colorKey).Read(out LayerMask mask).Read(out Plane plane).Read(out Pose pose)
                .Read(out RangeInt range).Read(out Ray ray).Read(out Ray2D ray2D).Read(out Rect rect).Read(out RectInt rectInt).Read(out Resolution resolution).Read(out Color c);

            Assert.Equal(values, (v2i, v2, v3i, v3, v4, q, bw, bw1, sphere));
            Assert.Equal(more, (bounds, boundsInt, c32, alphaKey, colorKey, mask, plane, pose));
            Assert.Equal(rest, (range, ray, ray2D, rect, rectInt, resolution));
            // The tolerance is half of a 1/255 step, so it allows a channel rounded to the nearest
            // byte and no more. For example, 0.25 × 255 = 63.75 rounds to 64, and 64 / 255 ≈
            // 0.25098 is 0.00098 away, under the 0.00196 allowed.
            Assert.All(new[] { (color.r, c.r), (color.g, c.g), (color.b, c.b), (color.a, c.a) }, channel => Assert.Equal(channel.Item1, channel.Item2, 0.5f / 255));
        }

        [Fact]
        public void CustomTypesReadBackAloneAndAsCollections()
        {
            PointCodec codec = new PointCodec();
            Datagram datagram = new Datagram(256);
            datagram.Write(new Player { name = "ann", score = 3 }).Write(new[] { new Player { name = "bob", score = 4 }, new Player { name = "cy", score = 5 } })
                .Write((1, 2), codec).Write(new List<(int x, int y)> { (3, 4), (5, 6) }, codec);
            // The Player array and the List of points both read back as arrays, so what gets
            // written does not depend on the collection type.
            datagram.Reset().Read(out Player player).Read(out Player[] players).Read(out (int x, int y) point, codec).Read(out (int x, int y)[] points, codec);
            Assert.Equal(("ann", 3), (player.name, player.score));
            Assert.Equal(new[] { ("bob", 4), ("cy", 5) }, players.Select(p => (p.name, p.score)));
            Assert.Equal((1, 2), point);
            Assert.Equal(new[] { (3, 4), (5, 6) }, points);
        }

        [Fact]
        public void CollectionsReadBackWithTheirCounts()
        {
            Datagram datagram = new Datagram(256);
            datagram.Write(new[] { 1, -2, 3 }).Write(new List<string> { "a", "bc" }).Write(new float[0]).Write(new[] { 0.5, -1.5 })
                .Write(new[] { new Vector3 { x = 1 }, new Vector3 { y = 2 } }).Write(new byte[] { 9, 8 });
            datagram.Reset().Read(out int[] ints).Read(out string[] strings).Read(out float[] floats).Read(out double[] doubles).Read(out Vector3[] vectors).Read(out byte[] bytes);
            Assert.Equal(new[] { 1, -2, 3 }, ints);
            Assert.Equal(new[] { "a", "bc" }, strings);
            // Assert.Empty would fail on null, so an empty array must come back as an empty array.
            Assert.Empty(floats);
            Assert.Equal(new[] { 0.5, -1.5 }, doubles);
            Assert.Equal(new[] { new Vector3 { x = 1 }, new Vector3 { y = 2 } }, vectors);
            Assert.Equal(new byte[] { 9, 8 }, bytes);
        }

        [Fact]
        public void SafeReadsStayWithinTheirLength()
        {
            PointCodec codec = new PointCodec();
            Datagram datagram = new Datagram(256);
            datagram.Write(7).Write("hi").Write(new Vector3 { x = 1, y = 2, z = 3 }).Write(new Player { name = "ann", score = 3 }).Write((1, 2), codec);
            // The offset where the long array starts, for the short-budget check below.
            int collectionAt = datagram.index;
            datagram.Write(new[] { 4L, 5L });
            // After the writes, index is the total byte count, which becomes the budget for
            // reading everything back.
            int length = datagram.index;
            datagram.Reset();
            // Using & rather than && runs every read whatever the one before returned, and leaves
            // every out variable definitely assigned for the next assertion; with && that
            // assertion would not compile.
            Assert.True(datagram.Read(out int number, ref length) & datagram.Read(out string text, ref length) & datagram.Read(out Vector3 vector, ref length)
                & datagram.Read(out Player player, ref length) & datagram.Read(out (int x, int y) point, codec, ref length) & datagram.Read(out long[] longs, ref length));
            // The last value, 0, is the budget left over, so the reads together took exactly the
            // bytes written.
            Assert.Equal((7, "hi", new Vector3 { x = 1, y = 2, z = 3 }, "ann", 3, (1, 2), 0), (number, text, vector, player.name, player.score, point, length));
            Assert.Equal(new[] { 4L, 5L }, longs);

            // The length of "hi" and one of its two bytes; a count and one of its two values.
            int shortOfText = 4 + 1;
            // Seek(4) skips the 4-byte int 7 and lands on the string's length.
            Assert.False(datagram.Seek(4).Read(out string _, ref shortOfText));
            int shortOfCollection = 4 + 8;
            Assert.False(datagram.Seek(collectionAt).Read(out long[] _, ref shortOfCollection));
            int shortOfNumber = 3;
            // Three bytes are one short of an int.
            Assert.False(datagram.Reset().Read(out int _, ref shortOfNumber));

            // A count or a string length that is negative or past the bytes there are.
            int ofNegative = 4;
            // Write(-1) puts a count of -1 over the first four bytes, and the budget of 4 covers
            // only that count.
            Assert.False(datagram.Reset().Write(-1).Reset().Read(out int[] _, ref ofNegative));
            int ofHuge = 4;
            // A count of int.MaxValue asks for far more than the 0 bytes of budget left once the
            // count is read.
            Assert.False(datagram.Reset().Write(int.MaxValue).Reset().Read(out byte[] _, ref ofHuge));
            int ofNegativeText = 4;
            Assert.False(datagram.Reset().Write(-5).Reset().Read(out string _, ref ofNegativeText));
        }

        [Fact]
        public void BufferOperationsSeeTheBytesWrittenSoFar()
        {
            // 0x0403 comes out as 3 then 4, so a short is written low byte first.
            Datagram datagram = new Datagram(16).Write((byte)1).Write((byte)2).Write((short)0x0403);
            // ToArray gives only the 4 bytes written, not the 16 the datagram can hold.
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, datagram.ToArray());
            Assert.Equal("[1, 2, 3, 4]", datagram.ToString());
            Assert.Equal("[]", new Datagram(4).ToString());

            Datagram copy = new Datagram(datagram, datagram.index);
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, (byte[])copy);
            // Writing a datagram appends its written bytes after the 9, with no count in front.
            Datagram joined = new Datagram(16).Write((byte)9).Write(datagram);
            Assert.Equal(new byte[] { 9, 1, 2, 3, 4 }, joined.ToArray());

            Datagram wrapped = (Datagram)new byte[] { 5, 6, 7, 8 };
            // Skip(2) moves past 5 and 6, so the read gets 7. Seek(3) goes to an absolute offset,
            // so last is 8 and the index ends at 4.
            wrapped.Skip(2).Read(out byte skipped);
            wrapped.Reset().Read(out byte first).Seek(3).Read(out byte last);
            Assert.Equal(((byte)7, (byte)5, (byte)8, 4), (skipped, first, last, wrapped.index));
        }
    }
}
