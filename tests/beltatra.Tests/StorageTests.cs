/*
 * Checks the file storages: records written through StorageFile survive a reopen, and two openers
 * of one folder do not lose each other's changes. It also covers Find applying every filter
 * condition, state changes moving ids between the key lists of the input, send and received
 * storages, and the shadowed storage showing what its gate adapter writes. xUnit builds a new
 * instance for each test, so every test gets its own root, which Dispose deletes recursively.
 */
using System;
using System.IO;
using System.Linq;
using beltatra.Stg;
using beltatra.Stg.File;
using cos.Ufebs;
using obveza.Ufebs.Enums;
using Xunit;

namespace beltatra.Tests
{
	public class StorageTests : IDisposable
	{
		/// <summary>
		/// A unique folder per test instance. Each storage then lives in a subfolder named after
		/// its nickname.
		/// </summary>
		private readonly string _root = Path.Combine(Path.GetTempPath(), "stg" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			Directory.Delete(_root, true);
		}

		private StorageDescription Sd(string nick)
		{
			return new StorageDescription { NickName = nick, Directory = Path.Combine(_root, nick), EnglishName = nick };
		}

		private static StorageAttributes Ed(string no, DocState state)
		{
			// The fixed author and date are the values ExistsEdRefId looks up in the shadowed
			// storage test.
			return new StorageAttributes { EDAuthor = "4525000000", EDDate = "2024-03-02", EDNo = no, State = state, DocType = DocTypes.ED501 };
		}

		[Fact]
		public void RecordsRoundTripThroughTheIndexFile()
		{
			var sd = Sd("acp");
			var stg = new StorageFile(sd);
			stg.Init();
			// The two inserts get ids "1" and "2". After "2" is deleted and the storage reopened,
			// the next insert returns "3", so deleted ids are not reused.
			string id = stg.Insert(new byte[] { 1, 2, 3 }, Ed("7", DocState.Registered));
			string gone = stg.Insert(new byte[] { 9 }, Ed("8", DocState.Registered));
			// Only Control is set in the update, yet EDNo "7" and the document type are still read
			// back, so the update merges attributes rather than replacing them.
			stg.UpdateAttributes(id, new StorageAttributes { Control = true });
			stg.Delete(gone);
			stg.Done();

			var reopened = new StorageFile(sd);
			reopened.Init();
			Assert.Equal(new[] { id }, reopened.Find(null));
			Assert.True(reopened.Select(id, out byte[] data, out StorageAttributes attrs));
			Assert.Equal(new byte[] { 1, 2, 3 }, data);
			Assert.Equal(new object[] { "7", DocTypes.ED501, true }, new object[] { attrs.EDNo, attrs.DocType, attrs.Control });
			// A data file is named from the nickname plus the id padded to eight digits, so id "2"
			// maps to acp00000002.dat. Deleting the record removes that file.
			Assert.False(File.Exists(Path.Combine(sd.Directory, "acp" + gone.PadLeft(8, '0') + ".dat")));
			Assert.Equal("3", reopened.Insert(new byte[0], new StorageAttributes()));
			// Selecting the unknown id "99" throws a StorageException with code 4.
			Assert.Equal(4, Assert.Throws<StorageException>(() => reopened.SelectData("99", out data)).Code);
		}

		[Fact]
		public void TwoOpenersOfOneStorageKeepEachOthersChanges()
		{
			var sd = Sd("usr");
			var first = new StorageFile(sd);
			first.Init();
			string kept = first.Insert(new byte[] { 1 }, Ed("1", DocState.Registered));
			// A second opener is initialised after the first one has inserted. The reopened
			// storage lists all three ids in insertion order, so neither opener's index overwrote
			// the other's.
			var second = new StorageFile(sd);
			second.Init();
			string added = second.Insert(new byte[] { 2 }, Ed("2", DocState.Registered));

			first.UpdateAttributes(kept, new StorageAttributes { Control = true });
			string third = first.Insert(new byte[] { 3 }, Ed("3", DocState.Registered));

			var reopened = new StorageFile(sd);
			reopened.Init();
			Assert.Equal(new[] { kept, added, third }, reopened.Find(null));
			Assert.True(reopened.SelectData(added, out byte[] data));
			Assert.Equal(new byte[] { 2 }, data);
		}

		[Fact]
		public void FindAppliesEveryFilterCondition()
		{
			var stg = new StorageFile(Sd("err"));
			stg.Init();
			string[] ids = new[] { "093000", "101500", "120000" }.Select(t =>
			{
				var a = Ed("1", DocState.Error);
				// Timestamps are date, colon, HHmmss. The 09:00-11:00 window matches the 093000
				// and 101500 records, and the EDNo filter then drops the first one, whose number
				// was changed to 2.
				a[StorageAttribute.Timestamp] = "20240302:" + t;
				return stg.Insert(new byte[0], a);
			}).ToArray();
			stg.UpdateAttributes(ids[0], new StorageAttributes { EDNo = "2" });
			var filter = new FilterAttributes();
			filter.Add(StorageAttribute.Timestamp, AttributeType.Time, new Filter("09:00:00", "11:00:00"));
			filter.Add(StorageAttribute.EDNo, AttributeType.Int, new Filter("1"));
			Assert.Equal(new[] { ids[1] }, stg.Find(filter));
		}

		[Fact]
		public void StateUpdatesMoveIdsBetweenKeyLists()
		{
			var inp = new InputStorageFile(Sd("inp"));
			inp.Init();
			string id = inp.Insert(new byte[0], Ed("1", DocState.Registered));
			// Moving a record to InputSendingComplete puts it in the sent list. UpdateState then
			// refuses the move back to Registered.
			Assert.True(inp.UpdateState(id, DocState.InputSendingComplete));
			Assert.Equal(new[] { id }, inp.FindSent());
			Assert.False(inp.UpdateState(id, DocState.Registered));
			// Setting the state through UpdateAttributes also moves the id, from the sent list to
			// the error list. UpdateStateForced carries out the move that UpdateState refused.
			inp.UpdateAttributes(id, new StorageAttributes { State = DocState.Error });
			Assert.Equal(new[] { id }, inp.FindInputErrors());
			Assert.Empty(inp.FindSent());
			inp.UpdateStateForced(id, DocState.Registered);
			Assert.Empty(inp.FindInputErrors());

			var snd = new SendStorageFile(Sd("snd"));
			snd.Init();
			var sa = Ed("2", DocState.SendComplete);
			sa.MessageId = "m1";
			// SendComplete files the record under transmitted, and its MessageId lets
			// SelectByMessageId find it. A change to SendError moves it to the send errors.
			string sid = snd.Insert(new byte[0], sa);
			Assert.Equal(new[] { sid }, snd.FindTransmitted());
			Assert.Equal("2", snd.SelectByMessageId("m1").Single().EDNo);
			Assert.True(snd.UpdateState(sid, DocState.SendError));
			Assert.Equal(new[] { sid }, snd.FindSendErrors());
			Assert.Empty(snd.FindTransmitted());

			var rcv = new ReceivedStorageFile(Sd("rcv"));
			rcv.Init();
			// PacketReceived records are listed as received until PacketDecoded moves them to the
			// decoded list.
			string rid = rcv.Insert(new byte[0], Ed("3", DocState.PacketReceived));
			Assert.Equal(new[] { rid }, rcv.FindReceived());
			Assert.True(rcv.UpdateState(rid, DocState.PacketDecoded));
			Assert.Equal(new[] { rid }, rcv.FindDecoded());
			Assert.Empty(rcv.FindReceived());
		}

		[Fact]
		public void ShadowedStorageShowsWhatGatesWrite()
		{
			var factory = new FileStoragesFactory();
			var sd = Sd("inp");
			// The shadowed storage wraps the real one, and the gate adapter built on top of it
			// writes through it. ExistsEdRefId matches author, date and number together.
			var shadowed = factory.CreateShadowedStorage(factory.CreateStorage(sd));
			int inserted = 0;
			shadowed.OnInserted += () => inserted++;
			shadowed.Init();
			var gate = (IInputStorageAdapterForGates)factory.CreateStorageForGates(shadowed);
			string id = gate.Insert(new byte[] { 5 }, Ed("10", DocState.Registered));
			Assert.True(gate.ExistsEdRefId("4525000000", "2024-03-02", "10"));
			Assert.False(gate.ExistsEdRefId("4525000000", "2024-03-02", "11"));
			gate.UpdateState(id, DocState.InputSendingComplete, "ok");
			// After Done, the shadowed storage still answers lookups and shows the state the gate
			// set. OnInserted may fire on another thread, so the test waits up to five seconds for
			// the count.
			shadowed.Done();
			Assert.True(((IInputStorageForGui)shadowed).ExistsEdRefId("4525000000", "2024-03-02", "10"));
			shadowed.SelectAttributes(id, out StorageAttributes attrs);
			Assert.Equal(DocState.InputSendingComplete, attrs.State);
			Assert.True(System.Threading.SpinWait.SpinUntil(() => inserted == 1, 5000));
		}
	}
}
