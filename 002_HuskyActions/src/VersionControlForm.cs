/*
 * Shows a borderless, screen-centred prompt with two buttons, and records which one was clicked in
 * UpgradeSelected before closing. A caller reads that property after the form closes. The layout
 * is computed from the measured prompt text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Husky.Actions
{
    class VersionControlForm : Form
    {
        Button upgradeButton;
        Button downgradeButton;
        Label promptLabel;

        /// <summary>
        /// Defaults to false, so any close that does not pass through the upgrade handler reads as
        /// a downgrade choice.
        /// </summary>
        internal bool UpgradeSelected { get; private set; }

        internal VersionControlForm() => InitializeComponents();

        void InitializeComponents()
        {
            Text = "Version Control";
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ControlBox = false; // Remove window controls
            // Overrides the FixedSingle style set above, so the form has no caption or border and
            // the client area matches the form size.
            FormBorderStyle = FormBorderStyle.None; // No border        
            Font = new Font(FontFamily.GenericSansSerif, 12, FontStyle.Bold);
            string prompt = "This firmware update is only valid for touchscreen version V04.3." + Environment.NewLine + "Please check the back of the Hmi Panel for touchscreen version V04.3.";
            Size messageSize = TextRenderer.MeasureText(prompt, Font);
            int width = messageSize.Width + 40;
            int height = messageSize.Height + 20;
            int buttonHeight = 60;
            // Two text heights plus the button row: text measuring 500 by 40 gives a 540 by 180
            // form.
            Size = new Size(width, height * 2 + buttonHeight);
            promptLabel = new Label();
            promptLabel.Text = prompt;
            promptLabel.AutoSize = false; // Disable auto-sizing
            promptLabel.TextAlign = ContentAlignment.MiddleCenter; // Center the text
            promptLabel.Size = new Size(width, height); // Set custom size for the label
            // Uses ClientRectangle only after Size is set, so the positions reflect the final
            // dimensions.
            promptLabel.Location = new Point(ClientRectangle.Left, ClientRectangle.Top + 20);
            Controls.Add(promptLabel);

            upgradeButton = new Button();
            upgradeButton.Text = "Upgrade to V05";
            upgradeButton.Size = new Size(ClientRectangle.Width/2, buttonHeight);
            upgradeButton.Location = new Point(ClientRectangle.Left, ClientRectangle.Bottom - buttonHeight);
            upgradeButton.Click += UpgradeButton_Click;
            Controls.Add(upgradeButton);

            downgradeButton = new Button();
            downgradeButton.Text = "Downgrade to V02";
            downgradeButton.Size = new Size(ClientRectangle.Width / 2, buttonHeight);
            // Both buttons are half the client width and share the bottom row. With an odd width
            // such as 541, both are 270 wide and start at 0 and 271, leaving a one-pixel gap.
            downgradeButton.Location = new Point(ClientRectangle.Right-ClientRectangle.Width / 2, ClientRectangle.Bottom - buttonHeight);
            downgradeButton.Click += DowngradeButton_Click;
            Controls.Add(downgradeButton);
        }
        void UpgradeButton_Click(object sender, EventArgs e)
        {
            UpgradeSelected = true;
            // Records the choice first, so it is already set when the caller regains control.
            Close();
        }
        void DowngradeButton_Click(object sender, EventArgs e)
        {
            UpgradeSelected = false;
            Close();
        }
    }
}
