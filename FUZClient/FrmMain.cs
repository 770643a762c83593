/*
 * Lets the user pick source image files, set fusion options and run FusionProvider2.DoFusion on
 * the UI thread, then shows the fused image and logs the degradation measures it returns.
 * FusionProvider2's events are static, so the constructor subscribes this form and Dispose
 * unsubscribes it. While DoFusion runs, the start and finish events swap the Run and Cancel
 * buttons. Each InfoEvent message is logged, pumps the message loop so a Cancel click can set
 * isToCancel, and returns that flag as the cancel answer. A null result is taken as a cancelled
 * run.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using CALVITRO.FUZClient;
using CALVITRO.FUZLib;

#endregion

#region FrmMain

namespace FUZClient
{
    /// <summary>
    /// Main window: fuses the listed source images with FusionProvider2 and shows the result.
    /// </summary>
    public class FrmMain : Form
    {
        #region GUI: InitializeComponent

        #region Dispose

        /// <summary>
        /// Removing the handlers matters because the static events would otherwise keep a reference
        /// to this disposed form and call into its disposed controls on the next fusion.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                FusionProvider2.InfoEvent -= this.FusionProvider2_InfoEvent;
                FusionProvider2.FusionStartEvent -= this.FusionProvider2_FusionStartEvent;
                FusionProvider2.FusionFinishEvent -= this.FusionProvider2_FusionFinishEvent;
                if (components != null) { components.Dispose(); }
            }
            base.Dispose(disposing);
        }

        #endregion

        #region InitializeComponent

        /// <summary>
        /// The controls start from the values of a fresh Settings, so the form opens with the
        /// library's defaults. Cancel and Save start disabled until a run starts or succeeds.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            Settings defaults = new Settings();

            this.Text = "FUZClient - image fusion";
            this.ClientSize = new Size(900, 620);

            Label lblFiles = new Label();
            lblFiles.Text = "Source images:";
            lblFiles.Location = new Point(12, 12);
            lblFiles.AutoSize = true;
            this.Controls.Add(lblFiles);

            this.lstFiles = new ListBox();
            this.lstFiles.Location = new Point(12, 30);
            this.lstFiles.Size = new Size(280, 150);
            this.lstFiles.HorizontalScrollbar = true;
            this.Controls.Add(this.lstFiles);

            this.btnAdd = this.CreateButton("Add...", 12, 186, this.btnAdd_Click);
            this.btnClear = this.CreateButton("Clear", 103, 186, this.btnClear_Click);

            this.cmbType = new EnumComboBox();
            this.cmbType.AllowEmpty = false;
            this.cmbType.EnumType = typeof(Settings.eType);
            this.cmbType.Value = defaults.Type;
            this.AddRow("Fusion type:", this.cmbType, 224);

            this.nudMaxErrorValue = this.CreateNumber(2, (decimal)defaults.MaxErrorValue);
            this.nudMaxErrorValue.Increment = 0.1m;
            this.AddRow("Max error value:", this.nudMaxErrorValue, 252);
            this.nudStartKValue = this.CreateNumber(0, defaults.StartKValue);
            this.AddRow("Start k value:", this.nudStartKValue, 280);
            this.nudMaxKValue = this.CreateNumber(0, defaults.MaxKValue);
            this.AddRow("Max k value:", this.nudMaxKValue, 308);
            this.nudExponentBase = this.CreateNumber(2, (decimal)defaults.ExponentBase);
            this.AddRow("Exponent base:", this.nudExponentBase, 336);

            this.chkSQRT = this.CreateCheckBox("SQRT of components per axis", defaults.SQRT, 366);
            this.chkIncludeFinalResiduals = this.CreateCheckBox("Include final residuals", defaults.IncludeFinalResiduals, 390);
            this.chkVerbose = this.CreateCheckBox("Verbose (log file)", defaults.Verbose, 414);

            this.btnRun = this.CreateButton("Run", 12, 448, this.btnRun_Click);
            this.btnCancel = this.CreateButton("Cancel", 103, 448, this.btnCancel_Click);
            this.btnCancel.Enabled = false;
            this.btnSave = this.CreateButton("Save...", 194, 448, this.btnSave_Click);
            this.btnSave.Enabled = false;

            this.picResult = new PictureBox();
            this.picResult.Location = new Point(304, 12);
            this.picResult.Size = new Size(584, 380);
            this.picResult.BorderStyle = BorderStyle.FixedSingle;
            this.picResult.SizeMode = PictureBoxSizeMode.Zoom;
            this.picResult.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.Controls.Add(this.picResult);

            this.txtLog = new TextBox();
            this.txtLog.Location = new Point(304, 400);
            this.txtLog.Size = new Size(584, 208);
            this.txtLog.Multiline = true;
            this.txtLog.ReadOnly = true;
            this.txtLog.ScrollBars = ScrollBars.Vertical;
            this.txtLog.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.Controls.Add(this.txtLog);
        }

        #endregion
        private System.ComponentModel.IContainer components = null;

        private ListBox lstFiles;
        private Button btnAdd;
        private Button btnClear;
        private EnumComboBox cmbType;
        private NumericUpDown nudMaxErrorValue;
        private NumericUpDown nudStartKValue;
        private NumericUpDown nudMaxKValue;
        private NumericUpDown nudExponentBase;
        private CheckBox chkSQRT;
        private CheckBox chkIncludeFinalResiduals;
        private CheckBox chkVerbose;
        private Button btnRun;
        private Button btnCancel;
        private Button btnSave;
        private PictureBox picResult;
        private TextBox txtLog;

        #endregion

        #region Variables

        /// <summary>
        /// Reset at the start of each run and set by Cancel. It only takes effect when the library
        /// next raises InfoEvent and the handler passes it back.
        /// </summary>
        private bool isToCancel = false;

        #endregion

        #region Constructor

        /// <summary>
        /// Each subscription here has a matching removal in Dispose.
        /// </summary>
        public FrmMain()
        {
            this.InitializeComponent();

            FusionProvider2.InfoEvent += this.FusionProvider2_InfoEvent;
            FusionProvider2.FusionStartEvent += this.FusionProvider2_FusionStartEvent;
            FusionProvider2.FusionFinishEvent += this.FusionProvider2_FusionFinishEvent;
        }

        #endregion

        #region Layout helpers

        /// <summary>
        /// The button adds itself to the form, so callers only keep the reference.
        /// </summary>
        private Button CreateButton(string text, int left, int top, EventHandler click)
        {
            Button button = new Button();
            button.Text = text;
            button.Location = new Point(left, top);
            button.Size = new Size(85, 25);
            button.Click += click;
            this.Controls.Add(button);
            return button;
        }

        /// <summary>
        /// Unlike the other helpers, this does not add the control to the form; AddRow places and
        /// adds it. Value is set last because NumericUpDown rejects a value outside
        /// Minimum..Maximum, so a default above the stock maximum of 100 would throw if set first.
        /// </summary>
        private NumericUpDown CreateNumber(int decimalPlaces, decimal value)
        {
            // The bounds only keep the box usable; Settings' own setters check the values.
            NumericUpDown number = new NumericUpDown();
            number.DecimalPlaces = decimalPlaces;
            number.Minimum = 0;
            number.Maximum = 100000;
            number.Value = value;
            return number;
        }

        private CheckBox CreateCheckBox(string text, bool isChecked, int top)
        {
            CheckBox check = new CheckBox();
            check.Text = text;
            check.Checked = isChecked;
            check.Location = new Point(12, top);
            check.Size = new Size(280, 22);
            this.Controls.Add(check);
            return check;
        }

        /// <summary>
        /// The label sits 3 px lower to line up with the control's text. The control column starts
        /// at 150 and is 142 wide, ending at 292, the same right edge as the file list (12 + 280).
        /// </summary>
        private void AddRow(string text, Control control, int top)
        {
            Label label = new Label();
            label.Text = text;
            label.Location = new Point(12, top + 3);
            label.AutoSize = true;
            control.Location = new Point(150, top);
            control.Width = 142;
            this.Controls.Add(label);
            this.Controls.Add(control);
        }

        #endregion

        #region Fusion

        /// <summary>
        /// Each Settings setter may throw ArgumentException for an out-of-range value, which
        /// btnRun_Click turns into a warning. StartKValue is assigned before MaxKValue because the
        /// max setter is checked against the current start; for example, start 5 followed by max 4
        /// throws.
        /// </summary>
        private Settings CreateSettings()
        {
            Settings settings = new Settings();
            settings.Type = (Settings.eType)this.cmbType.Value;
            settings.MaxErrorValue = (double)this.nudMaxErrorValue.Value;
            settings.StartKValue = (int)this.nudStartKValue.Value;
            settings.MaxKValue = (int)this.nudMaxKValue.Value;
            settings.ExponentBase = (double)this.nudExponentBase.Value;
            settings.SQRT = this.chkSQRT.Checked;
            settings.IncludeFinalResiduals = this.chkIncludeFinalResiduals.Checked;
            settings.Verbose = this.chkVerbose.Checked;
            return settings;
        }

        private void btnRun_Click(object sender, EventArgs e)
        {
            Settings settings;
            try
            {
                settings = this.CreateSettings();
            }
            catch (ArgumentException ex)
            {
                MessageBox.Show(this, ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // The list holds only strings, the FileNames added by btnAdd_Click, so the cast in the
            // foreach holds.
            List<string> fileNames = new List<string>();
            foreach (string fileName in this.lstFiles.Items) { fileNames.Add(fileName); }

            // Reset before the run so a Cancel click left over from an earlier run does not stop
            // this one at its first message.
            this.isToCancel = false;
            Image result;
            MeasureOfDegradation[][] measures;
            try
            {
                // Blocks until the fusion ends. All the event handlers below run inside this call.
                result = FusionProvider2.DoFusion(fileNames, settings, out measures);
            }
            catch (Exception ex)
            {
                // FusionFinishEvent is not raised when the fusion throws.
                this.FusionProvider2_FusionFinishEvent();
                MessageBox.Show(this, ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // A cancelled run returns null. The previous picture and the Save button are left as
            // they were.
            if (result == null)
            {
                this.WriteLog("Fusion cancelled.");
                return;
            }

            this.picResult.Image = result;
            this.btnSave.Enabled = true;

            // measures is indexed by channel, then by source image. Both are printed 1-based, so
            // measures[2][1] logs as "Channel 3, image 2". Null channels are skipped.
            for (int channel = 0; channel < measures.Length; channel++)
            {
                if (measures[channel] == null) { continue; }
                for (int image = 0; image < measures[channel].Length; image++)
                {
                    this.WriteLog("Channel " + (channel + 1) + ", image " + (image + 1) + ": " + measures[channel][image]);
                }
            }
        }

        /// <summary>
        /// Because of DoEvents, the window keeps handling input during the blocking DoFusion call.
        /// A Cancel click therefore reaches btnCancel_Click between two messages, and its flag is
        /// returned at the next one.
        /// </summary>
        private void FusionProvider2_InfoEvent(string info, ref bool cancel)
        {
            this.WriteLog(info);
            // Lets the window repaint and the Cancel button be clicked while the fusion runs.
            Application.DoEvents();
            cancel = this.isToCancel;
        }

        private void FusionProvider2_FusionStartEvent()
        {
            this.btnRun.Enabled = false;
            this.btnCancel.Enabled = true;
        }

        /// <summary>
        /// Also called directly from btnRun_Click when DoFusion throws, so the buttons are restored
        /// on that path too.
        /// </summary>
        private void FusionProvider2_FusionFinishEvent()
        {
            this.btnRun.Enabled = true;
            this.btnCancel.Enabled = false;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.isToCancel = true;
        }

        private void WriteLog(string line)
        {
            this.txtLog.AppendText(line + Environment.NewLine);
        }

        #endregion

        #region Files

        /// <summary>
        /// AddRange appends without checking, so the same file can appear more than once and is
        /// then passed to the fusion that many times.
        /// </summary>
        private void btnAdd_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Multiselect = true;
                dialog.Filter = "Images|*.png;*.jpg;*.jpeg;*.bmp;*.gif;*.tif;*.tiff|All files|*.*";
                if (dialog.ShowDialog(this) == DialogResult.OK) { this.lstFiles.Items.AddRange(dialog.FileNames); }
            }
        }

        private void btnClear_Click(object sender, EventArgs e)
        {
            this.lstFiles.Items.Clear();
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.Filter = "PNG image|*.png";
                // Save is only enabled after a run that set picResult.Image, so Image is not null
                // here.
                if (dialog.ShowDialog(this) == DialogResult.OK) { this.picResult.Image.Save(dialog.FileName, ImageFormat.Png); }
            }
        }

        #endregion
    }
}

#endregion
