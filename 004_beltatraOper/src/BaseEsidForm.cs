/*
 * Base dialog for editing one electronic document (Esid). A subclass calls Initial, which goes
 * through the Document setter. That setter either creates a document with CreateEsid and gives it
 * a registration number, or keeps the instance passed in. It then calls SetFields to fill the
 * controls and builds the caption. When OK is pressed, CheckInput, GetFields and ValidateEd run in
 * that order, and the dialog closes with OK only if none of them fails. Form bounds and grid
 * column widths are saved to per-user options on close and restored on load, keyed by the form's
 * Name. Helpers move focus on Enter, force uppercase input, clear error marks and copy a UIS found
 * by BIC.
 */
namespace beltatra.Oper
{
    using Common.Tools;
    using Common.UI;
    using obveza.Tools;
    using obveza.Ufebs;
    using obveza.Ufebs.Enums;
    using Properties;
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;

    using beltatra.Common;
    using beltatra.Common.Tools.XmlValidation;
    using beltatra.Usr;

    /// <summary>
    /// Базовая форма документа
    /// </summary>
    public class BaseEsidForm : GradientDialog
    {
        /// <summary>
        /// Designer container, disposed in Dispose when disposing is true.
        /// </summary>
        private Container components;

        /// <summary>
        /// The document being edited. Only the Document setter (through CreateEsid or CopyED) and
        /// CreateEsid overrides assign it, and subclasses read it in SetFields and GetFields.
        /// </summary>
        protected Esid ed;
        /// <summary>
        /// True when Initial got null, so a new document was created instead of an existing one
        /// being opened.
        /// </summary>
        protected bool IsCreated;

        protected const Int32 amsValid = 512+1;
        protected const Int32 amsNotEmpty = 1024+2;
        protected const Int32 amsFullInput = 2048+4;

        /// <summary>
        ///  Освободить все используемые ресурсы.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary> 
        /// Обязательный метод для поддержки конструктора - не изменяйте 
        /// содержимое данного метода при помощи редактора кода.
        /// </summary>
        protected virtual void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BaseEsidForm));
            ((System.Windows.Forms.Control)panelTop).SuspendLayout();
            ((System.Windows.Forms.Control)panelBottom).SuspendLayout();
            SuspendLayout();
            // 
            // panelTop
            // 
            resources.ApplyResources(panelTop, "panelTop");
            // 
            // panelBottom
            // 
            resources.ApplyResources(panelBottom, "panelBottom");
            // 
            // btnOk
            // 
            resources.ApplyResources(btnOk, "btnOk");
            // 
            // btnClose
            // 
            resources.ApplyResources(btnClose, "btnClose");
            // 
            // btnCancel
            // 
            resources.ApplyResources(btnCancel, "btnCancel");
            AcceptButtonText = Resources.operSave;
            AcceptButtonVisible = true;
            resources.ApplyResources(this, "$this");
            CancelButtonText = Resources.operCancel;
            Name = "BaseEsidForm";
            ((System.Windows.Forms.Control)panelTop).ResumeLayout(false);
            ((System.Windows.Forms.Control)panelBottom).ResumeLayout(false);
            ResumeLayout(false);
            AcceptButtonClick += new EventHandler(buttonOK_Click);
            KeyDown += new KeyEventHandler(BaseForm_KeyDown);
            KeyPress += new KeyPressEventHandler(BaseForm_KeyPress);
        }

        #endregion

        /// <summary>
        /// Конструктор
        /// </summary>
        public BaseEsidForm()
        {
            InitializeComponent();

            Load += new EventHandler(BaseEsidForm_Load);
            FormClosing += new FormClosingEventHandler(BaseEsidForm_FormClosing);

            // Runs after the Load and FormClosing handlers are attached and after the designer
            // settings, so AssignCancelButton is set last.
            CreateControls();

            panelTop.WrapText = true;
        }

        private void BaseEsidForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Bounds are saved while the form is closing; StoreOptions itself skips the minimized
            // and maximized states.
            StoreOptions();
            AutoScaleMode = AutoScaleMode.Font;
        }

        private void BaseEsidForm_Load(object sender, EventArgs e)
        {
            // Restores the saved bounds before the form is shown, then drops any wait cursor left
            // from opening it.
            ApplyOptions();
            Cursor.Current = Cursors.Default;
        }

        #region Options
        /// <summary>
        /// Saves each column width in column order, under the grid name plus "_GridSize", in the
        /// section named after the form. Every exception is swallowed, so a storage failure does
        /// not reach the caller.
        /// </summary>
        public void StoreGridColumsWidth(DataGridView dgw)
        {
            if (DesignMode)
            {
                return;
            }
            try
            {
                int[] sizes = new int[dgw.Columns.Count];
                for (int i = 0; i < dgw.Columns.Count; i++)
                {
                    sizes[i] = dgw.Columns[i].Width;
                }
                BeltatraUsr.Options.Set(Name, dgw.Name + "_GridSize", UserOptions.MergeParamString(sizes));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Restores widths saved by StoreGridColumsWidth by position. With three stored values and
        /// a two-column grid only the first two are applied; with fewer values than columns the
        /// remaining columns keep their width. Errors are swallowed.
        /// </summary>
        public void ApplyGridColumsWidth(DataGridView dgw)
        {
            if (DesignMode)
            {
                return;
            }
            try
            {
                string sizes = BeltatraUsr.Options.Get(Name, dgw.Name + "_GridSize");
                if (!String.IsNullOrEmpty(sizes))
                {
                    int[] sizesArr = UserOptions.ParseParamString(sizes);
                    for (int i = 0; i < sizesArr.Length; i++)
                    {
                        if (i < dgw.Columns.Count)
                        {
                            dgw.Columns[i].Width = sizesArr[i];
                        }
                    }
                }
            }
            catch
            {
            }
        }

        private void StoreOptions()
        {
            if (DesignMode)
            {
                return;
            }

            // Only normal-state bounds are saved, so closing while maximized or minimized keeps
            // the last restorable size.
            if ((WindowState != FormWindowState.Minimized) && (WindowState != FormWindowState.Maximized))
            {
                BeltatraUsr.Options.Set(Name, "FormSize",
                    UserOptions.MergeParamString(Left, Top, Width, Height));
            }
        }

        private void ApplyOptions()
        {
            if (DesignMode)
            {
                return;
            }

            // Values come back as Left, Top, Width, Height, the order StoreOptions writes them in;
            // any count other than four is ignored.
            string sizelines = BeltatraUsr.Options.Get(Name, "FormSize");
            if (!String.IsNullOrEmpty(sizelines))
            {
                int[] sizearray = UserOptions.ParseParamString(sizelines);
                if (sizearray.Length == 4)
                {
                    // Layout is suspended so the four assignments are applied in one layout pass.
                    SuspendLayout();
                    Left = sizearray[0];
                    Top = sizearray[1];
                    Width = sizearray[2];
                    Height = sizearray[3];
                    ResumeLayout();
                }
            }
        }
        #endregion

        private void CreateControls()
        {
            AssignCancelButton = true;
        }

        /// <summary>
        /// Инициализация формы. Вызвать в наследнике.
        /// </summary>
        /// <param name="esid">Редактируемый ЭС (может быть null)</param>
        protected  void Initial(Esid esid)
        {
            // Call from the subclass constructor after its own InitializeComponent, because the
            // Document setter ends in SetFields, which writes to the subclass controls.
            IsCreated = esid == null;

            // Assigns through the property, not the field, so creation, the registration number
            // and SetFields all run.
            Document = esid;
        }

        /// <summary>
        /// Обязательно для заполнения в наследнике!
        /// </summary>
        public Esid Document
        {
            get { return ed; }
            set
            {
                // For null, CreateEsid must assign ed. If the registration number cannot be
                // obtained, the failure becomes a ObvezaApplicationException carrying the cancel
                // text.
                if (value == null)
                {
                    CreateEsid();

                    try
                    {
                        // важно: задание регномера до SetFields
                        BeltatraInput.EDRefID(ed);
                    }
                    catch (Exception e)
                    {
                        throw new ObvezaApplicationException(Resources.esidCancelOperation, e);
                    }
                }
                else
                {
                    // Keeps the caller's instance, so GetFields later writes into the same object
                    // the caller passed.
                    CopyED(value);
                }

                // SetFields runs on both paths, once ed holds its final value.
                SetFields();
                DocTypes DocType = ed.edType;
                // Example: for an ED501 with EDNo 15 the caption is the type description followed
                // by " (ED501, №15)".
                Caption = BaseDocType.GetDocumentDescription(DocType) + " (" + ed.GetType().Name + ", №" + ed.EDNo + ")";
            }
        }

        /// <summary>
        /// Заполнить значения в БО из значений в форме
        /// </summary>
        protected virtual void GetFields()
        {
        }

        /// <summary>
        /// Заполнить значения в формы из значений в БО
        /// </summary>
        protected virtual void SetFields()
        {
        }

        /// <summary>
        /// Stores the reference as it is; no copy is made.
        /// </summary>
        private void CopyED(Esid source)
        {
            ed = source;
        }

        /// <summary>
        /// Создание ЭС по типу. Обязательно стоявит ed
        /// </summary>
        protected virtual void CreateEsid()
        {
            // The base version leaves ed null. Subclasses override it to create their concrete
            // type, because the setter reads ed right after this call.
            ed = null;
        }

        /// <summary>
        /// нажатие на кнопку OK, )проверка вводимых данных, закрытие формы )
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            // Reset to None first, so a failed check or an exception keeps the dialog open; only
            // the assignment after ValidateEd closes it.
            DialogResult = DialogResult.None;
            if (!CheckInput())
            {
                return;
            }
            try
            {
                Cursor = Cursors.WaitCursor;
                // The getter returns ed. With no document, GetFields and ValidateEd are skipped
                // and the dialog still closes with OK.
                if (Document != null)
                {
                    GetFields();
                    ValidateEd();
                }
                DialogResult = DialogResult.OK;
            }
            catch (Exception err)
            {
                // An exception from GetFields or validation is shown here, and the dialog stays
                // open because DialogResult is still None.
                ErrorBox.Show(err, Resources.esidSaveDoc, true);
            }
            Cursor = Cursors.Default;
        }

        /// <summary>
        /// Валидация создаваемого ЭС
        /// </summary>
        protected virtual void ValidateEd()
        {
            // A validation failure throws, and the exception reaches the catch in buttonOK_Click.
            XmlValidators.UfebsValidator.ValidateEsid(Document);
        }

        protected void UpdateDocsCountLabel(ListView list, Label label, int i)
        {
            // Picks one of four format strings by i and inserts the list's item count. For
            // example, i = 2 with five items formats swiftMtLabelText with "5". Any other i leaves
            // the label unchanged.
            switch (i)
            {
                case 1:
                    label.Text = string.Format(Resources.isoLabelText, list.Items.Count.ToString());
                    break;
                case 2:
                    label.Text = string.Format(Resources.swiftMtLabelText, list.Items.Count.ToString());
                    break;
                case 3:
                    label.Text = string.Format(Resources.tslcLabelText, list.Items.Count.ToString());
                    break;
                case 4:
                    label.Text = string.Format(Resources.swiftMxLabelText, list.Items.Count.ToString());
                    break;
            }
        }

        /// <summary>
        /// Проверка корректности введённых данных
        /// </summary>
        protected virtual bool CheckInput()
        {
            // The base accepts any input; an override that returns false keeps the dialog open
            // without calling GetFields.
            return true;
        }

        #region Handlers
        private void BaseForm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                // Moves forward to the next tab-stop control, including nested controls, and wraps
                // around after the last one.
                SelectNextControl(ActiveControl, true, true, true, true);
                // Handled stays false, so the key event goes on being processed normally.
                e.Handled = false;
            }
        }

        private void BaseForm_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Swallows the carriage-return character that follows the Return key, so it is not
            // typed into the newly focused control.
            if (e.KeyChar == '\r') e.Handled = true;
        }

        /// <summary>
        /// Convert KeyChar to Upper and Handle Tab or Backspace key
        /// </summary>
        /// <param name="e"></param>
        protected void LetterToUpperCase(KeyPressEventArgs e)
        {
            // Example: 'a' becomes 'A', and '5' passes through unchanged.
            if (char.IsLetterOrDigit(e.KeyChar))
            {
                e.KeyChar = char.ToUpper(e.KeyChar);
            }
            else
            {
                // Any other character is rejected except tab (9), backspace (8) and carriage
                // return (13); for example '-' is swallowed.
                e.Handled = e.KeyChar != 9 && e.KeyChar != 8 && e.KeyChar != 13;
            }
        }

        protected void SetErrorToControl(object sender, ErrorProvider error, ErrorProvider warn)
        {
            //обнуляем простановку сообщения об ошибках очень важный элемент контроля
            // так как с этими сообщениями не получается дочитаться проверки вообще
            error.SetError(sender as Control, "");
            warn.SetError(sender as Control, "");
        }

        protected void SetUisToField(ComboBox SwiftBicField, AMS.TextBox.IntegerTextBox UisField)
        {
            // Empty text skips the lookup.
            if (!string.IsNullOrEmpty(SwiftBicField.Text))
            {
                var bicInfo = SwiftBic.Instance.find(SwiftBicField.Text);
                // An unknown BIC leaves UisField as it was instead of clearing it.
                if (bicInfo != null)
                {
                    UisField.Text = bicInfo.UIS;
                }
            }
        }
        #endregion
    }
}
