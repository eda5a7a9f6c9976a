/*
 * A dialog that edits one dbDevice in place: its name, its use flag and its ordered list of action
 * names, with the serial number shown read-only. Changes are written only in the OK button's Click
 * handler, without validation, so Cancel leaves the device untouched. Actions are added from a
 * menu of known actions not yet listed, or created through Program.AddAction. An action is removed
 * by selecting it and pressing Delete.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using brirolio.lib.wf.controls;

namespace brirolio.nnSync {
  public class formDevice : Form {
    dbDevice device;

    private IContainer components = null;
    private TableLayoutPanel tableLayoutPanel1;
    private TableLayoutPanel tableLayoutPanel2;
    private TableLayoutPanel panelActions;
    private TextBoxS tbName;
    private TextBox tbSerial;
    private CheckBox useCheckBox;
    private ListBox listActions;
    private Panel panel1;
    private FlatButton btnAdd;
    private FlatButton btnDelete;
    private Panel panel3;
    private FlatButton buttonCancel;
    private FlatButton buttonOK;

    public formDevice( dbDevice dev ) {
      InitializeComponent();
      AcceptButton = buttonOK;
      buttonOK.Select();

      device = dev;
      // dev must not be null; unlike formAction, no default device is made.
      Text = Application.ProductName + ": Device [" + dev.name + "]";
      tbName.Text = dev.name;
      tbSerial.Text = dev.serialNumber;
      useCheckBox.Checked = dev.use;
      listActions.Items.AddRange( dev.actions );
      AdjustLook();
    }

    private void AdjustLook() {
      // Delete is enabled only while an action is selected.
      btnDelete.Enabled = listActions.SelectedIndex >= 0;
    }

    private void buttonOK_Click( object sender, EventArgs e ) {
      device.name = tbName.Text;
      device.use = useCheckBox.Checked;
      // The list holds the names as strings, so ToString returns the action names in list order.
      device.actions = listActions.Items.Cast<object>().Select( o => o.ToString() ).ToArray();
    }

    private void btnDelete_Click( object sender, EventArgs e ) {
      int idx = listActions.SelectedIndex;
      if ( idx >= 0 ) {
        listActions.Items.RemoveAt( idx );
        // The selection moves to the item now at the same index, or to the new last item. Deleting
        // index 2 of 3 selects index 1. Deleting the only item gives -1, and nothing is selected.
        idx = Math.Min( idx, listActions.Items.Count - 1 );
        if ( idx >= 0 ) {
          listActions.SelectedIndex = idx;
        }
      }
      AdjustLook();
    }

    // As in formTask: the known actions not yet listed, then a new one through Program.AddAction.
    private void btnAdd_Click( object sender, EventArgs e ) {
      ContextMenu menu = new ContextMenu();
      foreach ( dbAction a in Program.actions.Values ) {
        // Contains compares the listed strings with the action name, so already listed actions are
        // left out of the menu.
        if ( !listActions.Items.Contains( a.name ) ) {
          menu.MenuItems.Add( a.name, new EventHandler( mi_Click ) );
        }
      }
      menu.MenuItems.Add( "-" );
      menu.MenuItems.Add( "... new action", new EventHandler( mi_ClickAdd ) );
      menu.Show( btnAdd, new Point( 0, btnAdd.Height ) );
    }

    void mi_Click( object sender, EventArgs e ) {
      // The menu item's text is the action name, which is added to the list as it stands.
      listActions.Items.Add( ( ( MenuItem )sender ).Text );
    }

    void mi_ClickAdd( object sender, EventArgs e ) {
      // A null result means no action was created, and the list is left as it was.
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
      base.Dispose( disposing );
    }

    private void InitializeComponent() {
      tableLayoutPanel1 = new TableLayoutPanel();
      tableLayoutPanel2 = new TableLayoutPanel();
      panelActions = new TableLayoutPanel();
      tbName = new TextBoxS();
      tbSerial = new TextBox();
      useCheckBox = new CheckBox();
      listActions = new ListBox();
      panel1 = new Panel();
      btnAdd = new FlatButton();
      btnDelete = new FlatButton();
      panel3 = new Panel();
      buttonCancel = new FlatButton();
      buttonOK = new FlatButton();
      tableLayoutPanel1.SuspendLayout();
      tableLayoutPanel2.SuspendLayout();
      panelActions.SuspendLayout();
      panel1.SuspendLayout();
      panel3.SuspendLayout();
      SuspendLayout();
      //
      // tableLayoutPanel2: a caption and a field on each row
      //
      string[] captions = { "Device Name:", "Serial Number:", "", "Actions:" };
      Control[] fields = { tbName, tbSerial, useCheckBox, panelActions };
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
        tableLayoutPanel2.Controls.Add( lb, 0, i );
        tableLayoutPanel2.Controls.Add( fields[ i ], 1, i );
        tableLayoutPanel2.RowStyles.Add( new RowStyle( SizeType.Absolute, 30F ) );
        fields[ i ].Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        fields[ i ].Margin = new Padding( 3, 4, 3, 2 );
        fields[ i ].TabIndex = i;
      }
      tableLayoutPanel2.RowStyles[ 3 ] = new RowStyle( SizeType.Percent, 100F );
      panelActions.Dock = DockStyle.Fill;
      tbName.ShowText = "Enter device name";
      tbSerial.ReadOnly = true;
      useCheckBox.Text = "Use this device";
      //
      // panelActions
      //
      panelActions.ColumnCount = 2;
      panelActions.ColumnStyles.Add( new ColumnStyle( SizeType.Percent, 100F ) );
      panelActions.ColumnStyles.Add( new ColumnStyle( SizeType.Absolute, 130F ) );
      panelActions.Controls.Add( listActions, 0, 0 );
      panelActions.Controls.Add( panel1, 1, 0 );
      panelActions.RowCount = 1;
      panelActions.RowStyles.Add( new RowStyle( SizeType.Percent, 100F ) );
      //
      // listActions
      //
      listActions.Dock = DockStyle.Fill;
      listActions.FormattingEnabled = true;
      listActions.Margin = new Padding( 0 );
      listActions.SelectedIndexChanged += new EventHandler( listActions_SelectedIndexChanged );
      //
      // panel1
      //
      panel1.Controls.Add( btnAdd );
      panel1.Controls.Add( btnDelete );
      panel1.Dock = DockStyle.Fill;
      panel1.Margin = new Padding( 0 );
      //
      // btnAdd
      //
      btnAdd.Location = new Point( 6, 0 );
      btnAdd.Size = new Size( 105, 23 );
      btnAdd.TabIndex = 5;
      btnAdd.Text = "Add";
      btnAdd.Click += new EventHandler( btnAdd_Click );
      //
      // btnDelete
      //
      btnDelete.Location = new Point( 6, 29 );
      btnDelete.Size = new Size( 105, 23 );
      btnDelete.TabIndex = 6;
      btnDelete.Text = "Delete";
      btnDelete.Click += new EventHandler( btnDelete_Click );
      //
      // panel3
      //
      panel3.Controls.Add( buttonCancel );
      panel3.Controls.Add( buttonOK );
      panel3.Dock = DockStyle.Fill;
      panel3.Size = new Size( 448, 34 );
      //
      // buttonCancel
      //
      buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      buttonCancel.DialogResult = DialogResult.Cancel;
      buttonCancel.Name = "buttonCancel";
      buttonCancel.Location = new Point( 232, 3 );
      buttonCancel.Size = new Size( 100, 28 );
      buttonCancel.TabIndex = 8;
      buttonCancel.Text = "Cancel";
      //
      // buttonOK
      //
      buttonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      buttonOK.DialogResult = DialogResult.OK;
      buttonOK.Name = "buttonOK";
      buttonOK.Location = new Point( 343, 3 );
      buttonOK.Size = new Size( 100, 28 );
      buttonOK.TabIndex = 7;
      buttonOK.Text = "OK";
      buttonOK.Click += new EventHandler( buttonOK_Click );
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
      // formDevice
      //
      AutoScaleDimensions = new SizeF( 6F, 13F );
      AutoScaleMode = AutoScaleMode.Font;
      ClientSize = new Size( 456, 260 );
      Controls.Add( tableLayoutPanel1 );
      MinimumSize = new Size( 420, 260 );
      Name = "formDevice";
      StartPosition = FormStartPosition.CenterScreen;
      Text = "nnSync: Device";
      panelActions.ResumeLayout( false );
      panel1.ResumeLayout( false );
      tableLayoutPanel2.ResumeLayout( false );
      panel3.ResumeLayout( false );
      tableLayoutPanel1.ResumeLayout( false );
      ResumeLayout( false );
    }
  }
}
