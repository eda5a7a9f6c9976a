/*
 * A radio button drawn as a flat toggle button, with automatic sizing turned off.
 */
using System.Windows.Forms;


namespace brirolio.lib.wf.controls
{
    public class FlatRadioButton : RadioButton
    {
        public FlatRadioButton()
        {
            FlatStyle = FlatStyle.Flat;
            Appearance = Appearance.Button;
            AutoSize = false;
        }
    }
}
