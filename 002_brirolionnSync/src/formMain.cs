/*
 * Main window listing the devices, actions and tasks held in Program's collections, each list
 * beside buttons that act on the selected entry through Program or a dialog. Each Fill method
 * rebuilds one list from its collection and ends with AdjustLook, so every change to a collection
 * is followed by the matching Fill to keep the screen and button states current. Another process
 * can wake this window through a named auto-reset event; a thread-pool wait passes each signal to
 * the window's thread, which scans USB devices and redraws the device list. The two option check
 * boxes are bound to Program.settings, and closing the window saves settings when the collections
 * differ from what is stored.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using brirolio.lib.wf.controls;

namespace brirolio.nnSync {
  public class formMain : Form {
    // Program.TrySendEventToWorkingApp sets this event when nnsync.exe is started for a USB event
    // while this window runs.
    EventWaitHandle eveUsb;
    /// <summary>
    /// The wait registered on eveUsb; formMain_FormClosed unregisters it before the event itself is
    /// closed.
    /// </summary>
    RegisteredWaitHandle waitUsb;

    private IContainer components = null;
    private TableLayoutPanel tableLayoutPanel1;
    private ListView lvDevices;
    private ListView lvActions;
    private ListView lvTasks;
    private FlatButton btnFindNew;
    private FlatButton btnSync;
    private FlatButton btnEditDevice;
    private FlatButton btnDeleteDevice;
    private FlatButton btnAddAction;
    private FlatButton btnEditAction;
    private FlatButton btnDeleteAction;
    private FlatButton btnAddTask;
    private FlatButton btnEditTask;
    private FlatButton btnDeleteTask;
    private FlatButton btnRunTask;
    private FlowLayoutPanel panelOptions;
    private CheckBox doNotScanNewDeviceCheckBox;
    private CheckBox performActionsOnScanCheckBox;

    public formMain() {
      InitializeComponent();
      Text = Application.ProductName;

      // OnPropertyChanged writes into settings on every click rather than when the control loses
      // focus, so closing the window right after a click still saves it.
      doNotScanNewDeviceCheckBox.DataBindings.Add( new Binding( "Checked", Program.settings, "DoNotScanNewDevice", true, DataSourceUpdateMode.OnPropertyChanged ) );
      performActionsOnScanCheckBox.DataBindings.Add( new Binding( "Checked", Program.settings, "PerformActionsOnScan", true, DataSourceUpdateMode.OnPropertyChanged ) );

      FillDevices();
      FillActions();
      FillTasks();

      // The name joins the product name and ProgramSuffix, so only a process building the same
      // name reaches this event; auto-reset means each Set releases one wait and then clears.
      eveUsb = new EventWaitHandle( false, EventResetMode.AutoReset, Application.ProductName + "_" + "WaitUsbEvent" + Program.ProgramSuffix() );
      // A timeout of -1 waits forever, and executeOnlyOnce false re-arms the wait after each
      // signal, so every Set runs eveUsb_Set once.
      waitUsb = ThreadPool.RegisterWaitForSingleObject( eveUsb, eveUsb_Set, null, -1, false );
    }

    // Called from a pool thread; the devices are processed on the window's thread.
    void eveUsb_Set( object state, bool timedOut ) {
      // BeginInvoke needs the window handle, so a signal arriving before the handle exists is
      // dropped.
      if ( IsHandleCreated ) {
        BeginInvoke( new MethodInvoker( delegate {
          Program.ProcessUsbDevices();
          FillDevices();
        } ) );
      }
    }

    public void FillDevices() {
      // Read once per refresh, so every row's Connected column is checked against the same
      // snapshot.
      string[] connected = Program.GetConnectedSerialNumbers();
      lvDevices.Items.Clear();
      foreach ( dbDevice d in Program.devices.Values ) {
        ListViewItem item = new ListViewItem( new string[] { d.name, d.serialNumber,
          d.use ? "Yes" : "No", connected.Contains( d.serialNumber ) ? "Yes" : "No" } );
        item.Tag = d;
        lvDevices.Items.Add( item );
      }
      AdjustLook();
    }

    private void FillActions() {
      lvActions.Items.Clear();
      foreach ( dbAction a in Program.actions.Values ) {
        ListViewItem item = new ListViewItem( new string[] { a.name, a.operation, a.srcFolder, a.folder, a.masks } );
        item.Tag = a;
        lvActions.Items.Add( item );
      }
      AdjustLook();
    }

    private void FillTasks() {
      lvTasks.Items.Clear();
      foreach ( dbTask t in Program.tasks.Values ) {
        ListViewItem item = new ListViewItem( new string[] { t.Name, t.Executable, t.Parameters,
          t.RunOnIdle ? "Yes" : "No", t.Actions != null ? string.Join( ", ", t.Actions ) : "" } );
        item.Tag = t;
        lvTasks.Items.Add( item );
      }
      AdjustLook();
    }

    private void AdjustLook() {
      // Only buttons that need a selection are switched here; Find New and the two Add buttons are
      // never disabled.
      btnSync.Enabled = btnEditDevice.Enabled = btnDeleteDevice.Enabled = lvDevices.SelectedItems.Count > 0;
      btnEditAction.Enabled = btnDeleteAction.Enabled = lvActions.SelectedItems.Count > 0;
      btnEditTask.Enabled = btnDeleteTask.Enabled = btnRunTask.Enabled = lvTasks.SelectedItems.Count > 0;
    }

    static object Selected( ListView lv ) {
      // MultiSelect is off, so the first selected item is the only one; its Tag is the dbDevice,
      // dbAction or dbTask set by the Fill methods, and callers cast it with as.
      return lv.SelectedItems.Count > 0 ? lv.SelectedItems[ 0 ].Tag : null;
    }

    private void list_SelectedIndexChanged( object sender, EventArgs e ) {
      AdjustLook();
    }

    private void btnFindNew_Click( object sender, EventArgs e ) {
      // The scan can add devices to Program.devices, so the list is rebuilt afterwards.
      Program.ProcessUsbDevices( true );
      FillDevices();
    }

    private void btnSync_Click( object sender, EventArgs e ) {
      dbDevice d = Selected( lvDevices ) as dbDevice;
      if ( d != null ) {
        Program.ProcessUsbDevices( false, d );
        FillDevices();
      }
    }

    private void btnEditDevice_Click( object sender, EventArgs e ) {
      dbDevice d = Selected( lvDevices ) as dbDevice;
      if ( d != null ) {
        using ( formDevice fd = new formDevice( d ) ) {
          if ( fd.ShowDialog( this ) == DialogResult.OK ) {
            FillDevices();
          }
        }
      }
    }

    private void btnDeleteDevice_Click( object sender, EventArgs e ) {
      dbDevice d = Selected( lvDevices ) as dbDevice;
      if ( d != null ) {
        // Program.devices is keyed by serial number, which is why the device is removed by
        // d.serialNumber.
        Program.devices.Remove( d.serialNumber );
        FillDevices();
      }
    }

    private void btnAddAction_Click( object sender, EventArgs e ) {
      // A null result leaves the collection unchanged, so the list is only redrawn when an action
      // was added.
      if ( Program.AddAction() != null ) {
        FillActions();
      }
    }

    private void btnEditAction_Click( object sender, EventArgs e ) {
      dbAction a = Selected( lvActions ) as dbAction;
      if ( a != null ) {
        // The dialog renames the object in place, so the old name is kept to find its dictionary
        // entry and every reference to it.
        string old = a.name;
        using ( formAction fa = new formAction( a ) ) {
          // For example, renaming "photos" to "pics" re-keys the entry and turns a device's
          // actions ["photos", "docs"] into ["pics", "docs"]; tasks are changed the same way,
          // skipping those whose Actions is null.
          if ( fa.ShowDialog( this ) == DialogResult.OK && a.name != old ) {
            // The name is the key in Program.actions and what devices and tasks list.
            Program.actions.Remove( old );
            Program.actions.Add( a.name, a );
            foreach ( dbDevice d in Program.devices.Values ) {
              d.actions = d.actions.Select( n => n == old ? a.name : n ).ToArray();
            }
            foreach ( dbTask t in Program.tasks.Values.Where( t => t.Actions != null ) ) {
              t.Actions = t.Actions.Select( n => n == old ? a.name : n ).ToArray();
            }
            // The tasks list shows action names in its last column, so it is redrawn after a
            // rename.
            FillTasks();
          }
        }
        // Runs after a cancel as well, so the row shows the object as the dialog left it.
        FillActions();
      }
    }

    private void btnDeleteAction_Click( object sender, EventArgs e ) {
      dbAction a = Selected( lvActions ) as dbAction;
      if ( a != null ) {
        Program.DeleteAction( a );
        FillActions();
      }
    }

    private void btnAddTask_Click( object sender, EventArgs e ) {
      using ( formTask ft = new formTask() ) {
        if ( ft.ShowDialog( this ) == DialogResult.OK ) {
          Program.tasks.Add( ft.Task.Name, ft.Task );
          Program.RegisterTask( ft.Task );
          FillTasks();
        }
      }
    }

    private void btnEditTask_Click( object sender, EventArgs e ) {
      dbTask t = Selected( lvTasks ) as dbTask;
      if ( t != null ) {
        string old = t.Name;
        // A serialised copy made before the dialog can change anything: new dbTask(saved) rebuilds
        // the task as it was, both to unregister it under its old name and to restore it on
        // cancel.
        string saved = t.ToString();
        using ( formTask ft = new formTask( t ) ) {
          if ( ft.ShowDialog( this ) == DialogResult.OK ) {
            if ( t.Name != old ) {
              // The scheduler knows the task by its old name.
              Program.UnregisterTask( new dbTask( saved ) );
              Program.tasks.Remove( old );
              Program.tasks.Add( t.Name, t );
            }
            // Registered again even when only other fields changed, so the scheduler receives the
            // edited definition.
            Program.RegisterTask( t );
          } else {
            // formTask's bindings write into the task while it is edited: a cancel undoes that.
            Program.tasks[ old ] = new dbTask( saved );
          }
        }
        FillTasks();
      }
    }

    private void btnDeleteTask_Click( object sender, EventArgs e ) {
      dbTask t = Selected( lvTasks ) as dbTask;
      if ( t != null ) {
        // Unregistered while t still carries the name the scheduler knows, then removed from the
        // collection under that same name.
        Program.UnregisterTask( t );
        Program.tasks.Remove( t.Name );
        FillTasks();
      }
    }

    private void btnRunTask_Click( object sender, EventArgs e ) {
      dbTask t = Selected( lvTasks ) as dbTask;
      if ( t != null ) {
        Program.RunTask( t );
      }
    }

    private void formMain_FormClosed( object sender, FormClosedEventArgs e ) {
      // The wait is removed before the event is closed, so no callback is still waiting on the
      // handle when it goes away.
      waitUsb.Unregister( null );
      eveUsb.Close();
      // Devices found by a scan change the collections without setting isAnyPropertyChanged.
      if ( Program.isAnyPropertyChanged ||
        Program.devices.ToString() != Program.settings.Devices ||
        Program.actions.ToString() != Program.settings.Actions ||
        Program.tasks.ToString() != Program.settings.Tasks ) {
        Program.SaveSettings();
      }
    }

    protected override void Dispose( bool disposing ) {
      if ( disposing && ( components != null ) ) {
        components.Dispose();
      }
      base.Dispose( disposing );
    }

    /// <summary>
    /// Builds the layout in code: one row per section, with the section's list filling the width
    /// beside a 130-pixel button column, and a 30-pixel options row at the bottom; the three list
    /// rows share the remaining height 34/33/33 percent, and Name columns are 140 wide, the others
    /// 110.
    /// </summary>
    private void InitializeComponent() {
      tableLayoutPanel1 = new TableLayoutPanel();
      lvDevices = new ListView();
      lvActions = new ListView();
      lvTasks = new ListView();
      btnFindNew = new FlatButton();
      btnSync = new FlatButton();
      btnEditDevice = new FlatButton();
      btnDeleteDevice = new FlatButton();
      btnAddAction = new FlatButton();
      btnEditAction = new FlatButton();
      btnDeleteAction = new FlatButton();
      btnAddTask = new FlatButton();
      btnEditTask = new FlatButton();
      btnDeleteTask = new FlatButton();
      btnRunTask = new FlatButton();
      panelOptions = new FlowLayoutPanel();
      doNotScanNewDeviceCheckBox = new CheckBox();
      performActionsOnScanCheckBox = new CheckBox();
      tableLayoutPanel1.SuspendLayout();
      panelOptions.SuspendLayout();
      SuspendLayout();
      //
      // Three sections: a group with its list on the left and its buttons on the right
      //
      string[] titles = { "Devices", "Actions", "Tasks" };
      ListView[] lists = { lvDevices, lvActions, lvTasks };
      string[][] columns = {
        new string[] { "Name", "Serial Number", "Use", "Connected" },
        new string[] { "Name", "Operation", "Device Folder", "Computer Folder", "Masks" },
        new string[] { "Name", "Executable", "Arguments", "Run On Idle", "Run After Actions" } };
      FlatButton[][] buttons = {
        new FlatButton[] { btnFindNew, btnSync, btnEditDevice, btnDeleteDevice },
        new FlatButton[] { btnAddAction, btnEditAction, btnDeleteAction },
        new FlatButton[] { btnAddTask, btnEditTask, btnDeleteTask, btnRunTask } };
      for ( int i = 0; i < titles.Length; i++ ) {
        GroupBox group = new GroupBox();
        TableLayoutPanel panel = new TableLayoutPanel();
        FlowLayoutPanel panelButtons = new FlowLayoutPanel();
        group.Controls.Add( panel );
        group.Dock = DockStyle.Fill;
        group.Text = titles[ i ];
        panel.ColumnCount = 2;
        panel.ColumnStyles.Add( new ColumnStyle( SizeType.Percent, 100F ) );
        panel.ColumnStyles.Add( new ColumnStyle( SizeType.Absolute, 130F ) );
        panel.Controls.Add( lists[ i ], 0, 0 );
        panel.Controls.Add( panelButtons, 1, 0 );
        panel.Dock = DockStyle.Fill;
        panel.RowCount = 1;
        panel.RowStyles.Add( new RowStyle( SizeType.Percent, 100F ) );
        lists[ i ].Dock = DockStyle.Fill;
        lists[ i ].FullRowSelect = true;
        lists[ i ].HideSelection = false;
        lists[ i ].MultiSelect = false;
        lists[ i ].View = View.Details;
        lists[ i ].SelectedIndexChanged += new EventHandler( list_SelectedIndexChanged );
        foreach ( string c in columns[ i ] ) {
          lists[ i ].Columns.Add( c, c == "Name" ? 140 : 110 );
        }
        panelButtons.Dock = DockStyle.Fill;
        panelButtons.FlowDirection = FlowDirection.TopDown;
        panelButtons.Margin = new Padding( 0 );
        foreach ( FlatButton b in buttons[ i ] ) {
          b.Size = new Size( 105, 23 );
          panelButtons.Controls.Add( b );
        }
        tableLayoutPanel1.Controls.Add( group, 0, i );
      }
      btnFindNew.Text = "Find New";
      btnFindNew.Click += new EventHandler( btnFindNew_Click );
      btnSync.Text = "Sync";
      btnSync.Click += new EventHandler( btnSync_Click );
      btnEditDevice.Text = "Edit";
      btnEditDevice.Click += new EventHandler( btnEditDevice_Click );
      btnDeleteDevice.Text = "Delete";
      btnDeleteDevice.Click += new EventHandler( btnDeleteDevice_Click );
      btnAddAction.Text = "Add";
      btnAddAction.Click += new EventHandler( btnAddAction_Click );
      btnEditAction.Text = "Edit";
      btnEditAction.Click += new EventHandler( btnEditAction_Click );
      btnDeleteAction.Text = "Delete";
      btnDeleteAction.Click += new EventHandler( btnDeleteAction_Click );
      btnAddTask.Text = "Add";
      btnAddTask.Click += new EventHandler( btnAddTask_Click );
      btnEditTask.Text = "Edit";
      btnEditTask.Click += new EventHandler( btnEditTask_Click );
      btnDeleteTask.Text = "Delete";
      btnDeleteTask.Click += new EventHandler( btnDeleteTask_Click );
      btnRunTask.Text = "Run";
      btnRunTask.Click += new EventHandler( btnRunTask_Click );
      //
      // panelOptions
      //
      panelOptions.Controls.Add( doNotScanNewDeviceCheckBox );
      panelOptions.Controls.Add( performActionsOnScanCheckBox );
      panelOptions.Dock = DockStyle.Fill;
      doNotScanNewDeviceCheckBox.AutoSize = true;
      doNotScanNewDeviceCheckBox.Text = "Do not scan new devices";
      performActionsOnScanCheckBox.AutoSize = true;
      performActionsOnScanCheckBox.Text = "Perform actions while scanning";
      //
      // tableLayoutPanel1
      //
      tableLayoutPanel1.ColumnCount = 1;
      tableLayoutPanel1.ColumnStyles.Add( new ColumnStyle( SizeType.Percent, 100F ) );
      tableLayoutPanel1.Controls.Add( panelOptions, 0, 3 );
      tableLayoutPanel1.Dock = DockStyle.Fill;
      tableLayoutPanel1.Padding = new Padding( 4 );
      tableLayoutPanel1.RowCount = 4;
      tableLayoutPanel1.RowStyles.Add( new RowStyle( SizeType.Percent, 34F ) );
      tableLayoutPanel1.RowStyles.Add( new RowStyle( SizeType.Percent, 33F ) );
      tableLayoutPanel1.RowStyles.Add( new RowStyle( SizeType.Percent, 33F ) );
      tableLayoutPanel1.RowStyles.Add( new RowStyle( SizeType.Absolute, 30F ) );
      //
      // formMain
      //
      AutoScaleDimensions = new SizeF( 6F, 13F );
      AutoScaleMode = AutoScaleMode.Font;
      ClientSize = new Size( 700, 560 );
      Controls.Add( tableLayoutPanel1 );
      MinimumSize = new Size( 560, 480 );
      Name = "formMain";
      StartPosition = FormStartPosition.CenterScreen;
      Text = "nnSync";
      FormClosed += new FormClosedEventHandler( formMain_FormClosed );
      panelOptions.ResumeLayout( false );
      panelOptions.PerformLayout();
      tableLayoutPanel1.ResumeLayout( false );
      ResumeLayout( false );
    }
  }
}
