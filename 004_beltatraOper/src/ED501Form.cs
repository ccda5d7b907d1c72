/*
 * Editing dialog for an ED501 document that carries a receiver UIC and two files stored as base64
 * text: a required document and an optional attachment. The constructor that takes an Esid calls
 * Initial. The base Document setter then creates an ED501 through CreateEsid or keeps the given
 * one, and SetFields caches it in ed501 and shows the stored sizes. The file buttons read a chosen
 * file, check the combined size of both payloads and write the base64 text straight into ed501;
 * the delete buttons clear it again. On OK the base form calls CheckInput, and then GetFields
 * copies the author and receiver UICs.
 */
namespace beltatra.Oper
{
    using cos.Ufebs;
    using Common.Tools;
    using Common.UI;
    using Cfg.ConfigMappers;
    using obveza.Tools;
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;
    using System.IO;
    using AMS.TextBox;
    using beltatra.Common.Tools.Helpers;
    using obveza.Ufebs;
    using obveza.Ufebs.Enums;
    using Properties;


    /// <summary>
    /// Поручение на перевод денежных средств
    /// </summary>
    public sealed class ED501Form : BaseEsidForm
    {
        /// <summary>
        /// Typed view of ed, assigned in SetFields. CheckInput and the file and delete handlers use
        /// it, so they depend on Initial having run.
        /// </summary>
        private ED501 ed501;
        /// <summary>
        /// Designer container that owns the error provider; it is disposed in Dispose.
        /// </summary>
        private IContainer components;
        #region Controls

        private Label label4;
        private IntegerTextBox tbActualReceiver;
        private ErrorProvider error;
        private Button bSelectFileAtt;
        private Button bSelectFileDoc;
        private TextBox tbSelectFileAtt;
        private TextBox tbSelectFileDoc;
        private Label label2;
        private Label label1;
        private Button bDelAtt;
        private Button bDelDoc;
        private Label labelDocumentSizeValue;
        private Label labelDocumentSize;
        private Label labelAttachmentSizeValue;
        private Label labelAttachmentSize;
        #endregion

        /// <summary>
        /// Конструктор
        /// </summary>
        public ED501Form()
        {
            // By this point the base constructor has already run its own InitializeComponent; this
            // private one adds the ED501 controls on top.
            InitializeComponent();

            this.tbActualReceiver.ModifyFlags(0, true);
        }

        /// <summary>
        ///Конструктор формы просмотра ЭС
        /// </summary>
        /// <param name="esid"></param>
        public ED501Form(Esid esid) : this()
        {
            // Runs after this() has built the controls, because Initial ends in SetFields, which
            // writes to tbActualReceiver and the size labels.
            Initial(esid);
        }

        /// <summary>
        /// Создание пустого ЭС определённого типа
        /// </summary>
        protected override void CreateEsid()
        {
            // The base Document setter needs ed set here, because it next requests a registration
            // number for it.
            ed = new ED501();
        }

        /// <summary>
        /// Заполнение формы данными из полей ЭС
        /// </summary>
        protected override void SetFields()
        {
            ed501 = (ED501)ed;
            tbActualReceiver.Text = ed501.ActualReceiver;
            if (ed501.ProprietoryDocument != null)
            {
                // Shows the decoded byte count, not the base64 length: a 12-character base64
                // string without padding gives 9.
                string message = String.Format(Properties.Resources.ed501ExistData,
                                               Convert.FromBase64String(ed501.ProprietoryDocument).Length);
                labelDocumentSizeValue.Text = message;
            }
            if (ed501.ProprietoryAttachment != null)
            {
                string message = String.Format(Properties.Resources.ed501ExistData,
                                               Convert.FromBase64String(ed501.ProprietoryAttachment).Length);
                labelAttachmentSizeValue.Text = message;

            }
        }

        /// <summary>
        /// Заполнение полей ЭС значениями из формы
        /// </summary>
        protected override void GetFields()
        {
            // The author always comes from the configured client UIC, replacing the author of an
            // opened document. Payloads are not set here, because SelectFile and the delete
            // buttons have already written them into ed501.
            ed501.EDAuthor = OperatorConfigMapper.ClientInfo.Uic;
            ed501.ActualReceiver = this.tbActualReceiver.Text;
        }


        /// <summary>
        /// Проверка корректности введённых данных
        /// </summary>
        protected override bool CheckInput()
        {

            // The checks stop at the first failure, in this order: receiver format, presence of
            // the document, then, when enabled in configuration, that SwiftBic knows the author
            // and receiver UICs.
            if (!SoapAddress.IsCorrectlyFormattedUIC(this.tbActualReceiver.Text))
            {
                this.tbActualReceiver.Focus();
                error.SetError(tbActualReceiver, Oper.Properties.Resources.ed501errWrongParamValue);
                return false;
            }
            // Only the document is required; an empty attachment passes.
            if (string.IsNullOrEmpty(ed501.ProprietoryDocument))
            {
                error.SetError(tbSelectFileDoc, Oper.Properties.Resources.ed501errDocRequired);
                return false;
            }
            if (beltatraCfg.Processing.UseLogicalCheckInp)//если включена расширенная логическая проверка параметров в файлах поручений на перевод денежных средств, то проверяем параметры
            {
                SwiftBic swiftBic = SwiftBic.Instance;
                // The base OK handler calls CheckInput before GetFields, so this reads the
                // EDAuthor ed501 holds at that moment, not the value GetFields assigns afterwards.
                if (swiftBic.findUIS(ed501.EDAuthor) == null) //если есть поле участник в котором не указан УИК равный УИК организации
                {
                    MsgBox.Show(string.Format(Oper.Properties.Resources.ed501errUnknownAuthor, ed501.EDAuthor));
                    return false;
                }
                if (swiftBic.findUIS(this.tbActualReceiver.Text) == null)
                {
                    MsgBox.Show(string.Format(Oper.Properties.Resources.ed501errUnknownReceiver, this.tbActualReceiver.Text));
                    this.tbActualReceiver.Focus();
                    return false;
                }
            }          
            return true;
        }

        #region Event Handlers

        #region Controls Events


        private void ActualReceiver_TextChanged(object sender, EventArgs e)
        {
            // Clears the receiver's error mark as soon as its text changes.
            error.SetError(sender as Control, "");
        }

        private void bSelectFileDoc_Click(object sender, EventArgs e)
        {
            SelectFile(tbSelectFileDoc, true);
        }

        private void bSelectFileAtt_Click(object sender, EventArgs e)
        {
            SelectFile(tbSelectFileAtt, false);
        }

        private void SelectFile(TextBox textBox, bool isDocument)
        {
            using OpenFileDialog ofd = LocalizedOpenFileDialog.Create();
            // The dialog opens at the path already shown for this slot.
            ofd.FileName = textBox.Text;
            try
            {
                if (ofd.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                FileInfo inf = new FileInfo(ofd.FileName);
                long currentSize;
                if (isDocument)
                {
                    // The size check counts the other slot's payload plus the new file, because
                    // the current payload of this slot is about to be replaced. Example: a
                    // 300-byte attachment and a new 700-byte document give 1000, which is checked
                    // against the ED501 limit.
                    currentSize = string.IsNullOrEmpty(ed501.ProprietoryAttachment) ? 0 : Convert.FromBase64String(ed501.ProprietoryAttachment).Length;
                }
                else
                {
                    currentSize = string.IsNullOrEmpty(ed501.ProprietoryDocument) ? 0 : Convert.FromBase64String(ed501.ProprietoryDocument).Length;
                }
                var essuringSize = currentSize + inf.Length;
                if (!AttachmentHelper.IsAttachmentsSizeCorrect(DocTypes.ED501, essuringSize))
                {
                    // The message shows the computed total and beltatraCfg.Own.Size.
                    MsgBox.Show(String.Format(Resources.edMaxSizeExceeded,
                            essuringSize, beltatraCfg.Own.Size, DocTypes.ED501.ToString()),
                            Resources.Add, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                // This reads and stores the file. If reading throws, the catch below handles it
                // and the previous payload stays in place.
                if (SetAndCheckProprietory(isDocument, ofd))
                {
                    textBox.Text = ofd.FileName;
                    SetError();
                }
                else
                {
                    // Reached for an empty file, whose empty base64 string has already replaced
                    // the previous payload.
                    MsgBox.Show(Resources.ed501errIsNullOrEmpty);
                }
            }
            catch (Exception ex)
            {
                ErrorBox.Show(ex, true);
            }
        }

        private void SetError()
        {
            // A successful pick clears the document-required mark on both file boxes.
            error.SetError(tbSelectFileDoc, "");
            error.SetError(tbSelectFileAtt, "");

        }


        private bool SetAndCheckProprietory(bool isDocument, OpenFileDialog ofd)
        {
            // Reads the whole file into memory. A zero-byte file gives "", so this returns false.
            string fileData = Convert.ToBase64String(File.ReadAllBytes(ofd.FileName));
            if (isDocument)
            {
                ed501.ProprietoryDocument = fileData;
                labelDocumentSizeValue.Text = String.Format(Properties.Resources.ed501ExistData, Convert.FromBase64String(ed501.ProprietoryDocument).Length);
                return !String.IsNullOrEmpty(ed501.ProprietoryDocument);
            }
            ed501.ProprietoryAttachment = fileData;
            labelAttachmentSizeValue.Text = String.Format(Properties.Resources.ed501ExistData, Convert.FromBase64String(ed501.ProprietoryAttachment).Length);
            return !String.IsNullOrEmpty(ed501.ProprietoryAttachment);
        }

        private void bDelDoc_Click(object sender, EventArgs e)
        {
            // With the document removed, CheckInput fails with the document-required message until
            // a new one is chosen.
            ed501.ProprietoryDocument = null;
            tbSelectFileDoc.Text = "";
            labelDocumentSizeValue.Text = "";
        }

        private void bDelAtt_Click(object sender, EventArgs e)
        {
            ed501.ProprietoryAttachment = null;
            tbSelectFileAtt.Text = "";
            labelAttachmentSizeValue.Text = "";
        }
        
        #endregion
        #endregion

        #region Dispose

        /// <summary>
        /// Освободить все используемые ресурсы.
        /// </summary>
        /// 
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Designer

        /// <summary>
        /// Обязательный метод для поддержки конструктора - не изменяйте
        /// содержимое данного метода при помощи редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(beltatra.Oper.ED501Form));
            this.label4 = new System.Windows.Forms.Label();
            this.tbActualReceiver = new AMS.TextBox.IntegerTextBox();
            this.error = new System.Windows.Forms.ErrorProvider(this.components);
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.tbSelectFileDoc = new System.Windows.Forms.TextBox();
            this.tbSelectFileAtt = new System.Windows.Forms.TextBox();
            this.bSelectFileDoc = new System.Windows.Forms.Button();
            this.bSelectFileAtt = new System.Windows.Forms.Button();
            this.bDelDoc = new System.Windows.Forms.Button();
            this.bDelAtt = new System.Windows.Forms.Button();
            this.labelDocumentSize = new System.Windows.Forms.Label();
            this.labelDocumentSizeValue = new System.Windows.Forms.Label();
            this.labelAttachmentSizeValue = new System.Windows.Forms.Label();
            this.labelAttachmentSize = new System.Windows.Forms.Label();
            ((System.Windows.Forms.Control)this.panelTop).SuspendLayout();
            ((System.Windows.Forms.Control)this.panelBottom).SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.error)).BeginInit();
            this.SuspendLayout();
            // 
            // panelTop
            // 
            resources.ApplyResources(this.panelTop, "panelTop");
            // 
            // panelBottom
            // 
            resources.ApplyResources(this.panelBottom, "panelBottom");
            // 
            // btnOk
            // 
            resources.ApplyResources(this.btnOk, "btnOk");
            // 
            // btnClose
            // 
            resources.ApplyResources(this.btnClose, "btnClose");
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // tbActualReceiver
            // 
            this.tbActualReceiver.AllowNegative = false;
            this.tbActualReceiver.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tbActualReceiver.DigitsInGroup = 0;
            this.tbActualReceiver.Flags = 65536;
            resources.ApplyResources(this.tbActualReceiver, "tbActualReceiver");
            this.tbActualReceiver.MaxDecimalPlaces = 0;
            this.tbActualReceiver.MaxWholeDigits = 10;
            this.tbActualReceiver.Name = "tbActualReceiver";
            this.tbActualReceiver.Prefix = "";
            this.tbActualReceiver.RangeMax = new decimal(new int[] {
            1410065407,
            2,
            0,
            0});
            this.tbActualReceiver.RangeMin = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.tbActualReceiver.TextChanged += new System.EventHandler(this.ActualReceiver_TextChanged);
            // 
            // error
            // 
            this.error.ContainerControl = this;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // tbSelectFileDoc
            // 
            resources.ApplyResources(this.tbSelectFileDoc, "tbSelectFileDoc");
            this.tbSelectFileDoc.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tbSelectFileDoc.Name = "tbSelectFileDoc";
            this.tbSelectFileDoc.ReadOnly = true;
            // 
            // tbSelectFileAtt
            // 
            resources.ApplyResources(this.tbSelectFileAtt, "tbSelectFileAtt");
            this.tbSelectFileAtt.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tbSelectFileAtt.Name = "tbSelectFileAtt";
            this.tbSelectFileAtt.ReadOnly = true;
            // 
            // bSelectFileDoc
            // 
            resources.ApplyResources(this.bSelectFileDoc, "bSelectFileDoc");
            this.bSelectFileDoc.Name = "bSelectFileDoc";
            this.bSelectFileDoc.UseVisualStyleBackColor = true;
            this.bSelectFileDoc.Click += new System.EventHandler(this.bSelectFileDoc_Click);
            // 
            // bSelectFileAtt
            // 
            resources.ApplyResources(this.bSelectFileAtt, "bSelectFileAtt");
            this.bSelectFileAtt.Name = "bSelectFileAtt";
            this.bSelectFileAtt.UseVisualStyleBackColor = true;
            this.bSelectFileAtt.Click += new System.EventHandler(this.bSelectFileAtt_Click);
            // 
            // bDelDoc
            // 
            resources.ApplyResources(this.bDelDoc, "bDelDoc");
            this.bDelDoc.Name = "bDelDoc";
            this.bDelDoc.UseVisualStyleBackColor = true;
            this.bDelDoc.Click += new System.EventHandler(this.bDelDoc_Click);
            // 
            // bDelAtt
            // 
            resources.ApplyResources(this.bDelAtt, "bDelAtt");
            this.bDelAtt.Name = "bDelAtt";
            this.bDelAtt.UseVisualStyleBackColor = true;
            this.bDelAtt.Click += new System.EventHandler(this.bDelAtt_Click);
            // 
            // labelDocumentSize
            // 
            resources.ApplyResources(this.labelDocumentSize, "labelDocumentSize");
            this.labelDocumentSize.Name = "labelDocumentSize";
            // 
            // labelDocumentSizeValue
            // 
            resources.ApplyResources(this.labelDocumentSizeValue, "labelDocumentSizeValue");
            this.labelDocumentSizeValue.Name = "labelDocumentSizeValue";
            // 
            // labelAttachmentSizeValue
            // 
            resources.ApplyResources(this.labelAttachmentSizeValue, "labelAttachmentSizeValue");
            this.labelAttachmentSizeValue.Name = "labelAttachmentSizeValue";
            // 
            // labelAttachmentSize
            // 
            resources.ApplyResources(this.labelAttachmentSize, "labelAttachmentSize");
            this.labelAttachmentSize.Name = "labelAttachmentSize";
            // 
            // ED501Form
            // 
            this.AcceptButtonVisible = true;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.labelAttachmentSizeValue);
            this.Controls.Add(this.labelAttachmentSize);
            this.Controls.Add(this.labelDocumentSizeValue);
            this.Controls.Add(this.labelDocumentSize);
            this.Controls.Add(this.bDelAtt);
            this.Controls.Add(this.bSelectFileAtt);
            this.Controls.Add(this.bDelDoc);
            this.Controls.Add(this.bSelectFileDoc);
            this.Controls.Add(this.tbSelectFileAtt);
            this.Controls.Add(this.tbSelectFileDoc);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.tbActualReceiver);
            this.Controls.Add(this.label4);
            this.Name = "ED501Form";
            this.ShowIcon = false;
            this.Controls.SetChildIndex(this.panelBottom, 0);
            this.Controls.SetChildIndex(this.panelTop, 0);
            this.Controls.SetChildIndex(this.label4, 0);
            this.Controls.SetChildIndex(this.tbActualReceiver, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.label2, 0);
            this.Controls.SetChildIndex(this.tbSelectFileDoc, 0);
            this.Controls.SetChildIndex(this.tbSelectFileAtt, 0);
            this.Controls.SetChildIndex(this.bSelectFileDoc, 0);
            this.Controls.SetChildIndex(this.bDelDoc, 0);
            this.Controls.SetChildIndex(this.bSelectFileAtt, 0);
            this.Controls.SetChildIndex(this.bDelAtt, 0);
            this.Controls.SetChildIndex(this.labelDocumentSize, 0);
            this.Controls.SetChildIndex(this.labelDocumentSizeValue, 0);
            this.Controls.SetChildIndex(this.labelAttachmentSize, 0);
            this.Controls.SetChildIndex(this.labelAttachmentSizeValue, 0);
            ((System.Windows.Forms.Control)this.panelTop).ResumeLayout(false);
            ((System.Windows.Forms.Control)this.panelBottom).ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.error)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
