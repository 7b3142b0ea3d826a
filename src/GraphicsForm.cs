/*
 * Lets the user export the survey as DXF drawings: a plan from main.dataSet.outline, a side view
 * from main.dataSet.sideview, or both. Nothing is written when Save is pressed; Save only closes
 * the form, and Form_Closing does the work, showing a save dialog unless Cancel set canceled,
 * turning the checkboxes into DXFWriter.Options flags and calling DXFWriter.WriteDXF once per
 * selected view. One change handler keeps the dependent controls consistent, and the Activated and
 * Closing handlers bracket the form's use with Input.Enable and Input.Disable.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using PocketTopo.Properties;

namespace PocketTopo
{
    class GraphicsForm : System.Windows.Forms.Form
    {
        #region GenCode
        private System.Windows.Forms.MainMenu mainMenu;
        private System.Windows.Forms.MenuItem menuSave;
        private System.Windows.Forms.MenuItem menuCancel;
        private System.Windows.Forms.NumericUpDown numericScale;
        private System.Windows.Forms.Label label1to;
        private System.Windows.Forms.Label labelWritePlan;
        private System.Windows.Forms.Label labelWriteSide;
        private System.Windows.Forms.CheckBox checkBoxPlan;
        private System.Windows.Forms.CheckBox checkBoxSide;
        private System.Windows.Forms.TextBox textSuffPlan;
        private System.Windows.Forms.TextBox textSuffSide;
        private System.Windows.Forms.Label labelSuff;
        private System.Windows.Forms.Label labelLayers;
        private System.Windows.Forms.CheckBox checkBoxShots;
        private System.Windows.Forms.Label labelShots;
        private System.Windows.Forms.CheckBox checkBoxXsection;
        private System.Windows.Forms.Label labelXsection;
        private System.Windows.Forms.CheckBox checkBoxColor;
        private System.Windows.Forms.Label labelColor;
        internal System.Windows.Forms.SaveFileDialog saveFileDialog;
        private System.Windows.Forms.CheckBox checkBoxLabels;
        private System.Windows.Forms.Label labelLabels;
        private System.Windows.Forms.Label labelInclude;
        private System.Windows.Forms.CheckBox checkBoxShotLayer;
        private System.Windows.Forms.CheckBox checkBoxXSLayer;
        private System.Windows.Forms.CheckBox checkBoxLabelLayer;
        private System.Windows.Forms.RadioButton radioButtonScale;
        private System.Windows.Forms.RadioButton radioButtonGrid;

        /// <summary>
        /// Every checkbox and both radio buttons report to checkBox_CheckStateChanged; the scale
        /// box accepts 1 to 100000 and starts at 500.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GraphicsForm));
            this.mainMenu = new System.Windows.Forms.MainMenu();
            this.menuSave = new System.Windows.Forms.MenuItem();
            this.menuCancel = new System.Windows.Forms.MenuItem();
            this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.numericScale = new System.Windows.Forms.NumericUpDown();
            this.label1to = new System.Windows.Forms.Label();
            this.labelWritePlan = new System.Windows.Forms.Label();
            this.labelWriteSide = new System.Windows.Forms.Label();
            this.checkBoxPlan = new System.Windows.Forms.CheckBox();
            this.checkBoxSide = new System.Windows.Forms.CheckBox();
            this.textSuffPlan = new System.Windows.Forms.TextBox();
            this.textSuffSide = new System.Windows.Forms.TextBox();
            this.labelSuff = new System.Windows.Forms.Label();
            this.labelLayers = new System.Windows.Forms.Label();
            this.checkBoxShots = new System.Windows.Forms.CheckBox();
            this.labelShots = new System.Windows.Forms.Label();
            this.checkBoxXsection = new System.Windows.Forms.CheckBox();
            this.labelXsection = new System.Windows.Forms.Label();
            this.checkBoxColor = new System.Windows.Forms.CheckBox();
            this.labelColor = new System.Windows.Forms.Label();
            this.checkBoxLabels = new System.Windows.Forms.CheckBox();
            this.labelLabels = new System.Windows.Forms.Label();
            this.labelInclude = new System.Windows.Forms.Label();
            this.checkBoxShotLayer = new System.Windows.Forms.CheckBox();
            this.checkBoxXSLayer = new System.Windows.Forms.CheckBox();
            this.checkBoxLabelLayer = new System.Windows.Forms.CheckBox();
            this.radioButtonScale = new System.Windows.Forms.RadioButton();
            this.radioButtonGrid = new System.Windows.Forms.RadioButton();
            this.SuspendLayout();
            // 
            // mainMenu
            // 
            this.mainMenu.MenuItems.Add(this.menuSave);
            this.mainMenu.MenuItems.Add(this.menuCancel);
            // 
            // menuSave
            // 
            resources.ApplyResources(this.menuSave, "menuSave");
            this.menuSave.Click += new System.EventHandler(this.menuSave_Click);
            // 
            // menuCancel
            // 
            resources.ApplyResources(this.menuCancel, "menuCancel");
            this.menuCancel.Click += new System.EventHandler(this.menuCancel_Click);
            // 
            // saveFileDialog
            // 
            resources.ApplyResources(this.saveFileDialog, "saveFileDialog");
            // 
            // numericScale
            // 
            resources.ApplyResources(this.numericScale, "numericScale");
            this.numericScale.Maximum = new decimal(new int[] {
            100000,
            0,
            0,
            0});
            this.numericScale.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericScale.Name = "numericScale";
            this.numericScale.Value = new decimal(new int[] {
            500,
            0,
            0,
            0});
            // 
            // label1to
            // 
            resources.ApplyResources(this.label1to, "label1to");
            this.label1to.Name = "label1to";
            // 
            // labelWritePlan
            // 
            resources.ApplyResources(this.labelWritePlan, "labelWritePlan");
            this.labelWritePlan.Name = "labelWritePlan";
            // 
            // labelWriteSide
            // 
            resources.ApplyResources(this.labelWriteSide, "labelWriteSide");
            this.labelWriteSide.Name = "labelWriteSide";
            // 
            // checkBoxPlan
            // 
            resources.ApplyResources(this.checkBoxPlan, "checkBoxPlan");
            this.checkBoxPlan.Checked = true;
            this.checkBoxPlan.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxPlan.Name = "checkBoxPlan";
            this.checkBoxPlan.CheckStateChanged += new System.EventHandler(this.checkBox_CheckStateChanged);
            // 
            // checkBoxSide
            // 
            resources.ApplyResources(this.checkBoxSide, "checkBoxSide");
            this.checkBoxSide.Checked = true;
            this.checkBoxSide.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxSide.Name = "checkBoxSide";
            this.checkBoxSide.CheckStateChanged += new System.EventHandler(this.checkBox_CheckStateChanged);
            // 
            // textSuffPlan
            // 
            resources.ApplyResources(this.textSuffPlan, "textSuffPlan");
            this.textSuffPlan.Name = "textSuffPlan";
            // 
            // textSuffSide
            // 
            resources.ApplyResources(this.textSuffSide, "textSuffSide");
            this.textSuffSide.Name = "textSuffSide";
            // 
            // labelSuff
            // 
            resources.ApplyResources(this.labelSuff, "labelSuff");
            this.labelSuff.Name = "labelSuff";
            // 
            // labelLayers
            // 
            resources.ApplyResources(this.labelLayers, "labelLayers");
            this.labelLayers.Name = "labelLayers";
            // 
            // checkBoxShots
            // 
            resources.ApplyResources(this.checkBoxShots, "checkBoxShots");
            this.checkBoxShots.Checked = true;
            this.checkBoxShots.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxShots.Name = "checkBoxShots";
            this.checkBoxShots.CheckStateChanged += new System.EventHandler(this.checkBox_CheckStateChanged);
            // 
            // labelShots
            // 
            resources.ApplyResources(this.labelShots, "labelShots");
            this.labelShots.Name = "labelShots";
            // 
            // checkBoxXsection
            // 
            resources.ApplyResources(this.checkBoxXsection, "checkBoxXsection");
            this.checkBoxXsection.Checked = true;
            this.checkBoxXsection.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxXsection.Name = "checkBoxXsection";
            this.checkBoxXsection.CheckStateChanged += new System.EventHandler(this.checkBox_CheckStateChanged);
            // 
            // labelXsection
            // 
            resources.ApplyResources(this.labelXsection, "labelXsection");
            this.labelXsection.Name = "labelXsection";
            // 
            // checkBoxColor
            // 
            resources.ApplyResources(this.checkBoxColor, "checkBoxColor");
            this.checkBoxColor.Name = "checkBoxColor";
            this.checkBoxColor.CheckStateChanged += new System.EventHandler(this.checkBox_CheckStateChanged);
            // 
            // labelColor
            // 
            resources.ApplyResources(this.labelColor, "labelColor");
            this.labelColor.Name = "labelColor";
            // 
            // checkBoxLabels
            // 
            resources.ApplyResources(this.checkBoxLabels, "checkBoxLabels");
            this.checkBoxLabels.Name = "checkBoxLabels";
            this.checkBoxLabels.CheckStateChanged += new System.EventHandler(this.checkBox_CheckStateChanged);
            // 
            // labelLabels
            // 
            resources.ApplyResources(this.labelLabels, "labelLabels");
            this.labelLabels.Name = "labelLabels";
            // 
            // labelInclude
            // 
            resources.ApplyResources(this.labelInclude, "labelInclude");
            this.labelInclude.Name = "labelInclude";
            // 
            // checkBoxShotLayer
            // 
            resources.ApplyResources(this.checkBoxShotLayer, "checkBoxShotLayer");
            this.checkBoxShotLayer.Checked = true;
            this.checkBoxShotLayer.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxShotLayer.Name = "checkBoxShotLayer";
            this.checkBoxShotLayer.CheckStateChanged += new System.EventHandler(this.checkBox_CheckStateChanged);
            // 
            // checkBoxXSLayer
            // 
            resources.ApplyResources(this.checkBoxXSLayer, "checkBoxXSLayer");
            this.checkBoxXSLayer.Checked = true;
            this.checkBoxXSLayer.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxXSLayer.Name = "checkBoxXSLayer";
            this.checkBoxXSLayer.CheckStateChanged += new System.EventHandler(this.checkBox_CheckStateChanged);
            // 
            // checkBoxLabelLayer
            // 
            resources.ApplyResources(this.checkBoxLabelLayer, "checkBoxLabelLayer");
            this.checkBoxLabelLayer.Checked = true;
            this.checkBoxLabelLayer.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxLabelLayer.Name = "checkBoxLabelLayer";
            this.checkBoxLabelLayer.CheckStateChanged += new System.EventHandler(this.checkBox_CheckStateChanged);
            // 
            // radioButtonScale
            // 
            resources.ApplyResources(this.radioButtonScale, "radioButtonScale");
            this.radioButtonScale.Checked = true;
            this.radioButtonScale.Name = "radioButtonScale";
            this.radioButtonScale.CheckedChanged += new System.EventHandler(this.checkBox_CheckStateChanged);
            // 
            // radioButtonGrid
            // 
            resources.ApplyResources(this.radioButtonGrid, "radioButtonGrid");
            this.radioButtonGrid.Name = "radioButtonGrid";
            this.radioButtonGrid.TabStop = false;
            this.radioButtonGrid.CheckedChanged += new System.EventHandler(this.checkBox_CheckStateChanged);
            // 
            // GraphicsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.checkBoxLabelLayer);
            this.Controls.Add(this.checkBoxXSLayer);
            this.Controls.Add(this.checkBoxShotLayer);
            this.Controls.Add(this.labelInclude);
            this.Controls.Add(this.labelLabels);
            this.Controls.Add(this.checkBoxLabels);
            this.Controls.Add(this.checkBoxShots);
            this.Controls.Add(this.labelColor);
            this.Controls.Add(this.labelXsection);
            this.Controls.Add(this.labelShots);
            this.Controls.Add(this.labelLayers);
            this.Controls.Add(this.labelSuff);
            this.Controls.Add(this.textSuffSide);
            this.Controls.Add(this.checkBoxColor);
            this.Controls.Add(this.textSuffPlan);
            this.Controls.Add(this.checkBoxXsection);
            this.Controls.Add(this.checkBoxSide);
            this.Controls.Add(this.checkBoxPlan);
            this.Controls.Add(this.labelWriteSide);
            this.Controls.Add(this.labelWritePlan);
            this.Controls.Add(this.numericScale);
            this.Controls.Add(this.label1to);
            this.Controls.Add(this.radioButtonScale);
            this.Controls.Add(this.radioButtonGrid);
            this.Menu = this.mainMenu;
            this.Name = "GraphicsForm";
            this.Activated += new System.EventHandler(this.GraphicsForm_Activated);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.Form_Closing);
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private Container components = null;
        /// <summary>
        /// Set only by Cancel and cleared on each activation; when true, closing skips the export.
        /// </summary>
        bool canceled = false;
        MainForm main;
        /// <summary>
        /// Remembers the user's scale while the grid option forces the box to 1, so switching back
        /// can restore it.
        /// </summary>
        int actualScale = 500;

        internal GraphicsForm(MainForm main)
        {
            this.main = main;
 
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }
        /// <summary>
        /// Clean up any resources being used.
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

        private void Form_Closing(object sender, CancelEventArgs e)
        {
            if (!canceled)
            {
                // The dialog starts with the current file's name, without its folder or extension.
                saveFileDialog.FileName = Path.GetFileNameWithoutExtension(Config.actualFile);
                DialogResult r = saveFileDialog.ShowDialog();
                if (r == DialogResult.OK)
                {
                    int scale = decimal.ToInt32(numericScale.Value);
                    DXFWriter.Options dxf = DXFWriter.Options.NONE;
                    // Layer flags are added whenever their box is ticked, even while that box is
                    // disabled because its content is off.
                    if (radioButtonGrid.Checked) dxf |= DXFWriter.Options.GEO;
                    if (checkBoxShots.Checked) dxf |= DXFWriter.Options.ENS;
                    if (checkBoxShotLayer.Checked) dxf |= DXFWriter.Options.SEPS;
                    if (checkBoxXsection.Checked) dxf |= DXFWriter.Options.ENX;
                    if (checkBoxXSLayer.Checked) dxf |= DXFWriter.Options.SEPX;
                    if (checkBoxLabels.Checked) dxf |= DXFWriter.Options.ENL;
                    if (checkBoxLabelLayer.Checked) dxf |= DXFWriter.Options.SEPL;
                    if (checkBoxColor.Checked) dxf |= DXFWriter.Options.SEPC;
                    // When both views are written, each suffix goes between the chosen name and
                    // its extension: picking cave.dxf with suffixes _p and _s gives cave_p.dxf and
                    // cave_s.dxf; with one view the chosen name is used as is.
                    string pathnoext = Path.Combine(Path.GetDirectoryName(saveFileDialog.FileName),
                                        Path.GetFileNameWithoutExtension(saveFileDialog.FileName));
                    string ext = Path.GetExtension(saveFileDialog.FileName);
                    
                     if (checkBoxPlan.Checked) {
                        string path = pathnoext;
                        if (checkBoxSide.Checked) path += textSuffPlan.Text;
                        DXFWriter.WriteDXF(path + ext, main.dataSet.survey, main.dataSet.outline, scale, dxf);
                    }
                    if (checkBoxSide.Checked) {
                        String path = pathnoext;
                        if (checkBoxPlan.Checked) path += textSuffSide.Text;
                        // Same data and options as the plan, with SIDE added and the side-view
                        // outline instead.
                        DXFWriter.WriteDXF(path + ext, main.dataSet.survey, main.dataSet.sideview, scale, dxf | DXFWriter.Options.SIDE);
                    }
                }
            }
            // Runs after a cancel too; any exception from Input.Disable is ignored.
            try
            {
                Input.Disable();
            }
            catch {}
        }

        private void menuSave_Click(object sender, System.EventArgs e)
        {
            // Closing without setting canceled makes Form_Closing perform the export.
            Close();
        }

        private void menuCancel_Click(object sender, System.EventArgs e)
        {
            canceled = true;
            Close();
        }



        private void checkBox_CheckStateChanged(object sender, EventArgs e)
        {
            // Suffixes matter only when two files are written, so their boxes are editable only
            // then.
            if (checkBoxPlan.Checked && checkBoxSide.Checked)
            {
                textSuffPlan.Enabled = true;
                textSuffSide.Enabled = true;
            }
            else
            {
                textSuffPlan.Enabled = false;
                textSuffSide.Enabled = false;
            }
            // The ReadOnly checks make each switch happen once, since both radio buttons raise
            // this event on one change: with 500 entered, choosing grid stores 500 and shows 1,
            // and choosing scale again puts 500 back.
            if (radioButtonGrid.Checked && !numericScale.ReadOnly)
            {
                actualScale = decimal.ToInt32(numericScale.Value);
                numericScale.Value = 1;
                numericScale.ReadOnly = true;
            }
            else if (radioButtonScale.Checked && numericScale.ReadOnly)
            {
                numericScale.Value = actualScale;
                numericScale.ReadOnly = false;
            }
            // A layer option can be changed only while its content is included.
            checkBoxShotLayer.Enabled = checkBoxShots.Checked;
            checkBoxXSLayer.Enabled = checkBoxXsection.Checked;
            checkBoxLabelLayer.Enabled = checkBoxLabels.Checked;
        }

        private void GraphicsForm_Activated(object sender, EventArgs e)
        {
            // Resetting here means only a Cancel during this showing suppresses the export.
            canceled = false;
            try
            {
                Input.Enable();
            }
            catch { }
        }
    }
}
