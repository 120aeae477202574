using System.Linq;
using System.Windows.Forms;
using Husky.Actions;
using Xunit;

namespace Tests
{
    public class VersionControlFormTests
    {
        /// <summary>
        /// Shows the dialog modally, as the example does, and presses the button with that text
        /// once it is shown, or closes it when there is none.
        /// </summary>
        private static bool ShowAndPress(string button)
        {
            using (VersionControlForm form = new VersionControlForm())
            {
                form.Shown += (sender, e) =>
                {
                    if (button == null)
                        form.Close();
                    else
                        form.Controls.OfType<Button>().Single(b => b.Text == button).PerformClick();
                };
                form.ShowDialog();
                return form.UpgradeSelected;
            }
        }

        [Fact]
        public void TheButtonPressedDecidesUpgradeSelected()
        {
            Assert.True(ShowAndPress("Upgrade to V05"));
            Assert.False(ShowAndPress("Downgrade to V02"));
            Assert.False(ShowAndPress(null));
        }
    }
}
