/*
 * A dialog that edits one dbAction in place, exposed as Action. The constructor copies the
 * action's fields into the controls. When the dialog closes with OK, the FormClosing handler
 * checks the fields, then writes them back into the same object. The operation is kept as the text
 * of the checked radio button.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using brirolio.lib.wf.controls;

namespace brirolio.nnSync {
  public class formAction : Form {
    public dbAction Action { get; private set; }

    private IContainer components = null;
    private TableLayoutPanel tableLayoutPanel1;
    private TableLayoutPanel tableLayoutPanel2;
    private TableLayoutPanel panelOperation;
    private TextBoxS tbName;
    private FlatRadioButton rbCopy;
    private FlatRadioButton rbMove;
    private FlatRadioButton rbSync;
    private FlatRadioButton rbUpload;
    private TextBoxS tbSrcFolder;
    private TextBoxWithButton tbFolder;
    private TextBoxS tbSort;
    private TextBoxS tbFname;
    private TextBoxS tbMasks;
    private Panel panel3;
    private FlatButton buttonCancel;
    private FlatButton buttonOK;

    public formAction( dbAction a ) {
      InitializeComponent();
      AcceptButton = buttonOK;

      if ( a == null ) {
        // ",Copy,,,,," splits into seven fields: an empty name, the operation Copy, and empty
        // values for the rest.
        a = new dbAction( ",Copy,,,,," );
      }
      Action = a;

      tbName.Text = a.name;
      ( Array.Find( Operations(), r => r.Text == a.operation ) ?? rbCopy ).Checked = true;
      tbSrcFolder.Text = a.srcFolder;
      tbFolder.TextProp = a.folder;
      tbSort.Text = a.sort;
      tbFname.Text = a.fname;
      tbMasks.Text = a.masks;
    }

    // The radio buttons' texts are the operation words Performer compares.
    private FlatRadioButton[] Operations() {
      // The order must match the operations array in InitializeComponent, which gives each button
      // its text by index.
      return new FlatRadioButton[] { rbCopy, rbMove, rbSync, rbUpload };
    }

    private void tbName_TextChanged( object sender, EventArgs e ) {
      // The title changes only for a non-empty name, so clearing the box keeps the last title.
      if ( tbName.Text.Length > 0 ) {
        Text = Application.ProductName + ": Action [" + tbName.Text + "]";
      }
    }

    private string errMessage;
    private bool CheckFields() {
      errMessage = "";
      bool res = true;

      // Text, not TextIsEmpty(): a focused empty box has no hint text in it.
      if ( tbName.Text.Length == 0 ) {
        res = false;
        errMessage += "Action name is empty\n";
      } else {
        // The check compares references. The name this very action already holds passes, so
        // editing without renaming works; another action under that name is rejected.
        if ( Program.actions.ContainsKey( tbName.Text ) &&
          Program.actions[ tbName.Text ] != Action ) {
          res = false;
          errMessage += "Action name isn't unique\n";
        }
      }

      return res;
    }

    private void formAction_FormClosing( object sender, FormClosingEventArgs e ) {
      // As formTask: OK closes arrive here with DialogResult.OK (under Mono before OK's click
      // handler would run), so the fields are checked and written back here.
      if ( DialogResult == DialogResult.OK ) {
        if ( !CheckFields() ) {
          // Cancelling the close keeps the dialog open with the user's input, so the fields can be
          // corrected.
          e.Cancel = true;
          Program.Message( errMessage );
          return;
        }
        Action.name = tbName.Text;
        Action.operation = Array.Find( Operations(), r => r.Checked ).Text;
        Action.srcFolder = tbSrcFolder.Text;
        Action.folder = tbFolder.TextProp;
        Action.sort = tbSort.Text;
        Action.fname = tbFname.Text;
        Action.masks = tbMasks.Text;
      }
    }

    private void tbFolder_ButtonClick( object sender, EventArgs e ) {
      using ( FolderBrowserDialog dlg = new FolderBrowserDialog() ) {
        if ( !tbFolder.textBox.TextIsEmpty() ) {
          // Macros in the stored folder are expanded so the browser opens the real path. A newly
          // chosen folder is written back as the plain path, without macros.
          dlg.SelectedPath = Program.macroParser.ExpandMacros( tbFolder.textBox.Text );
        }
        dlg.ShowNewFolderButton = true;
        dlg.Description = "Choose the folder on the computer";
        if ( dlg.ShowDialog() == DialogResult.OK ) {
          tbFolder.TextProp = dlg.SelectedPath;
        }
      }
    }

    protected override void Dispose( bool disposing ) {
      if ( disposing && ( components != null ) ) {
        components.Dispose();
      }
      base.Dispose( disposing );
    }

    /// <summary>
    /// Builds a caption and field grid above an OK/Cancel bar. OK and Cancel close the form only
    /// through their DialogResult, and checking happens in formAction_FormClosing.
    /// </summary>
    private void InitializeComponent() {
      tableLayoutPanel1 = new TableLayoutPanel();
      tableLayoutPanel2 = new TableLayoutPanel();
      panelOperation = new TableLayoutPanel();
      tbName = new TextBoxS();
      rbCopy = new FlatRadioButton();
      rbMove = new FlatRadioButton();
      rbSync = new FlatRadioButton();
      rbUpload = new FlatRadioButton();
      tbSrcFolder = new TextBoxS();
      tbFolder = new TextBoxWithButton();
      tbSort = new TextBoxS();
      tbFname = new TextBoxS();
      tbMasks = new TextBoxS();
      panel3 = new Panel();
      buttonCancel = new FlatButton();
      buttonOK = new FlatButton();
      tableLayoutPanel1.SuspendLayout();
      tableLayoutPanel2.SuspendLayout();
      panelOperation.SuspendLayout();
      panel3.SuspendLayout();
      SuspendLayout();
      //
      // tableLayoutPanel2: a caption and a field on each row
      //
      string[] captions = { "Action Name:", "Operation:", "Device Folder:", "Computer Folder:",
        "Sub-folder Pattern:", "File Name Pattern:", "Masks:" };
      Control[] fields = { tbName, panelOperation, tbSrcFolder, tbFolder, tbSort, tbFname, tbMasks };
      tableLayoutPanel2.ColumnCount = 2;
      tableLayoutPanel2.ColumnStyles.Add( new ColumnStyle( SizeType.Percent, 30F ) );
      tableLayoutPanel2.ColumnStyles.Add( new ColumnStyle( SizeType.Percent, 70F ) );
      tableLayoutPanel2.Dock = DockStyle.Fill;
      tableLayoutPanel2.RowCount = captions.Length;
      for ( int i = 0; i < captions.Length; i++ ) {
        Label lb = new Label();
        lb.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        lb.AutoSize = true;
        lb.Margin = new Padding( 3, 8, 3, 0 );
        lb.Text = captions[ i ];
        lb.TextAlign = ContentAlignment.MiddleRight;
        tableLayoutPanel2.RowStyles.Add( new RowStyle( SizeType.Absolute, 30F ) );
        tableLayoutPanel2.Controls.Add( lb, 0, i );
        tableLayoutPanel2.Controls.Add( fields[ i ], 1, i );
        fields[ i ].Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        fields[ i ].Margin = new Padding( 3, 4, 3, 2 );
        fields[ i ].TabIndex = i;
      }
      tbName.ShowText = "Enter action name";
      tbName.TextChanged += new EventHandler( tbName_TextChanged );
      tbSrcFolder.ShowText = "Folder on the device, e.g. Phone\\DCIM";
      tbFolder.BackColor = SystemColors.Control;
      tbFolder.ButtonImage = Properties.Resources.Dots2;
      tbFolder.MinimumSize = new Size( 150, 20 );
      tbFolder.Size = new Size( 340, 24 );
      tbFolder.ShowText = "Folder on the computer, macros allowed";
      tbFolder.ButtonClick += new EventHandler( tbFolder_ButtonClick );
      tbSort.ShowText = "Sub-folder, e.g. {fYYYY}\\{fMM}";
      tbFname.ShowText = "File name, empty keeps the name";
      tbMasks.ShowText = "Masks, e.g. *.jpg,*.mp4; empty: every file";
      //
      // panelOperation
      //
      panelOperation.ColumnCount = 4;
      panelOperation.Height = 24;
      panelOperation.RowCount = 1;
      panelOperation.RowStyles.Add( new RowStyle( SizeType.Percent, 100F ) );
      string[] operations = { "Copy", "Move", "Sync", "Upload" };
      FlatRadioButton[] radios = Operations();
      for ( int i = 0; i < radios.Length; i++ ) {
        panelOperation.ColumnStyles.Add( new ColumnStyle( SizeType.Percent, 25F ) );
        panelOperation.Controls.Add( radios[ i ], i, 0 );
        radios[ i ].Dock = DockStyle.Fill;
        radios[ i ].Margin = new Padding( 0, 0, 2, 0 );
        radios[ i ].Text = operations[ i ];
        radios[ i ].TextAlign = ContentAlignment.MiddleCenter;
      }
      //
      // panel3
      //
      panel3.Controls.Add( buttonCancel );
      panel3.Controls.Add( buttonOK );
      panel3.Dock = DockStyle.Fill;
      panel3.Size = new Size( 538, 34 );
      //
      // buttonCancel
      //
      buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      buttonCancel.DialogResult = DialogResult.Cancel;
      buttonCancel.Name = "buttonCancel";
      buttonCancel.Location = new Point( 322, 3 );
      buttonCancel.Size = new Size( 100, 28 );
      buttonCancel.TabIndex = 8;
      buttonCancel.Text = "Cancel";
      //
      // buttonOK
      //
      buttonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      buttonOK.DialogResult = DialogResult.OK;
      buttonOK.Name = "buttonOK";
      buttonOK.Location = new Point( 433, 3 );
      buttonOK.Size = new Size( 100, 28 );
      buttonOK.TabIndex = 7;
      buttonOK.Text = "OK";
      //
      // tableLayoutPanel1
      //
      tableLayoutPanel1.CellBorderStyle = TableLayoutPanelCellBorderStyle.Single;
      tableLayoutPanel1.ColumnCount = 1;
      tableLayoutPanel1.ColumnStyles.Add( new ColumnStyle( SizeType.Percent, 100F ) );
      tableLayoutPanel1.Controls.Add( tableLayoutPanel2, 0, 0 );
      tableLayoutPanel1.Controls.Add( panel3, 0, 1 );
      tableLayoutPanel1.Dock = DockStyle.Fill;
      tableLayoutPanel1.RowCount = 2;
      tableLayoutPanel1.RowStyles.Add( new RowStyle( SizeType.Percent, 100F ) );
      tableLayoutPanel1.RowStyles.Add( new RowStyle( SizeType.Absolute, 40F ) );
      //
      // formAction
      //
      AutoScaleDimensions = new SizeF( 6F, 13F );
      AutoScaleMode = AutoScaleMode.Font;
      ClientSize = new Size( 546, 262 );
      Controls.Add( tableLayoutPanel1 );
      MinimumSize = new Size( 521, 300 );
      Name = "formAction";
      StartPosition = FormStartPosition.CenterParent;
      Text = "nnSync: Action";
      FormClosing += new FormClosingEventHandler( formAction_FormClosing );
      panelOperation.ResumeLayout( false );
      tableLayoutPanel2.ResumeLayout( false );
      panel3.ResumeLayout( false );
      tableLayoutPanel1.ResumeLayout( false );
      ResumeLayout( false );
    }
  }
}
