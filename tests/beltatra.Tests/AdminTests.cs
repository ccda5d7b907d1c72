/*
 * Tests AdminForm's user management in a fresh temporary root whose user storage holds only the
 * current user, as Administrator. OpenAsAdministrator must run in this order: reset and recreate
 * the storages, seed and init the user storage, hand it to BeltatraUsr, and only then open the
 * form. Each test calls BeltatraStg.Done when it ends.
 */
using System.IO;
using System.Linq;
using beltatra.Cfg.Helpers;
using beltatra.MELNEMEX;
using beltatra.Stg;
using beltatra.Stg.File;
using beltatra.Usr;
using obveza.Tools;
using obveza.Tools.UserStorage;
using Xunit;

namespace beltatra.Tests
{
	/// <summary>
	/// Directories.Root is static state shared by several test classes, so they all join one xUnit
	/// collection, whose tests never run in parallel.
	/// </summary>
	[Collection("Directories.Root")]
	public class AdminTests
	{
		static AdminForm OpenAsAdministrator()
		{
			// A random directory name gives each test an empty tree, so users added by earlier
			// tests cannot show up.
			Directories.Root = Path.Combine(Path.GetTempPath(), "btadm" + Path.GetRandomFileName());
			BeltatraStg.Done(null);
			BeltatraStg.Create(Path.GetDirectoryName(typeof(StorageFile).Assembly.Location));
			var storage = new UsrStorage(Directories.Common.Stg, BeltatraUsr.UserName);
			storage.Init();
			storage.Add(new UserInfo { UserName = BeltatraUsr.UserName, FullName = "Admin", Role = UserRole.Administrator });
			BeltatraUsr.Init(storage);
			return new AdminForm();
		}

		/// <summary>
		/// Returns the full name and role text of the row whose first column equals the user name,
		/// or null when no row matches; SingleOrDefault throws if two rows match.
		/// </summary>
		static string[] Row(AdminForm form, string user)
		{
			return form.lvUsers.Items.Cast<System.Windows.Forms.ListViewItem>().Where(i => i.Text == user)
				.Select(i => new[] { i.SubItems[1].Text, i.SubItems[2].Text }).SingleOrDefault();
		}

		[Fact]
		public void AddEditChangeRoleAndDeleteAUser()
		{
			using (AdminForm form = OpenAsAdministrator())
			{
				Assert.True(form.Add(new UserInfo { UserName = "oper1", FullName = "Operator One", Role = UserRole.Operator }));
				Assert.Equal(new[] { "Operator One", "Operator" }, Row(form, "oper1"));
				form.Edit(new UserInfo { UserName = "oper1", FullName = "Chief Operator", Role = UserRole.Operator });
				Assert.True(form.SetRole("oper1", UserRole.AuthorizedBeltatraJournalEditor));
				Assert.Equal(new[] { "Chief Operator", "Journal editor" }, Row(form, "oper1"));
				Assert.True(BeltatraUsr.CheckUsersIntegrity());
				Assert.True(form.Delete("oper1"));
				Assert.Null(Row(form, "oper1"));
				Assert.Null(BeltatraUsr.GetUser("oper1"));
			}
			BeltatraStg.Done(null);
		}

		[Fact]
		public void DuplicatesAndTheOwnAccountAreRefused()
		{
			using (AdminForm form = OpenAsAdministrator())
			{
				// Adding the own name in upper case must fail, so the duplicate check does not
				// depend on letter case.
				Assert.False(form.Add(new UserInfo { UserName = BeltatraUsr.UserName.ToUpper(), Role = UserRole.Operator }));
				Assert.False(form.SetRole(BeltatraUsr.UserName, UserRole.Operator));
				Assert.False(form.Delete(BeltatraUsr.UserName));
				Assert.Equal(new[] { "Admin", "Administrator" }, Row(form, BeltatraUsr.UserName));
				// After the three refused calls, the seeded administrator is still the only row.
				Assert.Single(form.lvUsers.Items);
			}
			BeltatraStg.Done(null);
		}
	}
}
