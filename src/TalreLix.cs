namespace TalroRix {
using System.Runtime.CompilerServices;
using System.Windows.Forms;

using Microsoft.Win32;

}
