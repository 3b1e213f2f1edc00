/*
 * Builds the general-settings dialog, with a CDDB group holding an auto-query checkbox and a
 * server box, and an output group holding directory and format boxes plus a Browse button. Each
 * editable control is keyed in moControlMapping by a MainOptionMap key. OK writes the option map
 * and closes, and Cancel closes without writing.
 */
using System;
using System.Windows.Forms;

namespace UI
{
	public class OptionActionInputForm : ActionInputForm
	{
		private GroupBox			moFreeDB;
		private GroupBox			moOutputOptions;

		public OptionActionInputForm(OptionMap foOptions, string fsTitle): 
			base(foOptions, fsTitle)
		{
		}

		/// <summary>
		/// Controls are added to moControlMapping before the group boxes read them back by key.
		/// </summary>
		protected override void InitializeComponent()
		{
			moOutputOptions = new GroupBox();
			moFreeDB = new GroupBox();

			Label oOutputNote	=
				WindowUtil.CreateLabel(
				new System.Drawing.Point(140, 90),
				"Supports substitution. %A will be replaced with Artist. %Y represents year. %G is genre. %T is track name. %L is album name.",
				new System.Drawing.Size(310, 50),
				FlatStyle.Flat);
			oOutputNote.Font	= new System.Drawing.Font("Verdana", 7.5f, System.Drawing.FontStyle.Italic);

			CheckBox loQueryCDDB = new CheckBox();
			loQueryCDDB.Location = new System.Drawing.Point(140, 20);
			loQueryCDDB.Size = new System.Drawing.Size(15, 15);
			loQueryCDDB.FlatStyle = FlatStyle.System;

			moControlMapping.Add(MainOptionMap.QUERYCDDB,
				loQueryCDDB);
			moControlMapping.Add(MainOptionMap.OUTDIR,
				WindowUtil.CreateTextBox(
				new System.Drawing.Point(140, 20), "Output Directory",
				new System.Drawing.Size(200, 16), FlatStyle.Flat));
			moControlMapping.Add(MainOptionMap.WEBADDR,
				WindowUtil.CreateTextBox(
				new System.Drawing.Point(140, 48), "Default CDDB Server",
				new System.Drawing.Size(200, 16), FlatStyle.Flat));
			moControlMapping.Add(MainOptionMap.OUTPUTFORMAT,
				WindowUtil.CreateTextBox(
				new System.Drawing.Point(140, 58), "Output Format",
				new System.Drawing.Size(200, 16), FlatStyle.Flat));

			moFreeDB.Location	= new System.Drawing.Point(5, 5);
			moFreeDB.Name		= "CDDB Options";
			moFreeDB.Text		= "CDDB Options";
			moFreeDB.Size		= new System.Drawing.Size(490, 185);
			moFreeDB.FlatStyle  = FlatStyle.System;
			moFreeDB.Controls.AddRange(
				new Control[] 
				{ 
					(Control)this.moControlMapping[MainOptionMap.WEBADDR],
						WindowUtil.CreateLabel(
						new System.Drawing.Point(7, 50),
						"Default CDDB Server:",
						new System.Drawing.Size(131, 30),
						FlatStyle.Flat),
					(Control)this.moControlMapping[MainOptionMap.QUERYCDDB],
						WindowUtil.CreateLabel(
						new System.Drawing.Point(7, 20),
						"AutoQuery CDDB:",
						new System.Drawing.Size(131, 30),
						FlatStyle.Popup)
				} );

			moOutputOptions.Location	= new System.Drawing.Point(5, 200);
			moOutputOptions.Name		= "Output Options";
			moOutputOptions.Text		= "Output Options";
			moOutputOptions.Size		= new System.Drawing.Size(490, 160);
			moOutputOptions.FlatStyle	= FlatStyle.System;
			moOutputOptions.Controls.AddRange(
				new Control[] 
				{ 
					oOutputNote,
					(Control)this.moControlMapping[MainOptionMap.OUTPUTFORMAT],
					WindowUtil.CreateLabel(
						new System.Drawing.Point(7, 62),
						"Output Format:",
						new System.Drawing.Size(131, 30),
						FlatStyle.Standard),
					(Control)this.moControlMapping[MainOptionMap.OUTDIR],
					WindowUtil.CreateLabel(
						new System.Drawing.Point(7, 22),
						"Output Directory:",
						new System.Drawing.Size(131, 30),
						FlatStyle.Standard),
					WindowUtil.CreateButton(
						new System.Drawing.Point(345, 21), "Browse",
						new System.Drawing.Size(60, 20),
						FlatStyle.Flat,
						new EventHandler(this.Browse_Clicked))
				} );
				
			moControls = new Control[]
				{
					WindowUtil.CreateButton(
						new System.Drawing.Point(425, 375), "Cancel", new System.Drawing.Size(70, 20),
						FlatStyle.Flat,
						new EventHandler(this.Cancel_Clicked)),
					WindowUtil.CreateButton(
						new System.Drawing.Point(350, 375), "OK", new System.Drawing.Size(70, 20),
						FlatStyle.Flat,
						new EventHandler(this.OK_Clicked)),
					moOutputOptions,
					moFreeDB
				};

			base.InitializeComponent();
		}

		protected void OK_Clicked(object foSender, System.EventArgs foEventArgs)
		{
			WriteOptionMap();
			Close();
		}

		/// <summary>
		/// Opens at the typed path, and changes the box only on OK.
		/// </summary>
		protected void Browse_Clicked(object foSender, System.EventArgs foEventArgs)
		{
			FolderBrowserDialog		oFolderBrowserDialog = new FolderBrowserDialog();
			oFolderBrowserDialog.SelectedPath	=
				((TextBox)moControlMapping[MainOptionMap.OUTDIR]).Text;
			if (oFolderBrowserDialog.ShowDialog() == DialogResult.OK)
				((TextBox)moControlMapping[MainOptionMap.OUTDIR]).Text	= 
					oFolderBrowserDialog.SelectedPath;
			// The dialog is disposed on both outcomes, after any chosen path has been copied into
			// the box.
			oFolderBrowserDialog.Dispose();
		}

		protected void Cancel_Clicked(object foSender, System.EventArgs foEventArgs)
		{
			Close();
		}
	}
}
