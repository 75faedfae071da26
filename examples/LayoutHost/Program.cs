using System;
using System.Windows;
using TeltaTro.MelsaNex.Controllers;
using TeltaTro.MelsaNex.Controls.Layout;

namespace LayoutHost
{
    /// <summary>
    /// The host's part: a window whose content is the layout window, served by the host stand-in
    /// controller.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            var layout = new LayoutControl();
            layout.Controller = new HostLayoutController { Layout = layout };
            new Application().Run(new Window { Title = "Layout", Width = 1024, Height = 768, Content = layout });
        }
    }
}
