/*
 * Edits one directory change in an ED512 through two grids, counteragent UIS and sender rows, with
 * a strip whose type box both picks the type of new rows and sets what the picker form offers. The
 * constructor flattens each sender list of the change into rows tagged with their container type.
 * ChangeCOSDirDataInfo regroups the rows by type into the same object, so reading it replaces
 * those lists. CheckInput should pass before that read, since the getter takes cells as they are.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using beltatra.Common.Tools;
using beltatra.Oper.Properties;

using cos.Ufebs;
using obveza.Ufebs.Enums;

namespace beltatra.Oper
{
	/// <summary>
	/// One change of the service directory in an ED512: the counteragents, and the senders allowed
	/// per container type: ED503 and ED514 under an own BIC (OURSWIFTBIC, OURMXSWIFTBIC), ED504
	/// (TSLC), ED506 (ISO), ED509 (ISO transit), ED513 (ISO cross-border). A sender row holds the
	/// type, own BIC, UIS, BIC and the message types, comma-separated.
	/// </summary>
	public class ED512ModPart : UserControl
	{
		/// <summary>
		/// Column indexes of gridSenders, in the order Grid creates its columns; CheckInput's
		/// arrays use the same order.
		/// </summary>
		private const int TYPE = 0, OURBIC = 1, UIS = 2, BIC = 3, TYPES = 4;
		private static readonly DocTypes[] SenderTypes = { DocTypes.ED503, DocTypes.ED504, DocTypes.ED506, DocTypes.ED509, DocTypes.ED513, DocTypes.ED514 };
		/// <summary>
		/// Eight upper-case letters or digits, optionally three more: "ABCDEFGH" and "ABCDEFGHXXX"
		/// match, "ABCDEFGHX" does not.
		/// </summary>
		private static readonly Regex BicFormat = new Regex("^[A-Z0-9]{8}([A-Z0-9]{3})?$");

		private readonly ChangeCosDirDataInfo _info;
		private readonly DataGridView gridAgents = Grid(Resources.ed512ColUis);
		private readonly DataGridView gridSenders = Grid(Resources.ed512ColType, Resources.ed512ColOurBic, Resources.ed512ColUis, Resources.ed512ColBic, Resources.ed512ColTypes);
		private readonly ToolStripComboBox cbType = new ToolStripComboBox { DropDownStyle = ComboBoxStyle.DropDownList };

		/// <summary>
		/// A blank change for a new part, with the update mode set to "1".
		/// </summary>
		public ED512ModPart() : this(new ChangeCosDirDataInfo { DictionUpdateMode = "1" })
		{
		}

		public ED512ModPart(ChangeCosDirDataInfo info)
		{
			_info = info;
			var choose = new ToolStripButton(Resources.ed512ChooseSenders);
			choose.Click += (s, e) => ChooseSenders();
			// The items are the DocTypes values themselves, so ChooseSenders can cast SelectedItem
			// back to a DocTypes.
			cbType.Items.AddRange(SenderTypes.Cast<object>().ToArray());
			cbType.SelectedIndex = 0;
			var strip = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden };
			strip.Items.AddRange(new ToolStripItem[] { new ToolStripLabel(Resources.ed512SendersFor), cbType, choose });
			var agents = new GroupBox { Text = Resources.ed512Counteragents, Dock = DockStyle.Top, Height = 110 };
			agents.Controls.Add(gridAgents);
			gridSenders.Columns[TYPE].ReadOnly = true;
			// A row typed by the user takes its type from the strip's box, since the column is
			// read-only.
			gridSenders.DefaultValuesNeeded += (s, e) => e.Row.Cells[TYPE].Value = cbType.Text;
			// Docking goes in reverse of this order: the counteragent box docks topmost, the strip
			// below it, and the sender grid fills the rest.
			Controls.Add(gridSenders);
			Controls.Add(strip);
			Controls.Add(agents);

			foreach (var a in info.Counteragent)
				gridAgents.Rows.Add(a.UIS);
			foreach (var o in info.OURSWIFTBIC)
				foreach (var s in o.SenderSWIFTBIC)
					AddSender(DocTypes.ED503, o.SWIFTBIC, s.UIS, s.SWIFTBIC, s.SWIFTTypeList.Select(t => t.SWIFTTypeNo));
			foreach (var s in info.SenderTSLCUIS)
				AddSender(DocTypes.ED504, null, s.UIS, null, s.TSLCTypeList.Select(t => t.TSLCTypeNo));
			foreach (var s in info.SenderISOUIS)
				AddSender(DocTypes.ED506, null, s.UIS, s.SWIFTBIC, s.ISOTypeList.Select(t => t.ISOTypeNo));
			foreach (var s in info.SenderISOTSUIS)
				AddSender(DocTypes.ED509, null, s.UIS, s.SWIFTBIC, s.ISOTSTypeList.Select(t => t.ISOTypeNo));
			foreach (var s in info.SenderISOCTCCRUIS)
				AddSender(DocTypes.ED513, null, s.UIS, s.SWIFTBIC, s.ISOCTCCRTypeList.Select(t => t.ISOTypeNo));
			foreach (var o in info.OURMXSWIFTBIC)
				foreach (var s in o.MXSenderSWIFTBIC)
					AddSender(DocTypes.ED514, o.SWIFTBIC, s.UIS, s.SWIFTBIC, new[] { s.SwiftMxTypeList?.SWIFTMXTypeNo });
		}

		/// <summary>
		/// The change with the grids' rows written into it (the lists this control does not show
		/// are kept).
		/// </summary>
		public ChangeCosDirDataInfo ChangeCOSDirDataInfo
		{
			get
			{
				// Each read clears these lists and refills them from the grids, so reading twice
				// gives the same result.
				_info.Counteragent.Clear();
				_info.Counteragent.AddRange(Rows(gridAgents).Select(r => new Counteragent { UIS = r[0] }));
				_info.OURSWIFTBIC.Clear();
				// Rows are grouped by own BIC: two rows under "AAAABBCC" and one under "DDDDEEFF"
				// give two OurSwiftBic entries.
				foreach (var g in Senders(DocTypes.ED503).GroupBy(r => r[OURBIC]))
				{
					var our = new OurSwiftBic { SWIFTBIC = g.Key };
					foreach (var r in g)
					{
						var s = new SenderSwiftBic { UIS = r[UIS], SWIFTBIC = r[BIC] };
						s.SWIFTTypeList.AddRange(Types(r).Select(t => new SwiftTypeList { SWIFTTypeNo = t }));
						our.SenderSWIFTBIC.Add(s);
					}
					_info.OURSWIFTBIC.Add(our);
				}
				_info.SenderTSLCUIS.Clear();
				foreach (var r in Senders(DocTypes.ED504))
				{
					var s = new SenderTslcUis { UIS = r[UIS] };
					s.TSLCTypeList.AddRange(Types(r).Select(t => new TslcTypeList { TSLCTypeNo = t }));
					_info.SenderTSLCUIS.Add(s);
				}
				IsoSenders(_info.SenderISOUIS, DocTypes.ED506, s => s.ISOTypeList);
				IsoSenders(_info.SenderISOTSUIS, DocTypes.ED509, s => s.ISOTSTypeList);
				IsoSenders(_info.SenderISOCTCCRUIS, DocTypes.ED513, s => s.ISOCTCCRTypeList);
				_info.OURMXSWIFTBIC.Clear();
				foreach (var g in Senders(DocTypes.ED514).GroupBy(r => r[OURBIC]))
				{
					var our = new OurMxSwiftBic { SWIFTBIC = g.Key };
					our.MXSenderSWIFTBIC.AddRange(g.Select(r => new MxSenderSwiftbic
					{
						UIS = r[UIS],
						SWIFTBIC = r[BIC],
						SwiftMxTypeList = Types(r).Select(t => new SwiftMxTypeList { SWIFTMXTypeNo = t }).FirstOrDefault()
					}));
					_info.OURMXSWIFTBIC.Add(our);
				}
				return _info;
			}
		}

		/// <summary>
		/// Every UIS has 10 digits, a BIC 8 or 11 characters (own BIC for ED503 and ED514 only, no
		/// BIC for ED504), an ED514 sender at most one type. The first wrong cell is selected and
		/// marked with the error.
		/// </summary>
		public bool CheckInput()
		{
			// The sender grid is checked only if the counteragents pass. Each array holds one flag
			// per column, so the position of the first false is the column to mark.
			return Check(gridAgents, r => new[] { SoapAddress.IsCorrectlyFormattedUIC(r[0]) })
				&& Check(gridSenders, r =>
				{
					bool own = r[TYPE] == "ED503" || r[TYPE] == "ED514";
					return new[]
					{
						SenderTypes.Any(t => t.ToString() == r[TYPE]),
						own ? IsBic(r[OURBIC]) : r[OURBIC] == null,
						SoapAddress.IsCorrectlyFormattedUIC(r[UIS]),
						r[TYPE] == "ED504" ? r[BIC] == null : IsBic(r[BIC]),
						r[TYPE] != "ED514" || Types(r).Count() <= 1
					};
				});
		}

		private static bool IsBic(string value)
		{
			return value != null && BicFormat.IsMatch(value);
		}

		private static bool Check(DataGridView grid, Func<string[], bool[]> valid)
		{
			// Old marks are cleared first so only the current failure shows.
			foreach (DataGridViewRow row in grid.Rows)
			{
				foreach (DataGridViewCell cell in row.Cells)
					cell.ErrorText = string.Empty;
			}
			foreach (DataGridViewRow row in grid.Rows)
			{
				if (row.IsNewRow)
					continue;
				// For example, a sender row with a 9-digit UIS gives false at index 2, which marks
				// the UIS cell.
				int col = Array.IndexOf(valid(Values(row)), false);
				if (col >= 0)
				{
					grid.CurrentCell = row.Cells[col];
					// Row numbers in the message count from 1.
					row.Cells[col].ErrorText = string.Format(Resources.ed512errCell, row.Index + 1, grid.Columns[col].HeaderText);
					return false;
				}
			}
			return true;
		}

		private void AddSender(DocTypes type, string ourBic, string uis, string bic, IEnumerable<string> types)
		{
			gridSenders.Rows.Add(type.ToString(), ourBic, uis, bic, string.Join(",", types));
		}

		/// <summary>
		/// T must have a parameterless constructor so that one method can build each of the ISO
		/// sender kinds.
		/// </summary>
		private void IsoSenders<T>(List<T> list, DocTypes type, Func<T, List<IsoTypeList>> typeList) where T : ASenderIsoUis, new()
		{
			list.Clear();
			foreach (var r in Senders(type))
			{
				var s = new T { UIS = r[UIS], SWIFTBIC = r[BIC] };
				typeList(s).AddRange(Types(r).Select(t => new IsoTypeList { ISOTypeNo = t }));
				list.Add(s);
			}
		}

		/// <summary>The cells as trimmed text, null for an empty cell.</summary>
		private static string[] Values(DataGridViewRow row)
		{
			// Whitespace-only text counts as empty: "  " becomes null and " AB " becomes "AB".
			return row.Cells.Cast<DataGridViewCell>()
				.Select(c => string.IsNullOrWhiteSpace(c.Value as string) ? null : ((string)c.Value).Trim()).ToArray();
		}

		private static IEnumerable<string[]> Rows(DataGridView grid)
		{
			// The grid's empty row for new input is left out.
			return grid.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow).Select(Values);
		}

		private IEnumerable<string[]> Senders(DocTypes type)
		{
			// Matched by the DocTypes name, which is what AddSender and the strip's box write into
			// the column.
			return Rows(gridSenders).Where(r => r[TYPE] == type.ToString());
		}

		private static IEnumerable<string> Types(string[] row)
		{
			// A cell of " 101 , 202" gives "101" and "202"; an empty cell gives no types.
			return (row[TYPES] ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(t => t.Trim());
		}

		private static DataGridView Grid(params string[] headers)
		{
			var grid = new DataGridView { Dock = DockStyle.Fill, RowHeadersWidth = 24, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };
			foreach (string header in headers)
				grid.Columns.Add(header, header);
			return grid;
		}

		private void ChooseSenders()
		{
			// Opened at the grid's top-left corner on screen, without blocking, and owned by this
			// control's form.
			var form = new Ed512SenderForEd5xxForm(gridSenders.PointToScreen(Point.Empty));
			// The type is taken at the click, so changing the box later does not change what the
			// open picker adds.
			form.setDataConnector(new SenderConnector(this, (DocTypes)cbType.SelectedItem));
			form.Show(FindForm());
		}

		/// <summary>
		/// Offers the directory's participants ("UIS - BIC") not yet senders of the type and adds
		/// the chosen ones as sender rows.
		/// </summary>
		private class SenderConnector : AED512GridConnector
		{
			private readonly ED512ModPart _part;
			private readonly DocTypes _type;

			public SenderConnector(ED512ModPart part, DocTypes type)
			{
				_part = part;
				_type = type;
			}

			public override string[] getDropDownListItems(string regexFilter)
			{
				// A fresh copy of the current rows on each call, so senders just added drop out of
				// the offer.
				var rows = _part.Senders(_type).ToList();
				// An ED504 row has no BIC, so it excludes a participant by UIS alone; the other
				// types exclude by UIS and BIC together. An empty filter matches every item.
				return SwiftBic.Instance.itemsSWIFT
					.Where(p => !rows.Any(r => r[UIS] == p.Value.UIS && (_type == DocTypes.ED504 || r[BIC] == p.Key)))
					.Select(p => p.Value.UIS + " - " + p.Key)
					.Where(i => Regex.IsMatch(i, regexFilter)).OrderBy(i => i).ToArray();
			}

			public override void selectUIS(string item)
			{
				// An item without " - ", or any ED504 item, gets no BIC; the own BIC and types are
				// left for the user to fill.
				string[] parts = item.Split(new[] { " - " }, StringSplitOptions.None);
				_part.AddSender(_type, null, parts[0], _type == DocTypes.ED504 || parts.Length < 2 ? null : parts[1], new string[0]);
			}
		}
	}
}
