// Stand-in for the maker's WatermarkTextBox: a plain TextBox, since the program calls none of its
// own members.
using System.Windows.Controls;

namespace SolneVo.Controls
{
    public class WatermarkTextBox : TextBox
    {
    }
}
