// Stand-in for System.DirectoryServices.AccountManagement (Mono has none): the members beltatraSetup
// calls, over the local groups of this Linux machine (/etc/group; Save runs groupadd, which needs
// root). Linux groups carry no description, so Description is not stored.
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace System.DirectoryServices.AccountManagement
{
	public enum ContextType { Machine }

	public class PrincipalContext : IDisposable
	{
		public PrincipalContext(ContextType contextType, string name, string userName, string password)
		{
			// Unlike the real PrincipalContext, which can address another computer by name, this
			// stub throws for any name but the local machine's.
			if (!string.Equals(name, Environment.MachineName, StringComparison.OrdinalIgnoreCase))
				throw new NotSupportedException("Only the local machine's accounts are served: " + name);
		}

		public void Dispose()
		{
		}
	}

	public abstract class Principal : IDisposable
	{
		public string Name { get; set; }
		public string SamAccountName { get; set; }
		public string Description { get; set; }

		public abstract void Save();

		public void Dispose()
		{
		}
	}

	public class GroupPrincipal : Principal
	{
		public GroupPrincipal(PrincipalContext context)
		{
		}

		public override void Save()
		{
			Process groupadd = Process.Start(new ProcessStartInfo("groupadd", SamAccountName ?? Name) { UseShellExecute = false });
			groupadd.WaitForExit();
			if (groupadd.ExitCode != 0)
				throw new InvalidOperationException("groupadd " + (SamAccountName ?? Name) + " failed with exit code " + groupadd.ExitCode);
		}
	}

	public class PrincipalSearcher : IDisposable
	{
		private readonly Principal _queryFilter;

		public PrincipalSearcher(Principal queryFilter)
		{
			_queryFilter = queryFilter;
		}

		public PrincipalSearchResult<Principal> FindAll()
		{
			if (!(_queryFilter is GroupPrincipal))
				throw new NotSupportedException("Only groups are served.");
			// Every group in /etc/group is returned whatever the filter sets, while the real
			// searcher returns only matching principals.
			return new PrincipalSearchResult<Principal>(File.ReadAllLines("/etc/group")
				.Select(l => (Principal)new GroupPrincipal(null) { Name = l.Split(':')[0] }).ToList());
		}

		public void Dispose()
		{
		}
	}

	public class PrincipalSearchResult<T> : IEnumerable<T>, IDisposable
	{
		private readonly List<T> _items;

		internal PrincipalSearchResult(List<T> items)
		{
			_items = items;
		}

		public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();

		public void Dispose()
		{
		}
	}
}
