/*
 * Dialog for one compression setting from 0 to 4. OK writes the track bar back to the option map,
 * and Cancel closes without writing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using UI;

namespace UI
{
	public class APEActionInputForm : ActionInputForm
	{
		private GroupBox moCompressionBox = null;

		public APEActionInputForm(OptionMap foOptions, string fsTitle)
			: base(foOptions, fsTitle)
		{}


		/// <summary>
		/// Builds moControls and the mapping before calling the base version, which adds those
		/// controls to the form and loads their values.
		/// </summary>
		protected override void InitializeComponent()
		{
			moCompressionBox =  new GroupBox();

			TrackBar loCompressionBar = new TrackBar();
			loCompressionBar.Location = new Point(70,40);
			loCompressionBar.Size = new Size(300,25);
			loCompressionBar.Maximum = 4;
			loCompressionBar.Minimum = 0;
			loCompressionBar.TickFrequency = 1;
			loCompressionBar.TickStyle = System.Windows.Forms.TickStyle.BottomRight;

			moCompressionBox.Location = new Point(10,10);
			moCompressionBox.Name= "Compression Level";
			moCompressionBox.Text = "Compression Level ( 0 is lowest - 4 is best compression )";
			moCompressionBox.Size = new Size(430,100);
			moCompressionBox.FlatStyle = FlatStyle.Flat;
			moCompressionBox.Controls.AddRange(new System.Windows.Forms.Control[] {
						  WindowUtil.CreateLabel(new System.Drawing.Point(350, 25), "4", new System.Drawing.Size(20,18), 1),
						  WindowUtil.CreateLabel(new System.Drawing.Point(282, 25), "3", new System.Drawing.Size(20,18), 1),
						  WindowUtil.CreateLabel(new System.Drawing.Point(215, 25), "2", new System.Drawing.Size(20,18), 1),
						  WindowUtil.CreateLabel(new System.Drawing.Point(146, 25), "1", new System.Drawing.Size(20,18), 1),
						  WindowUtil.CreateLabel(new System.Drawing.Point(78, 25), "0", new System.Drawing.Size(20,18), 1),
						  loCompressionBar} );
			moControls = new Control[] {
					  WindowUtil.CreateButton(new System.Drawing.Point(370, 120), "Cancel", new System.Drawing.Size(70,20), 5, new System.EventHandler(this.Cancel_Clicked)), 
					  WindowUtil.CreateButton(new System.Drawing.Point(295, 120), "Default", new System.Drawing.Size(70,20), 5, new System.EventHandler(this.Default_Clicked)), 
					  WindowUtil.CreateButton(new System.Drawing.Point(220, 120), "OK", new System.Drawing.Size(70, 20), 5, new System.EventHandler(this.OK_Clicked)),
					 moCompressionBox};

			moControlMapping[APEOptionMap.COMPRESSION] = loCompressionBar;
			base.InitializeComponent();
			this.ClientSize = new System.Drawing.Size(450, 150); 
		}


		protected void OK_Clicked(object foSender, EventArgs foEventArgs)
		{
			this.WriteOptionMap();
			this.Close();
		}

		protected void Cancel_Clicked(object foSender, EventArgs foEventArgs)
		{
			this.Close();
		}

		protected void Default_Clicked(object foSender, EventArgs foEventArgs)
		{
			this.SetDefaultControls();
		}

	}


}
