using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace beltatra.Oper
{
    public partial class Ed512SenderForEd5xxForm : Form
    {
        readonly Point FormLocation;

        /// <summary>
        /// It starts empty, so the first list shows "Any".
        /// </summary>
        private SenderFormItemsFilter LastItemsFilter = new SenderFormItemsFilter();

        private AED512GridConnector GridConnector;

        // Регулярные выражения для ограничения ручного ввода в текстбоксы
        // представляют собой проверку: строка не должна содержать НЕ указанные в регулярном выражении символы
        // =======================================================================
        private const string inputPatternUIS = @"^[0-9]*$";

        private const string inputPatternSWIFTBIC = @"^[0-9A-Z]*$";

        // Ограничения по длине
        // ======================================================================
        /// <summary>
        /// Макс. длина УИС в 512 форме
        /// </summary>
        private const int UIC_MAXLENGTH = 10;
        /// <summary>
        /// Мин. длина SWIFT BIC
        /// </summary>
        private const int SWIFTBIC_MINLENGTH = 8;
        /// <summary>
        /// Макс. длина SWIFT BIC
        /// </summary>
        private const int SWIFTBIC_MAXLENGTH = 11;

        public Ed512SenderForEd5xxForm(System.Drawing.Point new_location)
        {
            FormLocation = new_location;

            InitializeComponent();

            // The list sits below the tool strip with 8-pixel margins.
            int top = toolStrip1.Height + 3; // 3 пиксела - выравнивание
            lbxSenders.Location = new System.Drawing.Point(8, top);
            lbxSenders.Size = new System.Drawing.Size(this.ClientSize.Width - lbxSenders.Left - 8, this.ClientSize.Height - top - 8);
        }

        private void ED512SenderED506Form_Load(object sender, EventArgs e)
        {
            this.Location = FormLocation;
        }

        private void setItems(string[] items)
        {
            lbxSenders.Items.Clear();

            // "Any" is offered only when neither field filters the list.
            if (LastItemsFilter.Empty)
            {
                lbxSenders.Items.Add(Properties.Resources.operAny);
            }

            lbxSenders.Items.AddRange(items);
        }

        /// <summary>
        /// Назначает датаконнектор от Грида
        /// </summary>
        /// <param name="grid_connector"></param>
        internal void setDataConnector(AED512GridConnector grid_connector)
        {
            GridConnector = grid_connector;

            string[] items = GridConnector.getDropDownListItems();
            setItems(items);
        }

        // Обработка событий формы:

        private void tstbUis_TextChanged(object sender, EventArgs e)
        {
            SenderFormItemsFilter new_filter = new SenderFormItemsFilter(tstbUis.Text, tstbSwiftBic.Text);

            // Rejected input or an unchanged filter restores the last accepted text. That
            // assignment raises TextChanged again, but the restored text equals LastItemsFilter,
            // so the else branch only reassigns the same text and the loop ends.
            if (Regex.IsMatch(tstbUis.Text, inputPatternUIS) && !new_filter.isEqual(LastItemsFilter))
            {
                LastItemsFilter = new_filter;

                string[] items = GridConnector.getDropDownListItems(new_filter.ToString());
                setItems(items);
            }
            else
            {
                tstbUis.Text = LastItemsFilter.Uis;
                tstbUis.SelectionStart = tstbUis.Text.Length;
            }
        }

        private void tstbSwiftBic_TextChanged(object sender, EventArgs e)
        {
            SenderFormItemsFilter new_filter = new SenderFormItemsFilter(tstbUis.Text, tstbSwiftBic.Text);

            // The check runs on the upper-cased value, so lowercase letters are accepted and then
            // written back in upper case.
            if (Regex.IsMatch(new_filter.SwiftBic, inputPatternSWIFTBIC) && !new_filter.isEqual(LastItemsFilter))
            {
                LastItemsFilter = new_filter;

                string[] items = GridConnector.getDropDownListItems(new_filter.ToString());
                setItems(items);

                // Для корректного перевода введённого текста в верхний регистр:
                tstbSwiftBic.Text = new_filter.SwiftBic;
            }
            else
            {
                tstbSwiftBic.Text = LastItemsFilter.SwiftBic;
                tstbSwiftBic.SelectionStart = tstbSwiftBic.Text.Length;
            }
        }

        private void lbxSenders_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Removing the selected item below raises this event again with no selection, so the
            // null check must stay.
            if (lbxSenders.SelectedItem != null)
            {
                string item = (string)lbxSenders.SelectedItem;

                if (item == Properties.Resources.operAny)
                {
                    GridConnector.selectAll();
                    this.Close();
                }
                else
                {
                    GridConnector.selectUIS(item);
                    // The chosen sender leaves the list so it cannot be added twice.
                    lbxSenders.Items.Remove(item);   // Удалить позицию из списка
                }
            }
        }

        private void tstbUis_KeyDown(object sender, KeyEventArgs e)
        {
            // The designer wires both text boxes to this handler, so Enter in either field adds
            // the entry.
            if (e.KeyCode == Keys.Return)
            {
                addNewUic();
            }
        }

        private void tsbAdd_Click(object sender, EventArgs e)
        {
            addNewUic();
        }

        private void addNewUic()
        {
            // The code must be exactly 10 digits. The BIC is either empty or 8 to 11 characters.
            if (tstbUis.Text.Length == UIC_MAXLENGTH && ((tstbSwiftBic.Text.Length >= SWIFTBIC_MINLENGTH
                    && tstbSwiftBic.Text.Length <= SWIFTBIC_MAXLENGTH)
                || (tstbSwiftBic.Text.Length == 0)))
            {
                // This reads LastItemsFilter, which the TextChanged handlers keep equal to the
                // field contents. Because the length check rules out an empty code, the value is
                // never null here. Example: "1234567890" and "ABCDEFGH" give "1234567890 -
                // ABCDEFGH".
                string newItem = LastItemsFilter.ToStringAsItem();
                GridConnector.selectUIS(newItem);

                // Each clear raises TextChanged. Once both fields are empty the filter is empty,
                // and the list is reloaded with "Any" at the top.
                tstbSwiftBic.Text = String.Empty;
                tstbUis.Text = String.Empty;
            }
        }

        private void ED512SenderED506Form_Deactivate(object sender, EventArgs e)
        {
            // Closing on deactivation makes the form act as a pop-up, so clicking elsewhere
            // dismisses it.
            this.Close();
        }

        private void toolStrip1_SizeChanged(object sender, EventArgs e)
        {
            tstbUis.TextBox.Width = tstbUis.Width - UIC_MAXLENGTH;
            tstbSwiftBic.TextBox.Width = tstbSwiftBic.Width - UIC_MAXLENGTH;
        }
    }

    /// <summary>
    /// Фильтр для дропдауна формы отправителей
    /// Нулевая строка - фильтр выключен: весь список
    /// Рег-выражение - фильтр включен: соответствующий список, см. ToString()
    /// </summary>
    class SenderFormItemsFilter
    {
        /// <summary>
        /// УИС, вписанный в поле, для которого должно строиться дропдаун-меню
        /// </summary>
        public string Uis { get; private set; }

        public string SwiftBic { get; private set; }

        /// <summary>
        /// Фильтр пуст тогда и только тогда, когда в обеих его полях
        /// одновременно содержится пустая строка
        /// </summary>
        public bool Empty { get { return Uis.Length == 0 && SwiftBic.Length == 0; } }

        public SenderFormItemsFilter()
        {
            Uis = "";

            SwiftBic = "";
        }

        public SenderFormItemsFilter(string uis, string swiftbic)
        {
            Uis = uis;
            SwiftBic = swiftbic.ToUpper();
        }

        /// <summary>
        /// Представляет в виде регулярного выражения
        /// подлежащего для подстановки в запрос к БД
        /// конкретного значения фильтра: пояса УИС и БИК
        /// </summary>
        public override string ToString()
        {
            if (Uis.Length > 0)
            {
                // Example: code "123" and BIC "AB" give "^123[0-9]* - AB". Without a code the
                // pattern is "^[0-9]* - AB".
                return "^" + Uis + "[0-9]*" + (SwiftBic.Length > 0 ? " - " + SwiftBic : "");
            }
            else
            {
                return "^[0-9]*" + (SwiftBic.Length > 0 ? " - " + SwiftBic : "");
            }
        }

        /// <summary>
        /// Представляет конкретное заранее известное значение УИС и БИК корреспондента
        /// как элемент списка дропдауна
        /// </summary>
        public string ToStringAsItem()
        {
            if (Uis.Length > 0)
            {
                return Uis + (SwiftBic.Length > 0 ? " - " + SwiftBic : "");
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Равенство по полям
        /// </summary>
        /// <param name="other_filter"></param>
        /// <returns></returns>
        public bool isEqual(SenderFormItemsFilter other_filter)
        {
            return other_filter.Uis == this.Uis && other_filter.SwiftBic == this.SwiftBic;
        }
    }

}
