/*
 * Edits one dbTask in a dialog. A binding source ties the name, executable, parameters, working
 * directory and the two check boxes straight to the task's properties. The list of action names
 * lives only in the list box and is copied back to Task.Actions when OK passes CheckFields.
 * CheckFields also runs in FormClosing, where a failure cancels the close and shows the collected
 * errors. Label and placeholder texts set by the designer are replaced in the constructor with
 * strings looked up through Program.r.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using brirolio.lib.wf.controls;

namespace brirolio.nnSync {
  public class formTask : Form {
    /// <summary>
    /// Holds the latest validation outcome; buttonOK_Click writes Task.Actions back only while it
    /// is true.
    /// </summary>
    bool canClose = true;

    /// <summary>
    /// Bound controls write into this object itself, so the caller reads the edits through this
    /// reference.
    /// </summary>
    public dbTask Task;

    private IContainer components = null;
    private TextBoxS tbName;
    private TableLayoutPanel tableLayoutPanel3;
    private Label lbName;
    private Label lbParameters;
    private Label lbWorkDir;
    private TableLayoutPanel tableLayoutPanel2;
    private Label lbExecutable;
    private TextBoxWithButton tbWorkDir;
    private TextBoxWithButton tbExecutable;
    private FlatButton buttonCancel;
    private FlatButton buttonOK;
    private Panel panel3;
    private TableLayoutPanel tableLayoutPanel1;
    private TextBoxS tbParameters;
    private BindingSource dbTaskBindingSource;
    private CheckBox runOnIdleCheckBox;
    private Label lbRunOnAction;
    private TableLayoutPanel tableLayoutPanel4;
    private CheckBox runAfterCopyCheckBox;
    private TableLayoutPanel panelActions;
    private Label lbRunOnIdle;
    private ListBox listActions;
    private Panel panel1;
    private FlatButton btnAdd;
    private FlatButton btnDelete;
    private ContextMenu menuAdd;

    public formTask( dbTask task = null) {
      InitializeComponent();
      AcceptButton = buttonOK;
      buttonOK.Select();

      if ( task == null ) {
        // A new task is built from a fixed default descriptor when the caller passes none.
        task = new dbTask( ",,,,True,True" );
      }
      Task = task;
      // The source is pointed at Task only after Task is set, so the bound controls show its
      // values; actions are unbound and are loaded separately.
      dbTaskBindingSource.DataSource = Task;
      fillActions();

      lbName.Text = R( "task_name" );
      lbExecutable.Text = R( "executable" );
      lbParameters.Text = R( "arguments" );
      lbWorkDir.Text = R( "working_dir" );
      lbRunOnIdle.Text = R( "run_on_idle" );
      lbRunOnAction.Text = R( "run_after_actions" );

      tbName.ShowText = R( "st_task_name" );
      tbExecutable.ShowText = R( "st_executable" );
      tbParameters.ShowText = R( "st_arguments" );
      tbWorkDir.ShowText = R( "st_working_dir" );

      btnAdd.Text = R( "add" );
      btnDelete.Text = R( "delete" );
      buttonCancel.Text = R( "cancel" );
    }

    static string R( string t ) { return Program.r( t, null ); }

    /// <summary>
    /// A null Task.Actions leaves the list empty; the buttons are then re-evaluated.
    /// </summary>
    private void fillActions() {
      listActions.Items.Clear();
      if ( Task.Actions != null ) {
        listActions.Items.AddRange( Task.Actions );
      }
      AdjustLook();
    }

    private void AdjustLook() {
      int idx = listActions.SelectedIndex;
      // Add stays enabled while fewer names are listed than Program.actions holds; with 3 actions
      // and 3 listed it is disabled.
      btnAdd.Enabled = listActions.Items.Count < Program.actions.Count;
      btnDelete.Enabled = idx >= 0;
    }

    private void tbName_TextChanged( object sender, EventArgs e ) {
      if ( !tbName.TextIsEmpty() ) {
        // An empty name leaves the previous title in place.
        Text = Application.ProductName + ": Task [" + tbName.Text + "]";
      }
    }

    private void buttonOK_Click( object sender, EventArgs e ) {
      canClose = CheckFields();
      if ( canClose ) {
        // An empty list is stored as null, the same case fillActions treats as no actions.
        if ( listActions.Items.Count > 0 ) {
          Task.Actions = new string [ listActions.Items.Count ];
          for ( int i = 0; i < listActions.Items.Count; i++ ) {
            Task.Actions[ i ] = listActions.Items[ i ].ToString();
          }
        } else {
          Task.Actions = null;
        }
      }
    }

    private string errMessage;
    /// <summary>
    /// Every failed check adds its own line to errMessage instead of stopping at the first. A name
    /// already in Program.tasks passes only when it maps to this same Task object, so an existing
    /// task keeps its own name.
    /// </summary>
    private bool CheckFields() {
      errMessage = "";
      bool res = true;

      if ( tbName.TextIsEmpty() ) {
        res = false;
        errMessage += "Task name is empty\n";
      } else {
        if ( Program.tasks.ContainsKey( tbName.Text ) &&
          Program.tasks[ tbName.Text ] != Task ) {
          res = false;
          errMessage += "Task name isn't unique\n";
        }
      }

      if ( tbExecutable.textBox.TextIsEmpty() ) {
        res = false;
        errMessage += "Executrable is empty\n";
      }

      return res;
    }

    private void formTask_FormClosing( object sender, FormClosingEventArgs e ) {
      // OK closes arrive here with DialogResult.OK (under Mono before buttonOK_Click runs), so the
      // fields are checked here too; closing from the title bar or with Cancel is never blocked.
      if ( DialogResult == DialogResult.OK ) {
        canClose = CheckFields();
        if ( !canClose ) {
          e.Cancel = true;
          Program.Message( errMessage );
        }
      }
    }

    private void tbExecutable_ButtonClick( object sender, EventArgs e ) {
      using ( OpenFileDialog dlg = new OpenFileDialog() ) {
        if ( !tbExecutable.textBox.TextIsEmpty() ) {
          dlg.InitialDirectory = Path.GetDirectoryName( tbExecutable.textBox.Text );
          dlg.FileName = tbExecutable.textBox.Text;
        }
        dlg.CheckFileExists = true;
        dlg.CheckPathExists = true;
        dlg.Multiselect = false;
        dlg.Title = "Choose executable file";
        if ( dlg.ShowDialog() == DialogResult.OK ) {
          tbExecutable.TextProp = dlg.FileName;

          // Choosing an executable always resets the working directory to its folder. It fills the
          // name only when the name is still empty.
          Task.WorkDir = Path.GetDirectoryName( dlg.FileName );
          if ( string.IsNullOrEmpty( Task.Name ) ) {
            Task.Name = Path.GetFileNameWithoutExtension( dlg.FileName );
          }
          tbParameters.Select();
        }
      }
    }

    private void tbWorkDir_ButtonClick( object sender, EventArgs e ) {
      using ( FolderBrowserDialog dlg = new FolderBrowserDialog() ) {
        if ( !tbWorkDir.textBox.TextIsEmpty() ) {
          // Macros are expanded so the dialog gets a real folder. The chosen path then replaces
          // the text as returned.
          dlg.SelectedPath = Program.macroParser.ExpandMacros( tbWorkDir.textBox.Text );
        }
        dlg.ShowNewFolderButton = true;
        dlg.Description = "Choose working directory folder";
        if ( dlg.ShowDialog() == DialogResult.OK ) {
          tbWorkDir.TextProp = dlg.SelectedPath;
        }
      }
    }

    private void buttonCancel_Click( object sender, EventArgs e ) {
      canClose = true;
    }

    private void runAfterCopyCheckBox_CheckedChanged( object sender, EventArgs e ) {
      panelActions.Visible = runAfterCopyCheckBox.Checked;
    }

    private void btnDelete_Click( object sender, EventArgs e ) {
      int idx = listActions.SelectedIndex;
      if ( idx >= 0 ) {
        listActions.Items.RemoveAt( idx );
        // Selection stays at the same position or moves to the new last item: with 3 items,
        // removing index 2 leaves 2 and selects min(2, 1) = 1. An emptied list gives -1 and
        // nothing is selected.
        idx = Math.Min( idx, listActions.Items.Count - 1 );
        if ( idx >= 0 ) {
          listActions.SelectedIndex = idx;
        }
      }
    }

    private void btnAdd_Click( object sender, EventArgs e ) {
      // One menu at a time: the previous one is released before a new one is made.
      if ( menuAdd != null ) {
        menuAdd.Dispose();
      }
      menuAdd = new ContextMenu();
      foreach ( dbAction a in Program.actions.Values ) {
        // Only names not yet listed are offered, so the menu never adds a duplicate.
        if ( !listActions.Items.Contains( a.name ) ) {
          menuAdd.MenuItems.Add( a.name, new EventHandler( mi_Click ) );
        }
      }
      menuAdd.MenuItems.Add( "-" );
      menuAdd.MenuItems.Add( "... new action", new EventHandler( mi_ClickAdd ) );
      menuAdd.Show( btnAdd, new Point( 0, btnAdd.Height ) );
    }

    void mi_Click( object sender, EventArgs e ) {
      MenuItem item = ( MenuItem )sender;
      listActions.Items.Add( item.Text );
    }

    void mi_ClickAdd( object sender, EventArgs e ) {
      // A null result adds nothing.
      dbAction a = Program.AddAction();
      if ( a != null ) {
        listActions.Items.Add( a.name );
      }
    }

    private void listActions_SelectedIndexChanged( object sender, EventArgs e ) {
      AdjustLook();
    }

    protected override void Dispose( bool disposing ) {
      if ( disposing && ( components != null ) ) {
        components.Dispose();
      }
      // menuAdd is not registered in components, so it is released here separately.
      if ( disposing && ( menuAdd != null ) ) {
        menuAdd.Dispose();
      }
      base.Dispose( disposing );
    }

    /// <summary>
    /// Builds the layout and binds controls to the dbTask properties Name, Executable, Parameters,
    /// WorkDir, RunAfterCopy and RunOnIdle. It must run before the constructor touches any control.
    /// </summary>
    private void InitializeComponent() {
      components = new Container();
      ComponentResourceManager resources = new ComponentResourceManager( typeof( formTask ) );
      tableLayoutPanel3 = new TableLayoutPanel();
      lbName = new Label();
      tbName = new TextBoxS();
      lbParameters = new Label();
      lbWorkDir = new Label();
      tableLayoutPanel2 = new TableLayoutPanel();
      lbRunOnAction = new Label();
      lbExecutable = new Label();
      tbWorkDir = new TextBoxWithButton();
      tbExecutable = new TextBoxWithButton();
      tbParameters = new TextBoxS();
      tableLayoutPanel4 = new TableLayoutPanel();
      runAfterCopyCheckBox = new CheckBox();
      panelActions = new TableLayoutPanel();
      listActions = new ListBox();
      panel1 = new Panel();
      btnAdd = new FlatButton();
      btnDelete = new FlatButton();
      runOnIdleCheckBox = new CheckBox();
      lbRunOnIdle = new Label();
      panel3 = new Panel();
      buttonCancel = new FlatButton();
      buttonOK = new FlatButton();
      tableLayoutPanel1 = new TableLayoutPanel();
      dbTaskBindingSource = new BindingSource( components );
      tableLayoutPanel3.SuspendLayout();
      tableLayoutPanel2.SuspendLayout();
      tableLayoutPanel4.SuspendLayout();
      panelActions.SuspendLayout();
      panel1.SuspendLayout();
      panel3.SuspendLayout();
      tableLayoutPanel1.SuspendLayout();
      ( ( ISupportInitialize )dbTaskBindingSource ).BeginInit();
      SuspendLayout();
      //
      // tableLayoutPanel3
      //
      tableLayoutPanel3.ColumnCount = 2;
      tableLayoutPanel3.ColumnStyles.Add( new ColumnStyle( SizeType.Percent, 36.24535F ) );
      tableLayoutPanel3.ColumnStyles.Add( new ColumnStyle( SizeType.Percent, 63.75465F ) );
      tableLayoutPanel3.Controls.Add( lbName, 0, 0 );
      tableLayoutPanel3.Controls.Add( tbName, 1, 0 );
      tableLayoutPanel3.Dock = DockStyle.Fill;
      tableLayoutPanel3.Location = new Point( 4, 4 );
      tableLayoutPanel3.Name = "tableLayoutPanel3";
      tableLayoutPanel3.RowCount = 1;
      tableLayoutPanel3.RowStyles.Add( new RowStyle( SizeType.Percent, 50F ) );
      tableLayoutPanel3.Size = new Size( 538, 34 );
      tableLayoutPanel3.TabIndex = 9;
      //
      // lbName
      //
      lbName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      lbName.AutoSize = true;
      lbName.Location = new Point( 3, 10 );
      lbName.Margin = new Padding( 3, 10, 3, 0 );
      lbName.Name = "lbName";
      lbName.Size = new Size( 189, 13 );
      lbName.TabIndex = 2;
      lbName.Text = "Task Name:";
      lbName.TextAlign = ContentAlignment.MiddleRight;
      //
      // tbName
      //
      tbName.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      tbName.DataBindings.Add( new Binding( "Text", dbTaskBindingSource, "Name", true ) );
      tbName.ForeColor = Color.Gray;
      tbName.Location = new Point( 198, 7 );
      tbName.Margin = new Padding( 3, 7, 3, 3 );
      tbName.Name = "tbName";
      tbName.ShowText = "Enter task name";
      tbName.Size = new Size( 337, 20 );
      tbName.TabIndex = 0;
      tbName.Text = "Enter task name";
      tbName.TextChanged += new EventHandler( tbName_TextChanged );
      //
      // lbParameters
      //
      lbParameters.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      lbParameters.AutoSize = true;
      lbParameters.Location = new Point( 3, 35 );
      lbParameters.Margin = new Padding( 3, 5, 3, 0 );
      lbParameters.Name = "lbParameters";
      lbParameters.Size = new Size( 189, 13 );
      lbParameters.TabIndex = 0;
      lbParameters.Text = "Parameters:";
      lbParameters.TextAlign = ContentAlignment.MiddleRight;
      //
      // lbWorkDir
      //
      lbWorkDir.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      lbWorkDir.AutoSize = true;
      lbWorkDir.Location = new Point( 3, 65 );
      lbWorkDir.Margin = new Padding( 3, 5, 3, 0 );
      lbWorkDir.Name = "lbWorkDir";
      lbWorkDir.Size = new Size( 189, 13 );
      lbWorkDir.TabIndex = 2;
      lbWorkDir.Text = "Working Directory:";
      lbWorkDir.TextAlign = ContentAlignment.MiddleRight;
      //
      // tableLayoutPanel2
      //
      tableLayoutPanel2.AutoScroll = true;
      tableLayoutPanel2.ColumnCount = 2;
      tableLayoutPanel2.ColumnStyles.Add( new ColumnStyle( SizeType.Percent, 36.24535F ) );
      tableLayoutPanel2.ColumnStyles.Add( new ColumnStyle( SizeType.Percent, 63.75465F ) );
      tableLayoutPanel2.Controls.Add( lbRunOnAction, 0, 4 );
      tableLayoutPanel2.Controls.Add( lbParameters, 0, 1 );
      tableLayoutPanel2.Controls.Add( lbWorkDir, 0, 2 );
      tableLayoutPanel2.Controls.Add( lbExecutable, 0, 0 );
      tableLayoutPanel2.Controls.Add( tbWorkDir, 1, 2 );
      tableLayoutPanel2.Controls.Add( tbExecutable, 1, 0 );
      tableLayoutPanel2.Controls.Add( tbParameters, 1, 1 );
      tableLayoutPanel2.Controls.Add( tableLayoutPanel4, 1, 4 );
      tableLayoutPanel2.Controls.Add( runOnIdleCheckBox, 1, 3 );
      tableLayoutPanel2.Controls.Add( lbRunOnIdle, 0, 3 );
      tableLayoutPanel2.Dock = DockStyle.Fill;
      tableLayoutPanel2.Location = new Point( 4, 45 );
      tableLayoutPanel2.Name = "tableLayoutPanel2";
      tableLayoutPanel2.RowCount = 6;
      tableLayoutPanel2.RowStyles.Add( new RowStyle( SizeType.Absolute, 30F ) );
      tableLayoutPanel2.RowStyles.Add( new RowStyle( SizeType.Absolute, 30F ) );
      tableLayoutPanel2.RowStyles.Add( new RowStyle( SizeType.Absolute, 30F ) );
      tableLayoutPanel2.RowStyles.Add( new RowStyle( SizeType.Absolute, 30F ) );
      tableLayoutPanel2.RowStyles.Add( new RowStyle( SizeType.Absolute, 30F ) );
      tableLayoutPanel2.RowStyles.Add( new RowStyle( SizeType.Absolute, 30F ) );
      tableLayoutPanel2.Size = new Size( 538, 202 );
      tableLayoutPanel2.TabIndex = 8;
      //
      // lbRunOnAction
      //
      lbRunOnAction.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      lbRunOnAction.AutoSize = true;
      lbRunOnAction.Location = new Point( 3, 125 );
      lbRunOnAction.Margin = new Padding( 3, 5, 3, 0 );
      lbRunOnAction.Name = "lbRunOnAction";
      lbRunOnAction.Size = new Size( 189, 13 );
      lbRunOnAction.TabIndex = 15;
      lbRunOnAction.Text = "Run After Actions:";
      lbRunOnAction.TextAlign = ContentAlignment.MiddleRight;
      //
      // lbExecutable
      //
      lbExecutable.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      lbExecutable.AutoSize = true;
      lbExecutable.Location = new Point( 3, 5 );
      lbExecutable.Margin = new Padding( 3, 5, 3, 0 );
      lbExecutable.Name = "lbExecutable";
      lbExecutable.Size = new Size( 189, 13 );
      lbExecutable.TabIndex = 10;
      lbExecutable.Text = "Executable:";
      lbExecutable.TextAlign = ContentAlignment.MiddleRight;
      //
      // tbWorkDir
      //
      tbWorkDir.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      tbWorkDir.BackColor = SystemColors.Control;
      tbWorkDir.ButtonImage = Properties.Resources.Dots2;
      tbWorkDir.DataBindings.Add( new Binding( "TextProp", dbTaskBindingSource, "WorkDir", true ) );
      tbWorkDir.Location = new Point( 198, 63 );
      tbWorkDir.Margin = new Padding( 3, 3, 0, 3 );
      tbWorkDir.MinimumSize = new Size( 150, 20 );
      tbWorkDir.Name = "tbWorkDir";
      tbWorkDir.ShowText = "Working directory";
      tbWorkDir.Size = new Size( 340, 24 );
      tbWorkDir.TabIndex = 3;
      tbWorkDir.TextProp = "";
      tbWorkDir.ButtonClick += new EventHandler( tbWorkDir_ButtonClick );
      //
      // tbExecutable
      //
      tbExecutable.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      tbExecutable.BackColor = SystemColors.Control;
      tbExecutable.ButtonImage = Properties.Resources.Dots2;
      tbExecutable.DataBindings.Add( new Binding( "TextProp", dbTaskBindingSource, "Executable", true ) );
      tbExecutable.Location = new Point( 198, 3 );
      tbExecutable.Margin = new Padding( 3, 3, 0, 3 );
      tbExecutable.MinimumSize = new Size( 150, 20 );
      tbExecutable.Name = "tbExecutable";
      tbExecutable.ShowText = "Executable file";
      tbExecutable.Size = new Size( 340, 24 );
      tbExecutable.TabIndex = 1;
      tbExecutable.TextProp = "";
      tbExecutable.ButtonClick += new EventHandler( tbExecutable_ButtonClick );
      //
      // tbParameters
      //
      tbParameters.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      tbParameters.DataBindings.Add( new Binding( "Text", dbTaskBindingSource, "Parameters", true ) );
      tbParameters.ForeColor = Color.Gray;
      tbParameters.Location = new Point( 198, 33 );
      tbParameters.Name = "tbParameters";
      tbParameters.ShowText = "Command line parameters";
      tbParameters.Size = new Size( 337, 20 );
      tbParameters.TabIndex = 2;
      tbParameters.Text = "Command line parameters";
      //
      // tableLayoutPanel4
      //
      tableLayoutPanel4.ColumnCount = 2;
      tableLayoutPanel4.ColumnStyles.Add( new ColumnStyle( SizeType.Percent, 13.0814F ) );
      tableLayoutPanel4.ColumnStyles.Add( new ColumnStyle( SizeType.Percent, 86.9186F ) );
      tableLayoutPanel4.Controls.Add( runAfterCopyCheckBox, 0, 0 );
      tableLayoutPanel4.Controls.Add( panelActions, 1, 0 );
      tableLayoutPanel4.Dock = DockStyle.Fill;
      tableLayoutPanel4.Location = new Point( 195, 120 );
      tableLayoutPanel4.Margin = new Padding( 0 );
      tableLayoutPanel4.Name = "tableLayoutPanel4";
      tableLayoutPanel4.RowCount = 1;
      tableLayoutPanel2.SetRowSpan( tableLayoutPanel4, 2 );
      tableLayoutPanel4.RowStyles.Add( new RowStyle( SizeType.Percent, 50F ) );
      tableLayoutPanel4.Size = new Size( 343, 82 );
      tableLayoutPanel4.TabIndex = 13;
      //
      // runAfterCopyCheckBox
      //
      runAfterCopyCheckBox.DataBindings.Add( new Binding( "Checked", dbTaskBindingSource, "RunAfterCopy", true ) );
      runAfterCopyCheckBox.Location = new Point( 3, 0 );
      runAfterCopyCheckBox.Margin = new Padding( 3, 0, 3, 3 );
      runAfterCopyCheckBox.Name = "runAfterCopyCheckBox";
      runAfterCopyCheckBox.Size = new Size( 23, 24 );
      runAfterCopyCheckBox.TabIndex = 12;
      runAfterCopyCheckBox.UseVisualStyleBackColor = true;
      runAfterCopyCheckBox.CheckedChanged += new EventHandler( runAfterCopyCheckBox_CheckedChanged );
      //
      // panelActions
      //
      panelActions.ColumnCount = 2;
      panelActions.ColumnStyles.Add( new ColumnStyle( SizeType.Percent, 61.96721F ) );
      panelActions.ColumnStyles.Add( new ColumnStyle( SizeType.Percent, 38.03279F ) );
      panelActions.Controls.Add( listActions, 0, 0 );
      panelActions.Controls.Add( panel1, 1, 0 );
      panelActions.Dock = DockStyle.Fill;
      panelActions.Location = new Point( 44, 0 );
      panelActions.Margin = new Padding( 0 );
      panelActions.Name = "panelActions";
      panelActions.RowCount = 1;
      panelActions.RowStyles.Add( new RowStyle( SizeType.Percent, 50F ) );
      panelActions.Size = new Size( 299, 82 );
      panelActions.TabIndex = 13;
      //
      // listActions
      //
      listActions.Dock = DockStyle.Fill;
      listActions.FormattingEnabled = true;
      listActions.Location = new Point( 3, 3 );
      listActions.Name = "listActions";
      listActions.Size = new Size( 179, 76 );
      listActions.TabIndex = 0;
      listActions.SelectedIndexChanged += new EventHandler( listActions_SelectedIndexChanged );
      //
      // panel1
      //
      panel1.Controls.Add( btnAdd );
      panel1.Controls.Add( btnDelete );
      panel1.Dock = DockStyle.Fill;
      panel1.Location = new Point( 185, 0 );
      panel1.Margin = new Padding( 0 );
      panel1.Name = "panel1";
      panel1.Size = new Size( 114, 82 );
      panel1.TabIndex = 1;
      //
      // btnAdd
      //
      btnAdd.FlatStyle = FlatStyle.Flat;
      btnAdd.ImageAlign = ContentAlignment.MiddleLeft;
      btnAdd.Location = new Point( 6, 4 );
      btnAdd.Name = "btnAdd";
      btnAdd.Size = new Size( 105, 23 );
      btnAdd.TabIndex = 5;
      btnAdd.Text = "Add";
      btnAdd.TextAlign = ContentAlignment.MiddleLeft;
      btnAdd.TextImageRelation = TextImageRelation.ImageBeforeText;
      btnAdd.UseVisualStyleBackColor = true;
      btnAdd.Click += new EventHandler( btnAdd_Click );
      //
      // btnDelete
      //
      btnDelete.FlatStyle = FlatStyle.Flat;
      btnDelete.ImageAlign = ContentAlignment.MiddleLeft;
      btnDelete.Location = new Point( 6, 33 );
      btnDelete.Name = "btnDelete";
      btnDelete.Size = new Size( 105, 23 );
      btnDelete.TabIndex = 6;
      btnDelete.Text = "Delete";
      btnDelete.TextAlign = ContentAlignment.MiddleLeft;
      btnDelete.TextImageRelation = TextImageRelation.ImageBeforeText;
      btnDelete.UseVisualStyleBackColor = true;
      btnDelete.Click += new EventHandler( btnDelete_Click );
      //
      // runOnIdleCheckBox
      //
      runOnIdleCheckBox.DataBindings.Add( new Binding( "Checked", dbTaskBindingSource, "RunOnIdle", true ) );
      runOnIdleCheckBox.Location = new Point( 198, 93 );
      runOnIdleCheckBox.Name = "runOnIdleCheckBox";
      runOnIdleCheckBox.Size = new Size( 26, 24 );
      runOnIdleCheckBox.TabIndex = 12;
      runOnIdleCheckBox.UseVisualStyleBackColor = true;
      //
      // lbRunOnIdle
      //
      lbRunOnIdle.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      lbRunOnIdle.AutoSize = true;
      lbRunOnIdle.Location = new Point( 3, 95 );
      lbRunOnIdle.Margin = new Padding( 3, 5, 3, 0 );
      lbRunOnIdle.Name = "lbRunOnIdle";
      lbRunOnIdle.Size = new Size( 189, 13 );
      lbRunOnIdle.TabIndex = 14;
      lbRunOnIdle.Text = "Run On Idle:";
      lbRunOnIdle.TextAlign = ContentAlignment.MiddleRight;
      //
      // panel3
      //
      panel3.Controls.Add( buttonCancel );
      panel3.Controls.Add( buttonOK );
      panel3.Dock = DockStyle.Fill;
      panel3.Location = new Point( 4, 254 );
      panel3.Name = "panel3";
      panel3.Size = new Size( 538, 34 );
      panel3.TabIndex = 6;
      //
      // buttonCancel
      //
      buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      buttonCancel.DialogResult = DialogResult.Cancel;
      buttonCancel.FlatStyle = FlatStyle.Flat;
      buttonCancel.ImageAlign = ContentAlignment.MiddleLeft;
      buttonCancel.Location = new Point( 322, 3 );
      buttonCancel.Name = "buttonCancel";
      buttonCancel.Size = new Size( 100, 28 );
      buttonCancel.TabIndex = 4;
      buttonCancel.Text = "Cancel";
      buttonCancel.TextAlign = ContentAlignment.MiddleLeft;
      buttonCancel.TextImageRelation = TextImageRelation.ImageBeforeText;
      buttonCancel.UseVisualStyleBackColor = true;
      buttonCancel.Click += new EventHandler( buttonCancel_Click );
      //
      // buttonOK
      //
      buttonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      buttonOK.DialogResult = DialogResult.OK;
      buttonOK.FlatStyle = FlatStyle.Flat;
      buttonOK.ImageAlign = ContentAlignment.MiddleLeft;
      buttonOK.Location = new Point( 433, 3 );
      buttonOK.Name = "buttonOK";
      buttonOK.Size = new Size( 100, 28 );
      buttonOK.TabIndex = 5;
      buttonOK.Text = "OK";
      buttonOK.TextAlign = ContentAlignment.MiddleLeft;
      buttonOK.TextImageRelation = TextImageRelation.ImageBeforeText;
      buttonOK.UseVisualStyleBackColor = true;
      buttonOK.Click += new EventHandler( buttonOK_Click );
      //
      // tableLayoutPanel1
      //
      tableLayoutPanel1.CellBorderStyle = TableLayoutPanelCellBorderStyle.Single;
      tableLayoutPanel1.ColumnCount = 1;
      tableLayoutPanel1.ColumnStyles.Add( new ColumnStyle( SizeType.Percent, 100F ) );
      tableLayoutPanel1.Controls.Add( panel3, 0, 2 );
      tableLayoutPanel1.Controls.Add( tableLayoutPanel2, 0, 1 );
      tableLayoutPanel1.Controls.Add( tableLayoutPanel3, 0, 0 );
      tableLayoutPanel1.Dock = DockStyle.Fill;
      tableLayoutPanel1.Location = new Point( 0, 0 );
      tableLayoutPanel1.Name = "tableLayoutPanel1";
      tableLayoutPanel1.RowCount = 3;
      tableLayoutPanel1.RowStyles.Add( new RowStyle( SizeType.Absolute, 40F ) );
      tableLayoutPanel1.RowStyles.Add( new RowStyle( SizeType.Percent, 100F ) );
      tableLayoutPanel1.RowStyles.Add( new RowStyle( SizeType.Absolute, 40F ) );
      tableLayoutPanel1.Size = new Size( 546, 292 );
      tableLayoutPanel1.TabIndex = 1;
      //
      // dbTaskBindingSource
      //
      dbTaskBindingSource.DataSource = typeof( dbTask );
      //
      // formTask
      //
      AutoScaleDimensions = new SizeF( 6F, 13F );
      AutoScaleMode = AutoScaleMode.Font;
      ClientSize = new Size( 546, 292 );
      Controls.Add( tableLayoutPanel1 );
      Icon = ( Icon )resources.GetObject( "$this.Icon" );
      MinimumSize = new Size( 521, 330 );
      Name = "formTask";
      StartPosition = FormStartPosition.CenterParent;
      Text = "nnSync: Task";
      FormClosing += new FormClosingEventHandler( formTask_FormClosing );
      tableLayoutPanel3.ResumeLayout( false );
      tableLayoutPanel3.PerformLayout();
      tableLayoutPanel2.ResumeLayout( false );
      tableLayoutPanel2.PerformLayout();
      tableLayoutPanel4.ResumeLayout( false );
      panelActions.ResumeLayout( false );
      panel1.ResumeLayout( false );
      panel3.ResumeLayout( false );
      tableLayoutPanel1.ResumeLayout( false );
      ( ( ISupportInitialize )dbTaskBindingSource ).EndInit();
      ResumeLayout( false );
    }
  }
}
