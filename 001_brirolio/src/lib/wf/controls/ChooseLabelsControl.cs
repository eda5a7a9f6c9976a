/*
 * A button that opens a drop-down of labels with three-state check boxes. initData rebuilds the
 * item list from the GetLabels and GetLabeledObjects handlers each time the drop-down opens or is
 * refreshed. Each label is Checked if every object carries it, Indeterminate if only some do, and
 * Unchecked otherwise. Check-box changes are copied into that list. Apply then sends them to every
 * object through markObjectByLabel and writes the checked labels into the button text. getButtons
 * tells the drop-down which action buttons to show, based on pending changes and the search
 * result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace brirolio.lib.wf.controls
{
    public partial class ChooseLabelsControl : UserControl
    {

        public ChooseLabelsControl()
        {
            InitializeComponent();
        }

        #region Events
        
        public event EventHandler<LabelsEventArgs> ButtonClick;
       
        public delegate ICollection<string> GetLabelsDelegate();
        public event GetLabelsDelegate GetLabels;

        public delegate ICollection<LabeledObject> GetLabeledObjectsDelegate();
        public event GetLabeledObjectsDelegate GetLabeledObjects;

        public delegate void CreateLabel(String label);
        public event CreateLabel createLabel;

        public delegate void MarkObjectByLabels(Object obj, String[] labels, bool state);
        public event MarkObjectByLabels markObjectByLabel;

        public void dropDownClosed(Object sender, EventArgs e){
            // Undoes the pressed-look colours set in buttonLabels_Click.
            this.buttonLabels.BackColor = System.Drawing.SystemColors.Control;
            this.buttonLabels.ForeColor = System.Drawing.SystemColors.ControlText;
        }

        #endregion
        #region Private fields
        private List<LabeledObject> lobj_list;
        private List<String> l_list;
        private List<ChooseLabelsItem> list;
        private ChooseLabelsDropDown dropDown;
        #endregion
        #region Logic

        private void initData() {
            // создаем список меток если событие присоединено
            if (GetLabels != null) {
                // With several handlers attached, only the last handler's return value is used.
                l_list = GetLabels().ToList();
            } else {
                l_list = new List<string>();
            }
            // создаем список объектов с метками если событие присоединено
            if (GetLabeledObjects != null) {
                lobj_list = GetLabeledObjects().ToList();
            } else {
                lobj_list = new List<LabeledObject>();
            }
            // генерируем список элементов
            list = new List<ChooseLabelsItem>();
            CheckState check;
            foreach (String label in l_list) {
                check = CheckState.Unchecked;
                // ищем объекты которые имееют текущую метку
                // если все объекты имеют метку - CheckState.Checked
                if (lobj_list.Count > 0 && lobj_list.All(lo => lo.Labels.Contains(label))) {
                    check = CheckState.Checked;
                } else {
                    // если не все объекты имеют метку - CheckState.Indeterminate
                    if (lobj_list.Count > 0 && lobj_list.Any(lo => lo.Labels.Contains(label))) {
                        check = CheckState.Indeterminate;
                    }
                }
                        
                        
                list.Add(new ChooseLabelsItem(label, check));
            }
            
        }

        public void showCheckedLabels() {
            initData();
            // подготавливаем отоброжаемый в кнопке текст
            if (list.Any(l => l.CheckStatus == CheckState.Checked)) {
                // For items a (Checked), b (Indeterminate), c (Checked), the text becomes "a,c".
                this.buttonLabels.Text = String.Join(",",
                    (from l in list
                     where (l.CheckStatus == CheckState.Checked)
                     select l.Label
                    ).ToArray()
                );
            } else {
                this.buttonLabels.Text = "Labels...";
            }
        }


        private void buttonLabels_Click(object sender, EventArgs e) {
            this.buttonLabels.BackColor = System.Drawing.SystemColors.ControlDark;
            this.buttonLabels.ForeColor = System.Drawing.SystemColors.ControlLight;

            //показываем dropdown
            dropDown = new ChooseLabelsDropDown();
            // A new drop-down and new handler subscriptions are created on every click.
            dropDown.OnDropDownClose += new EventHandler<EventArgs>(dropDownClosed);
            dropDown.OnCheckStateChanged += new EventHandler<EventArgs>(dropDown_OnCheckStateChanged);
            dropDown.getButtons += new ChooseLabelsDropDown.GetButtons(getButtons);
            dropDown.OnButtonClick += new EventHandler<EventArgs>(dropDown_OnButtonClick);
            initData();
            dropDown.SetParentControl(this);
            // Clears the search-filter flags so every item of the freshly built list is drawn.
            SetAllVisible();
            dropDown.drawList(list);
            dropDown.Show();
        }

        void dropDown_OnCheckStateChanged(object sender, EventArgs e) {
            CheckBox cb = (CheckBox)sender;
            // Matches by the check box's text; First throws if no item has that label, and with
            // duplicate labels only the first is updated.
            ChooseLabelsItem item = list.First(i => i.Label.Equals(cb.Text));
            item.CheckStatus = cb.CheckState;
        }

        void dropDown_OnButtonClick(object sender, EventArgs e) {
            Control c = ((Control) sender);
            if (c.Tag.ToString().Equals("Apply")) {
                if (markObjectByLabel != null) {
                    // Indeterminate labels are in neither array, so each object keeps its own
                    // state for them. Every object receives one call to add the checked labels and
                    // one call to remove the unchecked ones.
                    String[] on = list.Where(l => l.CheckStatus == CheckState.Checked).Select(l => l.Label).ToArray();
                    String[] off = list.Where(l => l.CheckStatus == CheckState.Unchecked).Select(l => l.Label).ToArray();
                    foreach (LabeledObject lo in lobj_list) {
                        markObjectByLabel(lo.Obj, on, true);
                        markObjectByLabel(lo.Obj, off, false);
                    }
                }
                dropDown.Close();
                // Reloads labels and objects from the handlers, so the button text reflects what
                // the handlers now report.
                showCheckedLabels();
                return;
            }
            // Read before CreateHere clears the search box.
            String newLabel = dropDown.tbSearch.Text;
            // When no createLabel handler is attached, nothing is created, but ButtonClick still
            // fires below.
            if (c.Tag.ToString().Equals("CreateHere")) {
                if (createLabel != null) { 
                    createLabel(dropDown.tbSearch.Text);
                    dropDown.tbSearch.Text = "";
                    // Rebuilds the list so the new label appears, then clears the filter and
                    // redraws the drop-down.
                    initData();
                    SetAllVisible();
                    dropDown.drawList(list);
                }
            }
            if (ButtonClick != null) {
                // Only CreateHere carries the label text, captured before the search box was
                // cleared; every other tag is sent alone.
                ButtonClick(this, c.Tag.ToString().Equals("CreateHere") ? new LabelsEventArgs(c.Tag.ToString(), newLabel) : new LabelsEventArgs(c.Tag.ToString()));
            }
        }

        private Boolean isChanged() {
            // Apply is offered as soon as any item's current state differs from its
            // initCheckStatus.
            return list.Any(l => l.CheckStatus != l.initCheckStatus);
        }

        private LabBut[] getButtons() {
            List<LabBut> but = new List<LabBut>();
            if (isChanged()) {
                but.Add(new LabBut("Apply", "Apply"));
            }
            //CreateHere - создание метки из текста поиска
            if (AllowCreateLabel) {
                // CreateHere is offered only when the search hides every item and the search box
                // holds text; for example, "zz" matching nothing gives "Create :". Otherwise the
                // plain Create button is offered.
                if ((list.Count(l => l.Visible) == 0) && ( dropDown.tbSearch.Text.Count() > 0)) {
                    but.Add(new LabBut("CreateHere", "Create :"));
                } else {
                    but.Add(new LabBut("Create", "Create"));
                }
            }
            // Manage is always offered and always comes last.
            but.Add(new LabBut("Manage", "Labels management"));
            return but.ToArray();
        }

        public bool AllowCreateLabel {get; set; }
        #endregion
        #region DropDown panel
        public void SetAllVisible() {
            foreach (ChooseLabelsItem it in list)
            { it.Visible = true; }
        }

        /// <summary>
        /// Matching is a case-sensitive Contains, so empty text keeps every item visible. The
        /// returned query is lazy and reads the Visible flags when it is enumerated.
        /// </summary>
        public IEnumerable<ChooseLabelsItem> searchItems(string text) {
            SetAllVisible();

            foreach (var chooseLabelsItem in list)
            {
                if (!chooseLabelsItem.Label.Contains(text))
                {
                    chooseLabelsItem.Visible = false;
                }
            }

            return from ll in list
                   where ll.Visible
                   select ll;
        }
        #endregion
    }
}
