using System.Windows.Forms;

namespace HPEliteBudsSystemtray
{
    /// <summary>
    /// The tray popup; SystrayApp sets its size, colours and layout.
    /// </summary>
    class CustomForm : Form
    {
    }
}
