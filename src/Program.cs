/*
 * Runs the Windows Forms message loop on an STA thread around a new MinecraftVersionNotifier.
 */
using System;
using System.Windows.Forms;

namespace Minecraft_Version_Notifier
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new MinecraftVersionNotifier());
        }
    }
}
