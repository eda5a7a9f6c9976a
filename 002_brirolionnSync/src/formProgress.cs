/*
 * Progress dialog for one device whose status labels, bar and copy-figures panel are updated from
 * another thread. Each public setter passes its change to Do, which waits until the window has a
 * handle, queues the change on the window's thread and returns at once. Close ends the dialog with
 * OK on that thread, while the Cancel button, which is also the form's CancelButton, ends it with
 * Cancel.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using brirolio.lib.wf.controls;

namespace brirolio.nnSync {
  public class formProgress : Form {
    // Performer calls from its own thread as soon as the form object exists; calls wait until
    // the window has its handle.
    ManualResetEvent created = new ManualResetEvent( false );

    public ProgressBar progress;
    public Label lbNumCopied;
    public Label lbNumStored;
    public Label lbNumSpeed;
    public Label lbNumEstimated;

    private IContainer components = null;
    private TableLayoutPanel tableLayoutPanel1;
    private TableLayoutPanel panelCopy;
    private Label lbDevice;
    private Label lbStatus;
    private Label lbProgressStatus;
    private Label lbCopied;
    private Label lbStored;
    private Label lbSpeed;
    private Label lbEstimated;
    private Panel panel3;
    private FlatButton buttonCancel;

    public formProgress( Device dev ) {
      InitializeComponent();
      lbDevice.Text = dev.Name;
      Text = Application.ProductName + ": " + dev.Name;
    }

    // Runs m on the window's thread without waiting for it: that thread ends with the dialog
    // (Cancel, Close), and a waiting call would then never return. Once it is gone, calls do nothing.
    private void Do( MethodInvoker m ) {
      // Blocks the calling thread until OnHandleCreated sets the event, with no timeout.
      created.WaitOne();
      try {
        if ( !IsDisposed && IsHandleCreated ) {
          BeginInvoke( m );
        }
      } catch ( InvalidOperationException ) {
        // The window was destroyed between the check and the call.
      }
    }

    public void SetStatus( string text ) {
      Do( delegate { lbStatus.Text = text; } );
    }

    public void SetProgressStatus( string text ) {
      Do( delegate { lbProgressStatus.Text = text; } );
    }

    public void SetProgress( ProgressBar bar, int min, int max ) {
      // Value goes back to min whenever a new range is set, so each stage of progress starts from
      // the beginning.
      Do( delegate { bar.Minimum = min; bar.Maximum = max; bar.Value = min; } );
    }

    public void SetValueProgress( ProgressBar bar, int value ) {
      Do( delegate { bar.Value = value; } );
    }

    public void SetText( Control control, string text ) {
      Do( delegate { control.Text = text; } );
    }

    public void ShowCopyPanel( bool show ) {
      Do( delegate { panelCopy.Visible = show; } );
    }

    // OK, not the Cancel a plain Close gives a modal dialog, so Performer doesn't take it as cancelled.
    public new void Close() {
      Do( delegate { DialogResult = DialogResult.OK; } );
    }

    protected override void OnHandleCreated( EventArgs e ) {
      base.OnHandleCreated( e );
      // Set only after the base class has handled creation, so calls released by Do find the
      // handle in place.
      created.Set();
    }

    protected override void Dispose( bool disposing ) {
      if ( disposing && ( components != null ) ) {
        components.Dispose();
      }
      base.Dispose( disposing );
    }

    private void InitializeComponent() {
      tableLayoutPanel1 = new TableLayoutPanel();
      panelCopy = new TableLayoutPanel();
      lbDevice = new Label();
      lbStatus = new Label();
      progress = new ProgressBar();
      lbProgressStatus = new Label();
      lbCopied = new Label();
      lbNumCopied = new Label();
      lbStored = new Label();
      lbNumStored = new Label();
      lbSpeed = new Label();
      lbNumSpeed = new Label();
      lbEstimated = new Label();
      lbNumEstimated = new Label();
      panel3 = new Panel();
      buttonCancel = new FlatButton();
      tableLayoutPanel1.SuspendLayout();
      panelCopy.SuspendLayout();
      panel3.SuspendLayout();
      SuspendLayout();
      //
      // lbDevice, lbStatus, lbProgressStatus
      //
      lbDevice.Dock = DockStyle.Fill;
      lbDevice.Font = new Font( Font, FontStyle.Bold );
      lbDevice.TextAlign = ContentAlignment.MiddleLeft;
      lbStatus.Dock = DockStyle.Fill;
      lbStatus.TextAlign = ContentAlignment.MiddleLeft;
      lbProgressStatus.AutoEllipsis = true;
      lbProgressStatus.Dock = DockStyle.Fill;
      lbProgressStatus.TextAlign = ContentAlignment.MiddleLeft;
      //
      // progress
      //
      progress.Dock = DockStyle.Fill;
      progress.Maximum = 1000;
      //
      // panelCopy
      //
      panelCopy.ColumnCount = 2;
      panelCopy.ColumnStyles.Add( new ColumnStyle( SizeType.Absolute, 90F ) );
      panelCopy.ColumnStyles.Add( new ColumnStyle( SizeType.Percent, 100F ) );
      panelCopy.Controls.Add( lbCopied, 0, 0 );
      panelCopy.Controls.Add( lbNumCopied, 1, 0 );
      panelCopy.Controls.Add( lbStored, 0, 1 );
      panelCopy.Controls.Add( lbNumStored, 1, 1 );
      panelCopy.Controls.Add( lbSpeed, 0, 2 );
      panelCopy.Controls.Add( lbNumSpeed, 1, 2 );
      panelCopy.Controls.Add( lbEstimated, 0, 3 );
      panelCopy.Controls.Add( lbNumEstimated, 1, 3 );
      panelCopy.Dock = DockStyle.Top;
      panelCopy.Height = 80;
      panelCopy.Margin = new Padding( 0 );
      panelCopy.RowCount = 4;
      for ( int i = 0; i < 4; i++ ) {
        panelCopy.RowStyles.Add( new RowStyle( SizeType.Absolute, 20F ) );
      }
      lbCopied.Text = "Copied:";
      lbStored.Text = "Stored:";
      lbSpeed.Text = "Speed:";
      lbEstimated.Text = "Estimated:";
      foreach ( Label l in new Label[] { lbCopied, lbStored, lbSpeed, lbEstimated } ) {
        l.Dock = DockStyle.Fill;
        l.TextAlign = ContentAlignment.MiddleRight;
      }
      foreach ( Label l in new Label[] { lbNumCopied, lbNumStored, lbNumSpeed, lbNumEstimated } ) {
        l.Dock = DockStyle.Fill;
        l.TextAlign = ContentAlignment.MiddleLeft;
      }
      //
      // panel3
      //
      panel3.Controls.Add( buttonCancel );
      panel3.Dock = DockStyle.Fill;
      panel3.Size = new Size( 406, 34 );
      //
      // buttonCancel
      //
      buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      buttonCancel.DialogResult = DialogResult.Cancel;
      buttonCancel.Location = new Point( 303, 3 );
      buttonCancel.Name = "buttonCancel";
      buttonCancel.Size = new Size( 100, 28 );
      buttonCancel.TabIndex = 0;
      buttonCancel.Text = "Cancel";
      //
      // tableLayoutPanel1
      //
      tableLayoutPanel1.ColumnCount = 1;
      tableLayoutPanel1.ColumnStyles.Add( new ColumnStyle( SizeType.Percent, 100F ) );
      tableLayoutPanel1.Controls.Add( lbDevice, 0, 0 );
      tableLayoutPanel1.Controls.Add( lbStatus, 0, 1 );
      tableLayoutPanel1.Controls.Add( progress, 0, 2 );
      tableLayoutPanel1.Controls.Add( lbProgressStatus, 0, 3 );
      tableLayoutPanel1.Controls.Add( panelCopy, 0, 4 );
      tableLayoutPanel1.Controls.Add( panel3, 0, 5 );
      tableLayoutPanel1.Dock = DockStyle.Fill;
      tableLayoutPanel1.Padding = new Padding( 4 );
      tableLayoutPanel1.RowCount = 6;
      tableLayoutPanel1.RowStyles.Add( new RowStyle( SizeType.Absolute, 24F ) );
      tableLayoutPanel1.RowStyles.Add( new RowStyle( SizeType.Absolute, 22F ) );
      tableLayoutPanel1.RowStyles.Add( new RowStyle( SizeType.Absolute, 26F ) );
      tableLayoutPanel1.RowStyles.Add( new RowStyle( SizeType.Absolute, 22F ) );
      tableLayoutPanel1.RowStyles.Add( new RowStyle( SizeType.Percent, 100F ) );
      tableLayoutPanel1.RowStyles.Add( new RowStyle( SizeType.Absolute, 40F ) );
      //
      // formProgress
      //
      AutoScaleDimensions = new SizeF( 6F, 13F );
      AutoScaleMode = AutoScaleMode.Font;
      CancelButton = buttonCancel;
      ClientSize = new Size( 420, 234 );
      Controls.Add( tableLayoutPanel1 );
      FormBorderStyle = FormBorderStyle.FixedDialog;
      MaximizeBox = false;
      MinimizeBox = false;
      Name = "formProgress";
      StartPosition = FormStartPosition.CenterScreen;
      Text = "nnSync";
      panelCopy.ResumeLayout( false );
      panel3.ResumeLayout( false );
      tableLayoutPanel1.ResumeLayout( false );
      ResumeLayout( false );
    }
  }
}
