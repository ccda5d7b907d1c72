/*
 * Tests the user store across reopening, integrity checking and the import of an older user list.
 * Each test runs OpenUsers on a fresh temporary root, which restarts the storage module and opens
 * the store for the current user. The "Directories.Root" collection keeps these tests from running
 * in parallel with other tests that change the same static root.
 */
using System;
using System.IO;
using System.Text;
using beltatra.Cfg.Helpers;
using beltatra.Stg;
using beltatra.Stg.File;
using beltatra.Usr;
using obveza.Sign;
using obveza.Tools;
using obveza.Tools.UserStorage;
using Xunit;

namespace beltatra.Tests
{
	[Collection("Directories.Root")]
	public class UsrTests
	{
		static readonly string BinDir = Path.GetDirectoryName(typeof(StorageFile).Assembly.Location);

		static UsrStorage OpenUsers(string root)
		{
			// Order matters: the root is set first and any open storage is shut down, so that
			// Create binds to the new root.
			Directories.Root = root;
			BeltatraStg.Done(null);
			BeltatraStg.Create(BinDir);
			var storage = new UsrStorage(Directories.Common.Stg, BeltatraUsr.UserName);
			storage.Init();
			return storage;
		}

		[Fact]
		public void UsersAndOptionsSurviveReopeningAndTamperingIsFound()
		{
			string root = Path.Combine(Path.GetTempPath(), "btusr" + Path.GetRandomFileName());
			var storage = OpenUsers(root);
			storage.Import(new[] { new UserInfo { UserName = BeltatraUsr.UserName, FullName = "Operator One", Role = UserRole.Operator },
				new UserInfo { UserName = "clerk", FullName = "Clerk", Role = UserRole.Guest } });
			// A name that differs from the existing "clerk" only in case is refused.
			Assert.False(BeltatraUsr.AddUser(new UserInfo { UserName = "CLERK" }));
			BeltatraUsr.Init(storage);
			Assert.Equal("Operator One", BeltatraUsr.CurrentUserInfo.FullName);
			BeltatraUsr.Options.Set("LogParams", "Tracing", "1");
			BeltatraUsr.Done();
			BeltatraUsr.UpdUser(new UserInfo { UserName = "clerk", FullName = "Chief Clerk", Role = UserRole.Guest });
			BeltatraUsr.SetUserRole("clerk", UserRole.Administrator);

			storage = OpenUsers(root);
			Assert.Equal(2, storage.Count);
			BeltatraUsr.Init(storage);
			Assert.True(BeltatraUsr.CheckUsersIntegrity());
			Assert.Equal("1", BeltatraUsr.Options.Get("LogParams", "Tracing", "0"));
			UserInfo clerk = BeltatraUsr.GetUser("clerk");
			Assert.Equal(new object[] { "Chief Clerk", UserRole.Administrator }, new object[] { clerk.FullName, clerk.Role });

			// Changes the full name directly in storage without going through BeltatraUsr, so the
			// stored record no longer matches its check and GetUser throws.
			BeltatraStg.Storages.Users.UpdateAttributes(clerk.RecordID, new StorageAttributes { [StorageAttribute.Full] = "Intruder" });
			Assert.False(BeltatraUsr.CheckUsersIntegrity());
			Assert.Throws<ObvezaException>(() => BeltatraUsr.GetUser("clerk"));
			BeltatraUsr.DelUser(BeltatraUsr.UserName);
			Assert.Equal(1, storage.Count);
			BeltatraStg.Done(null);
		}

		[Fact]
		public void HistoricalListIsCheckedAndImportedOnce()
		{
			string root = Path.Combine(Path.GetTempPath(), "btusr" + Path.GetRandomFileName());
			Directory.CreateDirectory(Path.Combine(root, "Stg", "usr"));
			// The hash covers the upper-cased nickname, full name, role, last change and user
			// name, joined with NUL characters, and must match the HASH attribute.
			string hash = Convert.ToBase64String(HashProxy.HashMem(Encoding.UTF8.GetBytes("OLD\0OLD USER\03\020200101:100000\0ADMIN")));
			string record = "<Record NICKNAME=\"old\" FULLNAME=\"Old User\" ROLE=\"3\" LASTCHANGE=\"20200101:100000\" USERNAME=\"admin\" HASH=\"{0}\"/>";
			File.WriteAllText(Path.Combine(root, "Stg", "usr", "usr.rec"), "<Table>" + string.Format(record, hash) + "</Table>");
			var storage = OpenUsers(root);
			var historical = new HistoricalUsrStorage(Directories.Common.Stg);
			historical.Init();
			Assert.True(historical.CheckIntegrity());
			storage.Import(historical.Enumerate());
			// The second import of the same list adds nothing, so the count stays at 1.
			storage.Import(historical.Enumerate());
			Assert.Equal(1, storage.Count);
			// Role 3 in the older list imports as Operator.
			Assert.Equal(UserRole.Operator, BeltatraUsr.GetUser("old").Role);

			// Only the role changes, the hash stays the same, and the check fails without a new
			// Init.
			File.WriteAllText(Path.Combine(root, "Stg", "usr", "usr.rec"), "<Table>" + string.Format(record.Replace("\"3\"", "\"4\""), hash) + "</Table>");
			Assert.False(historical.CheckIntegrity());
			BeltatraStg.Done(null);
		}
	}
}
