/*
 * Tests the Attributes key–value set: a serialize round trip with Cyrillic text, the + and |
 * operators, Like and Contains matching, the odd-argument check and removal by null. Also tests
 * that TempFileStream deletes its file when it is finalised unless Detach was called.
 */
using System;
using System.IO;
using beltatra.Common;
using Xunit;

namespace beltatra.Tests
{
	public class AttributesTests
	{
		[Fact]
		public void SerializeRoundTripKeepsPairs()
		{
			var a = new Attributes("id", "100", "Name", "Образец");
			var ms = new MemoryStream();
			a.Serialize(ms);
			var b = new Attributes();
			b.Deserialize(new MemoryStream(ms.ToArray()));
			Assert.Equal("100", b["id"]);
			Assert.Equal("Образец", b["Name"]);
			Assert.Equal(2, b.Count);
		}

		[Fact]
		public void PlusMergesAndOrOverridesOnlyCommonKeys()
		{
			var a1 = new Attributes("x", "1", "y", "2");
			var a2 = new Attributes("y", "9", "z", "3");
			// + is a union where the right side wins on shared keys: {x=1,y=2} + {y=9,z=3} gives
			// x=1, y=9, z=3.
			var sum = a1 + a2;
			Assert.Equal(new[] { "1", "9", "3" }, new[] { sum["x"], sum["y"], sum["z"] });
			// | keeps only the left side's keys and takes the right's values for them, so y
			// becomes 9, z is not added and the count stays 2.
			var over = a1 | a2;
			Assert.Equal("9", over["y"]);
			Assert.Null(over["z"]);
			Assert.Equal(2, over.Count);
		}

		[Fact]
		public void LikeMatchesSubstringsAndContainsExactValues()
		{
			var a = new Attributes("name", "cabin", "id", "7");
			// Like matches values as substrings ("ab" is inside "cabin"); a key the set lacks
			// fails even with an empty pattern.
			Assert.True(a.Like(new Attributes("name", "ab")));
			Assert.False(a.Like(new Attributes("name", "xy")));
			Assert.False(a.Like(new Attributes("other", "")));
			Assert.True(a.Contains(new Attributes("id", "7")));
			// Contains needs equal values, so the substring "ab" does not count.
			Assert.False(a.Contains(new Attributes("name", "ab")));
		}

		[Fact]
		public void OddParameterCountThrowsWithText()
		{
			var e = Assert.Throws<ArgumentException>(() => new Attributes("a", "1", "b"));
			Assert.False(string.IsNullOrEmpty(e.Message));
		}

		[Fact]
		public void NullValueRemovesKey()
		{
			var a = new Attributes("a", "1");
			a["a"] = null;
			Assert.False(a.Contains("a"));
		}

		[Fact]
		public void TempFileStreamDeletesItsFileUnlessDetached()
		{
			string kept = Path.GetTempFileName(), dropped = Path.GetTempFileName();
			// The streams are made inside a helper so no local reference keeps them alive at
			// GC.Collect; the dropped stream is never closed, so only its finalizer can delete the
			// file.
			MakeAndForget(dropped, false);
			MakeAndForget(kept, true);
			// WaitForPendingFinalizers makes the finalizers of the unreachable streams finish
			// before the files are checked.
			GC.Collect();
			GC.WaitForPendingFinalizers();
			Assert.False(File.Exists(dropped));
			Assert.True(File.Exists(kept));
			File.Delete(kept);
		}

		static void MakeAndForget(string file, bool detach)
		{
			var s = new TempFileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
			if (detach)
			{
				s.Detach();
				s.Close();
			}
		}
	}
}
