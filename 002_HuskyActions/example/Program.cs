using System;
using System.Windows.Forms;
using Husky.Actions;

namespace Husky.Example
{
    /// <summary>
    /// The caller's part: shows the dialog modally and prints the choice.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            using (VersionControlForm form = new VersionControlForm())
            {
                form.ShowDialog();
                Console.WriteLine("UpgradeSelected: " + form.UpgradeSelected);
            }
        }
    }
}
