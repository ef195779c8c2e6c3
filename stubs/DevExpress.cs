// Stand-in for the DevExpress controls the panels use (DevExpress is not served by any registry):
// plain WinForms underneath.
using System.Windows.Forms;

namespace DevExpress.XtraEditors
{
    public class SimpleButton : Button
    {
    }
}
