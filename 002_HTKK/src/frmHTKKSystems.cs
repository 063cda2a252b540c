using System.Windows.Forms;

namespace HTKK
{
    /// <summary>
    /// The main window: the owner of the period dialog and of the declaration window
    /// (WinSettings.myHTKKSystems).
    /// </summary>
    public partial class frmHTKKSystems : Form
    {
    }
}
