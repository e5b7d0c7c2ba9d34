using System.Windows.Forms;

namespace HPEliteBudsSystemtray
{
    /// <summary>
    /// A message box that closes itself once the timeout in milliseconds has passed.
    /// </summary>
    class AutoClosingMessageBox
    {
        public static void Show(string text, string caption, int timeout)
        {
            using (Form box = new Form())
            using (Timer timer = new Timer())
            {
                box.Text = caption;
                box.Controls.Add(new Label { Text = text, Dock = DockStyle.Fill });
                timer.Interval = timeout;
                timer.Tick += (sender, e) => box.Close();
                timer.Start();
                box.ShowDialog();
            }
        }
    }
}
