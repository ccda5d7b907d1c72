using System;
using System.Collections.Generic;

namespace obveza.Crypto
{
	/// <summary>Reads a (credential) property when asked.</summary>
	public class GetPropertyWrapper
	{
		private readonly Func<string> _get;

		public GetPropertyWrapper(Func<string> get)
		{
			_get = get;
		}

		public string Get => _get();
	}

	/// <summary>Reads and writes a stored credential property of a configuration.</summary>
	public class PropertyWrapper : GetPropertyWrapper
	{
		private readonly Action<string> _set;

		public PropertyWrapper(Func<string> get, Action<string> set) : base(get)
		{
			_set = set;
		}

		public void Set(string value)
		{
			_set(value);
		}
	}

	/// <summary>The stored credential properties of a configuration.</summary>
	public class PropertyWrapperCollection : List<PropertyWrapper>
	{
	}
}
