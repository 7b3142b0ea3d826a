using System;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;

namespace PocketTopo
{
	internal partial class ToporobotForm : Form
	{
		private ToporobotExp exporter;

		private bool canceled = false;

		internal ToporobotForm(ToporobotExp exporter)
		{
			this.exporter = exporter;
			InitializeComponent();
			try
			{
				Input.Enable();
			}
			catch
			{ }
		}

		private void Form_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Save runs from Closing, so closing by any means other than Cancel starts the export.
			if (!canceled)
			{
				saveFileDialog.FileName = System.IO.Path.GetFileNameWithoutExtension(Config.actualFile);
				DialogResult dr = DialogResult.OK;
				string inName = null;
				// When merging, the chosen input file is also offered as the output name, so by
				// default the merge overwrites it.
				if (checkBoxAdd.Checked)
				{
					dr = openFileDialog.ShowDialog();
					inName = openFileDialog.FileName;
					saveFileDialog.FileName = inName;
				}
				if (dr == DialogResult.OK)
				{
					dr = saveFileDialog.ShowDialog();
					if (dr == DialogResult.OK)
					{
						// Code and trip indices are ignored for merges only in the UI; the
						// exporter still receives them.
						exporter.WriteExport(inName, saveFileDialog.FileName, decimal.ToInt32(numericCode.Value), decimal.ToInt32(numericTrip.Value), this.checkBoxAutoDecl.Checked, this.checkBoxManDecl.Checked, this.checkBoxGuidelines.Checked, this.checkBoxVertical.Checked);
					}
				}
			}
			try
			{
				Input.Disable();
			}
			catch
			{ }
		}

		private void menuCancel_Click(object sender, EventArgs e)
		{
			canceled = true;
			Close();
		}

		private void menuSave_Click(object sender, EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Code and trip numbers are disabled while merging into an existing file.
		/// </summary>
		private void CheckEnable()
		{
			bool b = !checkBoxAdd.Checked;
			labelCode.Enabled = b;
			labelTrip.Enabled = b;
			numericCode.Enabled = b;
			numericTrip.Enabled = b;
		}

		private void checkBoxAdd_CheckStateChanged(object sender, EventArgs e)
		{
			CheckEnable();
		}
	}
}
