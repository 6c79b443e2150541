using System.Windows.Forms;

namespace Halfling.Errors
{
    public partial class ErrorDescribeBox : Form
    {
    }
}
