using System;
using System.Drawing;
using System.Windows.Forms;

namespace Minecraft_Version_Notifier
{
    public partial class Form1 : Form
    {
        public Form1(string versionType, string versionIdentifier, string customMessage)
        {
            InitializeComponent();
            this.Text = versionType;
            labelHeadline.Text = versionIdentifier;
            labelMessage.Text = customMessage;

            //Place the window at the lower right corner of the primary screen
            Rectangle workingArea = Screen.PrimaryScreen.WorkingArea;
            this.Location = new Point(workingArea.Right - this.Width, workingArea.Bottom - this.Height);
        }

        private void Form1_Click(object sender, EventArgs e)
        {
            //Close the alert
            this.Close();
        }
    }
}
