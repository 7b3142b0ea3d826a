using System;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;

namespace PocketTopo
{
	internal partial class TripForm : Form
	{
		/// <summary>
		/// Null trip means the form edits the defaults for the next new trip, kept in Config,
		/// instead of an existing trip.
		/// </summary>
		private Trip   trip;
		private Survey survey;
		private bool   canceled = false;

		private Angle decl;
		private bool  auto;

		// new data
		internal TripForm(Trip trip, Survey survey, bool writable)
		{
			InitializeComponent();
			this.trip = trip;
			this.survey = survey;

			dateTimePicker.Enabled = writable;

			textDecl.ReadOnly = !writable;
			textComment.ReadOnly = !writable;
			checkBoxAuto.Enabled = false;
			canceled = !writable;

			DateTime date;

			if (trip == null)
			{
				date = Config.tripDate;
				// A stored declination of short.MinValue marks automatic declination in the
				// preferences.
				if ((int)Config.declCorr == short.MinValue)
				{
					decl = 0;
					auto = true;
				}
				else
				{
					decl = Config.declCorr;
					auto = false;
				}

				if (auto)
					decl = 0;

				textComment.Text = Config.tripComment;
				textNextId.Text = Config.nextId.ToString();
				textNextId.Visible = true;
				labelNextId.Visible = true;
				menuNew.Enabled = true;
			}
			else
			{
				date = trip.Date;
				decl = trip.DeclCorr;
				auto = trip.AutoDecl;

				textComment.Text = trip.Comment;
				textNextId.Visible = false;
				labelNextId.Visible = false;
				menuNew.Enabled = false;
			}

			dateTimePicker.Value = date;

			// Automatic declination needs the survey's reference base, so the survey is updated
			// first when it is not yet known.
			if (auto && (survey.refBase == null))
				survey.Update();
			textDecl.Text = Trip.GetAng(Trip.GetDeclination(auto, decl, date, survey.refBase));
			if (auto)
			{
				checkBoxAuto.Checked = true;
				textDecl.ReadOnly = true;
			}
			else
				checkBoxAuto.Checked = false;

			// Input.Enable failures are ignored so the dialog still opens without it.
			if (writable)
				try
				{
					Input.Enable();
				}
				catch
				{ }
			}

		private void Form_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Nothing is stored when the form is read-only or was canceled; Input is disabled in
			// either case.
			if (!canceled)
			{
				DateTime date = dateTimePicker.Value;
				Angle decl = 0;
				this.auto = checkBoxAuto.Checked;
				Trip.SetAng(ref decl, textDecl.Text);
				string comment = textComment.Text;

				if (trip == null)
				{
					ID id = new ID(textNextId.Text);
					// save values in preferences
					Config.tripDate = date;
					// 32768 is stored as the automatic marker; the constructor compares
					// Config.declCorr cast to int against short.MinValue.
					Config.declCorr = ((this.auto) ? (Angle)32768 : decl);
					Config.tripComment = comment;
					Config.nextId = id;
				}
				else
				{
					survey.ChangeTrip(trip, date, auto, decl, comment);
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

		private void menuNew_Click(object sender, EventArgs e)
		{
			dateTimePicker.Value = DateTime.Today;
			textComment.Text = "";
		}

		/// <summary>
		/// Shared handler for date and auto checkbox changes, so the shown automatic value follows
		/// the picked date.
		/// </summary>
		private void CheckDecl(object sender, EventArgs e)
		{
			// Does nothing while the checkbox is disabled, which the constructor sets.
			if (checkBoxAuto.Enabled)
			{
				if (checkBoxAuto.Checked)
				{
					textDecl.ReadOnly = true;
					if (survey.refBase == null)
						survey.Update();
					textDecl.Text = Trip.GetAng(Trip.GetDeclination(true, decl, dateTimePicker.Value, survey.refBase));
				}
				else
				{
					textDecl.ReadOnly = false;
					textDecl.Text = Trip.GetAng(decl);
				}
			}
		}
	}
}
