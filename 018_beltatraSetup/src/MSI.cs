/*
 * Reads installed-product data from the Windows Installer through msi.dll. GetProgramms lists
 * every product code on the machine, and GetInfo fills a ProgrammInfo for each code. FindByName
 * keeps the products whose name starts with a given prefix and returns their codes in a parallel
 * list. GetTargetPath lists every component on the machine, asks each one for its path under one
 * product, and returns the first path that contains a file name. Buffers are byte arrays decoded
 * with Encoding.Default, with trailing NULs, line breaks and spaces trimmed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using _beltatraSetup.Properties;

namespace _beltatraSetup
{
	class MSI
	{
		/// <summary>
		/// Win32 result codes that the imported Msi functions return.
		/// </summary>
		enum ErrorCodes : uint
		{
			ERROR_SUCCESS = 0,
			ERROR_NOT_ENOUGH_MEMORY = 8,
			ERROR_INVALID_PARAMETER = 87,
			ERROR_MORE_DATA = 234,
			ERROR_NO_MORE_ITEMS = 259,
			ERROR_UNKNOWN_PRODUCT = 1605,
			ERROR_UNKNOWN_PROPERTY = 1608,
			ERROR_BAD_CONFIGURATION = 1610
		};

		[DllImport("msi.dll")]
		private static extern ErrorCodes MsiEnumProducts(int index, byte[] productCode);

		[DllImport("msi.dll")]
		private static extern ErrorCodes MsiGetProductInfo(string szProduct, string szProperty, byte[] lpValueBuf, ref int pcchValueBuf);

		[DllImport("msi.dll")]
		static extern uint MsiGetComponentPath(string szProduct, string szComponent, byte[] lpPathBuf, ref UInt32 pcchBuf);

		[DllImport("msi.dll")]
		private static extern ErrorCodes MsiEnumComponents(int iComponentIndex, byte[] lpComponentBuf);

		/// <summary>
		/// Получить путь к исполняемому файлу.
		/// Используется для поиска последней установки Приёмо-сдачи СПФС по коду продукта.
		/// </summary>
		/// <param name="ProductCode">Код продукта</param>
		/// <param name="filename">Исполняемый файл</param>
		/// <returns>Возвращает путь</returns>
		public static string GetTargetPath(string ProductCode, string filename)
		{
			// Failures inside the try are shown in a message box and yield null.
			// findLastInstallation treats null the same as no match.
			int i = 0;
			ErrorCodes result = ErrorCodes.ERROR_SUCCESS;

			UInt32 size = 256;
			// 257 bytes are allocated, but only the first 256 are decoded or cleared.
			byte[] bufComponent = new byte[size + 1];

			try
			{
				List<string> lst = new List<string>();

				// The loop stops when MsiEnumComponents reports ERROR_NO_MORE_ITEMS. Any other
				// non-success code throws and reaches the catch.
				while (result != ErrorCodes.ERROR_NO_MORE_ITEMS || result == ErrorCodes.ERROR_SUCCESS)
				{
					result = MsiEnumComponents(i, bufComponent);
					if (result == ErrorCodes.ERROR_SUCCESS)
					{
						if (bufComponent != null && bufComponent.Length > 0)
							lst.Add(Encoding.Default.GetString(bufComponent, 0, (int)size).TrimEnd(new char[] { '\0', '\r', '\n', ' ' }));
					}
					else
						if (result != ErrorCodes.ERROR_NO_MORE_ITEMS)
						throw new ApplicationException(string.Format(Resources.beltatraSetupMsiEnumComponentsError, result.ToString()));

					i++;
					// The buffer is cleared for each index, so a shorter code leaves no bytes from
					// the previous one.
					size = 256;
					Array.Clear(bufComponent, 0, (int)size);
				}

				foreach (string s in lst)
				{
					// size is passed by reference and overwritten with the path length, so it is
					// reset to the buffer size before every call.
					size = 256;
					Array.Clear(bufComponent, 0, (int)size);
					uint a = MsiGetComponentPath(ProductCode, s, bufComponent, ref size);
					// Only a return value of 3 is examined; every other result skips the
					// component.
					if (a == 3)
						if (bufComponent != null && bufComponent.Length > 0)
						{
							string retval = Encoding.Default.GetString(bufComponent, 0, (int)size).TrimEnd(new char[] { '\0', '\r', '\n', ' ' });

							// The match ignores case and must start after the first character. For
							// example, C:\Beltatra\bin\app.exe matches app.exe at a later index.
							if (retval != null && retval.Length > 0 && retval.IndexOf(filename, StringComparison.InvariantCultureIgnoreCase) > 0)
								return retval;
						}
				}
			}
			catch (Exception e)
			{
				MessageBox.Show(e.ToString());
			}

			return null;
		}

		/// <summary>
		/// Поиск всех установок по имени программы.
		/// </summary>
		/// <param name="productname">Имя программы</param>
		/// <param name="product_codes">Коды программы</param>
		/// <returns>Возвращает список установленных программ</returns>
		public static List<ProgrammInfo> FindByName(string productname, ref List<string> product_codes)
		{
			// Every product on the machine is queried in full, even ones whose name does not
			// match.
			List<MSI.ProgrammInfo> info = new List<ProgrammInfo>();

			List<string> prod_list = GetProgramms();
			product_codes = new List<string>();
			foreach (string s in prod_list)
			{
				ProgrammInfo pi = GetInfo(s);

				// StartsWith(string) is case-sensitive and culture-sensitive.
				if (pi.INSTALLPROPERTY_PRODUCTNAME.StartsWith(productname))
				{
					info.Add(pi);
					product_codes.Add(s);
				}

			}
			return info;
		}

		/// <summary>
		/// Each field's value is an installer property name, and its field name matches a field in
		/// ProgrammInfo. GetInfo pairs the two classes through reflection.
		/// </summary>
		private class PropProductInfo
		{
			public string INSTALLPROPERTY_INSTALLEDPRODUCTNAME = "InstalledProductName";
			public string INSTALLPROPERTY_VERSIONSTRING = "VersionString";
			public string INSTALLPROPERTY_HELPLINK = "HelpLink";
			public string INSTALLPROPERTY_HELPTELEPHONE = "HelpTelephone";
			public string INSTALLPROPERTY_INSTALLLOCATION = "InstallLocation";
			public string INSTALLPROPERTY_INSTALLSOURCE = "InstallSource";
			public string INSTALLPROPERTY_INSTALLDATE = "InstallDate";
			public string INSTALLPROPERTY_PUBLISHER = "Publisher";
			public string INSTALLPROPERTY_LOCALPACKAGE = "LocalPackage";
			public string INSTALLPROPERTY_URLINFOABOUT = "URLInfoAbout";
			public string INSTALLPROPERTY_URLUPDATEINFO = "URLUpdateInfo";
			public string INSTALLPROPERTY_VERSIONMINOR = "VersionMinor";
			public string INSTALLPROPERTY_VERSIONMAJOR = "VersionMajor";
			public string INSTALLPROPERTY_PRODUCTID = "ProductID";
			public string INSTALLPROPERTY_REGCOMPANY = "RegCompany";
			public string INSTALLPROPERTY_REGOWNER = "RegOwner";
			public string INSTALLPROPERTY_INSTALLEDLANGUAGE = "InstalledLanguage";
			public string INSTALLPROPERTY_PATCHTYPE = "PatchType";
			public string INSTALLPROPERTY_LUAENABLED = "LUAEnabled";
			public string INSTALLPROPERTY_DISPLAYNAME = "DisplayName";
			public string INSTALLPROPERTY_MOREINFOURL = "MoreInfoURL";
			public string INSTALLPROPERTY_LASTUSEDSOURCE = "LastUsedSource";
			public string INSTALLPROPERTY_LASTUSEDTYPE = "LastUsedType";
			public string INSTALLPROPERTY_MEDIAPACKAGEPATH = "MediaPackagePath";
			public string INSTALLPROPERTY_DISKPROMPT = "DiskPrompt";
			public string INSTALLPROPERTY_PRODUCTNAME = "ProductName";
		}

		/// <summary>
		/// Класс, где храняттся свойства информации.
		/// </summary>
		public class ProgrammInfo
		{
			/// <summary>
			/// A field keeps its initial value when the query for its property does not succeed.
			/// </summary>
			public string INSTALLPROPERTY_INSTALLEDPRODUCTNAME = string.Empty;
			public string INSTALLPROPERTY_VERSIONSTRING = string.Empty;
			public string INSTALLPROPERTY_HELPLINK = string.Empty;
			public string INSTALLPROPERTY_HELPTELEPHONE = string.Empty;
			public string INSTALLPROPERTY_INSTALLLOCATION = string.Empty;
			public string INSTALLPROPERTY_INSTALLSOURCE = string.Empty;
			public string INSTALLPROPERTY_INSTALLDATE = string.Empty;
			public string INSTALLPROPERTY_PUBLISHER = string.Empty;
			public string INSTALLPROPERTY_LOCALPACKAGE = string.Empty;
			public string INSTALLPROPERTY_URLINFOABOUT = string.Empty;
			public string INSTALLPROPERTY_URLUPDATEINFO = string.Empty;
			public string INSTALLPROPERTY_VERSIONMINOR = string.Empty;
			public string INSTALLPROPERTY_VERSIONMAJOR = string.Empty;
			public string INSTALLPROPERTY_PRODUCTID = string.Empty;
			public string INSTALLPROPERTY_REGCOMPANY = string.Empty;
			public string INSTALLPROPERTY_REGOWNER = string.Empty;
			public string INSTALLPROPERTY_INSTALLEDLANGUAGE = "InstalledLanguage";
			public string INSTALLPROPERTY_PATCHTYPE = "PatchType";
			public string INSTALLPROPERTY_LUAENABLED = "LUAEnabled";
			public string INSTALLPROPERTY_DISPLAYNAME = "DisplayName";
			public string INSTALLPROPERTY_MOREINFOURL = "MoreInfoURL";
			public string INSTALLPROPERTY_LASTUSEDSOURCE = "LastUsedSource";
			public string INSTALLPROPERTY_LASTUSEDTYPE = "LastUsedType";
			public string INSTALLPROPERTY_MEDIAPACKAGEPATH = "MediaPackagePath";
			public string INSTALLPROPERTY_DISKPROMPT = "DiskPrompt";
			public string INSTALLPROPERTY_PRODUCTNAME = "ProductName";
		}

		/// <summary>
		/// Получить все установленные программы.
		/// </summary>
		/// <returns>Возвращает коды установленных программ</returns>
		private static List<string> GetProgramms()
		{
			List<string> ProgrammList = new List<string>();
			int i = 0;
			ErrorCodes result = ErrorCodes.ERROR_SUCCESS;

			while (result == ErrorCodes.ERROR_SUCCESS)
			{
				// 39 bytes hold a 38-character product code GUID and its terminating NUL. A new
				// buffer is used for each index.
				byte[] bufProduct = new byte[39];
				// The loop ends at the first non-success result, whether ERROR_NO_MORE_ITEMS or an
				// error; codes gathered so far are returned.
				result = MsiEnumProducts(i++, bufProduct);

				if (result == ErrorCodes.ERROR_SUCCESS)
				{
					string guidUpd = Encoding.Default.GetString(bufProduct);
					ProgrammList.Add(guidUpd.TrimEnd(new char[] { '\0', '\r', '\n', ' ' }));
				}
			}

			return ProgrammList;
		}

		/// <summary>
		/// Получить информацию об установке
		/// </summary>
		/// <param name="code">Код установки</param>
		/// <returns>Класс с информацией</returns>
		private static ProgrammInfo GetInfo(string code)
		{
			PropProductInfo inst_prop = new PropProductInfo();
			ProgrammInfo pri = new ProgrammInfo();
			Type tInstPrlop = typeof(PropProductInfo);
			Type tProgInfo = typeof(ProgrammInfo);

			// Lists the public fields of PropProductInfo and queries each one's property for the
			// product code.
			System.Reflection.FieldInfo[] fieldInfo = tInstPrlop.GetFields();

			foreach (System.Reflection.FieldInfo fi in fieldInfo)
			{
				string name = fi.Name;
				string value = (string)fi.GetValue(inst_prop);

				// bufsize is sent as the buffer capacity and comes back as the value's length,
				// which limits the bytes decoded below.
				int bufsize = 1024;
				byte[] str = new byte[bufsize];
				ErrorCodes result = MsiGetProductInfo(code, value, str, ref bufsize);
				if (result == ErrorCodes.ERROR_SUCCESS)
				{
					System.Reflection.FieldInfo myFieldInfo = tProgInfo.GetField(name);

					// A property whose field name is not found in ProgrammInfo is skipped.
					if (myFieldInfo != null)
						myFieldInfo.SetValue(pri, Encoding.Default.GetString(str, 0, bufsize).TrimEnd(new char[] { '\0', '\r', '\n', ' ' }));
				}
			}
			return pri;
		}
	}
}
