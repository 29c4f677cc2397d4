/*
 * A read-only, scrollable text window titled by the About resource, showing an about text followed
 * by a device list.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace appStore.View
{
    public class AppAboutForm : Form
    {
        public AppAboutForm(string about, List<string> devices)
        {
            TextBox textBox = new TextBox();
            textBox.Multiline = true;
            textBox.ReadOnly = true;
            textBox.ScrollBars = ScrollBars.Vertical;
            textBox.Dock = DockStyle.Fill;
            // For example, about "X" with devices A and B shows X, a blank line, then A and B on
            // separate lines.
            textBox.Text = about + "\r\n\r\n" + string.Join("\r\n", devices);
            Controls.Add(textBox);
            Text = (string)appStore.Control.AppStoreControl.getResource().GetObject("About");
            ClientSize = new System.Drawing.Size(360, 240);
        }
    }
}
