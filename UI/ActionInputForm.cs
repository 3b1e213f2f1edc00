/*
 * Base dialog that binds controls to option keys. A subclass override builds moControls and fills
 * moControlMapping, then calls the base version, which lays out the form and copies the map's
 * values into the controls. WriteOptionMap copies control values back into the same map, and
 * ShowActionInput returns that map after the modal dialog closes. Radio buttons and check boxes
 * store "True" or "False", track bars store their integer value, and any other control stores its
 * Text.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Imaging;

namespace UI
{
	public abstract class ActionInputForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.Container moComponents = null;
		protected Hashtable moControlMapping = null;
		protected OptionMap moOptions = null;
		protected Control[] moControls = null;
		protected string msTitle = null;

		public ActionInputForm(OptionMap foOptions, string fsTitle)
		{
			// Created before InitializeComponent because the virtual call lets a subclass fill the
			// mapping before the subclass's own constructor body runs.
			moControlMapping = new Hashtable();
			moOptions = foOptions;
			msTitle = fsTitle;
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
				if (moComponents != null) 
					moComponents.Dispose();
			base.Dispose(disposing);
		}


		/// <summary>
		/// moControls must already be set by the override. SetControls runs last so the controls
		/// just added show the map's values.
		/// </summary>
		protected virtual void InitializeComponent()
		{
			//
			// Text
			//
			this.ForeColor = Color.Black;
			this.Name = "ActionInputForm";
			this.Text = GetTitle();
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ClientSize = new System.Drawing.Size(500, 400);
			this.MinimizeBox = false;
			this.MaximizeBox = false;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.BackColor = WindowUtil.BACKCOLOR;
			this.Font = new System.Drawing.Font("Verdana", 9);
			this.Controls.AddRange(this.moControls);
			this.ShowInTaskbar = false;
			this.SetControls();
		}


		public OptionMap ShowActionInput()
		{
			this.ShowDialog();
			// Returns the same map that was passed in, changed only if WriteOptionMap ran.
			return moOptions;
		}

		protected string GetTitle()
		{
			return msTitle;
		}


		protected void SetControls()
		{


			foreach(Object oKey in moControlMapping.Keys)
			{
				string sKey = (string)oKey;
				Control oControl = (Control)moControlMapping[sKey];
				if (oControl is RadioButton)
				{
					string lsValue = (string)moOptions[sKey];
					// The comparison ignores case, so the "True" written by WriteOptionMap reads
					// back as checked. Null or any other text unchecks the control.
					if (lsValue != null && lsValue.ToUpper().Equals("TRUE"))
						((RadioButton)oControl).Checked = true;
					else
						((RadioButton)oControl).Checked = false;
				}
				else if (oControl is CheckBox)
				{
					string lsValue = (string)moOptions[sKey];
					if (lsValue != null && lsValue.ToUpper().Equals("TRUE"))
						((CheckBox)oControl).Checked = true;
					else
						((CheckBox)oControl).Checked = false;
				} 
				else if (oControl is TrackBar)
				{
					string lsValue = (string)moOptions[sKey];
					// A null or empty value leaves the bar at its current position.
					if (lsValue != null && lsValue.Length > 0)
						((TrackBar)oControl).Value =  int.Parse(lsValue);
				}
				else
					oControl.Text = (string)moOptions[sKey];
			}
		}


		/// <summary>
		/// Shows the defaults from a new map of the same kind, so the shared map takes them
		/// only on OK and keeps its own values if Cancel is pressed next.
		/// </summary>
		protected void SetDefaultControls()
		{
			OptionMap loOptions = moOptions;
			moOptions = (OptionMap)Activator.CreateInstance(loOptions.GetType());
			moOptions.SetDefaults();
			SetControls();
			// Restoring the original map means a later OK writes the defaults now on screen into
			// it.
			moOptions = loOptions;
		}


		protected void WriteOptionMap()
		{
			foreach(Object oKey in moControlMapping.Keys)
			{
				string sKey = (string)oKey;
				Control oControl = (Control)moControlMapping[sKey];
				if (oControl is RadioButton)
					moOptions[sKey] = ((RadioButton)oControl).Checked.ToString();
				else if (oControl is CheckBox)
					moOptions[sKey] = ((CheckBox)oControl).Checked.ToString();
				else if (oControl is TrackBar)
					moOptions[sKey] = ((TrackBar)oControl).Value.ToString();
				else
					moOptions[sKey] = oControl.Text;
			}
		}

	}
}
