using System.Windows.Forms;
using Minomex.FindMe;
using System.Drawing.Imaging;
using System.Timers;
using System.IO.Ports;
using System.Drawing.Drawing2D;
using Minomex.FindMe.Properties;
using OpenNETCF.Windows.Forms;

namespace Minomex.FindMe
{
}
