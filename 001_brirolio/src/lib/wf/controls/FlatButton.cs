/*
 * Two Button subclasses whose constructors set the same look: flat style, text and image aligned
 * middle-left, and the image placed before the text. Callers can change these properties
 * afterwards.
 */
using System.Drawing;
using System.Windows.Forms;

namespace brirolio.lib.wf.controls
{
    public class FlatButton:Button
    {
        public FlatButton()
        {
            FlatStyle = FlatStyle.Flat;
            TextAlign = ContentAlignment.MiddleLeft;
            ImageAlign = ContentAlignment.MiddleLeft;
            TextImageRelation = TextImageRelation.ImageBeforeText;
        }
    }

     public class DialogButton : Button
     {
         public DialogButton()
         {
             FlatStyle = FlatStyle.Flat;
             TextAlign = ContentAlignment.MiddleLeft;
             ImageAlign = ContentAlignment.MiddleLeft;
             TextImageRelation = TextImageRelation.ImageBeforeText;
         }
     }
}
