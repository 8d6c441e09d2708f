/*
 * Keeps a byte array and writes it into a read-only monospaced text box each time Data is set.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using LORREVEX.Framework.Tools;

namespace LORREVEX.Framework.Controls
{
    /// <summary>
    /// Shows data bytes as hex ("01 A2 FF") in a read-only text box.
    /// </summary>
    public class DataDisplay : TextBox
    {
        private byte[] data = new byte[0];

        public DataDisplay()
        {
            ReadOnly = true;
            Font = new Font(FontFamily.GenericMonospace, 9f);
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public byte[] Data
        {
            get { return data; }
            set
            {
                // null becomes an empty array, so the getter never returns null.
                data = value ?? new byte[0];
                Text = data.ByteArrayToHexString();
            }
        }
    }
}
