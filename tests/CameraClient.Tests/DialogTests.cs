/*
 * Tests the message and wait dialogs on screen. Each MessageDialog test configures a dialog, shows
 * it modally and, from the Shown handler, reads controls by name and clicks a button. The click
 * ends ShowDialog, so the assertions run afterwards on the values that were captured. Buttons are
 * found as btn1 to btn3.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using TelriRo;
using Xunit;

namespace CameraClient.Tests
{
    // Forms need an X display: run under xvfb-run.
    public class DialogTests
    {
        // Shows the dialog modally and runs onShown once it is on screen.
        private static DialogResult ShowDialog(MessageDialog dialog, Action onShown)
        {
            // Shown fires once the form first appears inside the modal loop. The handler must
            // close the dialog, for example by clicking a button, or ShowDialog never returns.
            dialog.Shown += (sender, e) => onShown();
            return dialog.ShowDialog();
        }

        private static Button FindButton(Form dialog, string name)
        {
            // The indexer returns null when no direct child has that name, and a null cast to
            // Button stays null, so a wrong name fails only where the button is used.
            return (Button) dialog.Controls[name];
        }

        [Fact]
        public void ThreeLabelsShowThreeButtonsAndAClickOnTheSecondClosesWithSecond()
        {
            using (var dialog = new MessageDialog("Delete the picture?", "Camera", MessageBoxIcon.Question))
            {
                dialog.SetButtonLabels("Yes", "No", "Cancel");
                // The handler fills these, and they are checked once ShowDialog has returned.
                int[] lefts = null;
                bool[] visible = null;

                ShowDialog(dialog, () =>
                {
                    var buttons = new[] { "btn1", "btn2", "btn3" }.Select(name => FindButton(dialog, name)).ToArray();
                    lefts = buttons.Select(button => button.Left).ToArray();
                    visible = buttons.Select(button => button.Visible).ToArray();
                    // Clicking the second button is expected to set Result to Second and hide the
                    // dialog.
                    buttons[1].PerformClick();
                });

                Assert.Equal(new[] { true, true, true }, visible);
                // Left positions rising from btn1 to btn3 match the left-to-right order of
                // ButtonChoice.
                Assert.True(lefts[0] < lefts[1] && lefts[1] < lefts[2]);
                Assert.Equal(ButtonChoice.Second, dialog.Result);
                Assert.False(dialog.Visible);
            }
        }

        [Fact]
        public void OptionIsShownAndRead()
        {
            using (var dialog = new MessageDialog("Saved.", "Camera"))
            {
                dialog.SetButtonLabels("OK");
                dialog.ShowOptionChecked("Don't ask again", true);
                bool shown = false, checkedAtStart = false;

                ShowDialog(dialog, () =>
                {
                    var option = (CheckBox) dialog.Controls["checkBox"];
                    shown = option.Visible;
                    checkedAtStart = dialog.OptionChecked;
                    // Unchecking the box before the click shows that OptionChecked follows the
                    // box's current state, not its starting value.
                    option.Checked = false;
                    FindButton(dialog, "btn1").PerformClick();
                });

                Assert.True(shown);
                Assert.True(checkedAtStart);
                Assert.False(dialog.OptionChecked);
                Assert.Equal(ButtonChoice.First, dialog.Result);
            }
        }

        [Fact]
        public void WithoutLabelsOneOkButtonReturnsOkAndTheMinimumSizeHolds()
        {
            using (var dialog = new MessageDialog("Done.", "Camera", SystemIcons.Information))
            {
                // The minimum is expected to hold for the client area, so both sides must be at
                // least 600 by 300 once shown.
                dialog.SetMinimumSize(600, 300);
                Size clientSize = Size.Empty;
                bool secondShown = true;

                var result = ShowDialog(dialog, () =>
                {
                    clientSize = dialog.ClientSize;
                    secondShown = FindButton(dialog, "btn2").Visible;
                    FindButton(dialog, "btn1").PerformClick();
                });

                // With no labels set, one OK button is expected, and its click closes with
                // DialogResult.OK.
                Assert.Equal(DialogResult.OK, result);
                Assert.False(secondShown);
                Assert.True(clientSize.Width >= 600 && clientSize.Height >= 300);
            }
        }

        [Fact]
        public void ButtonCountsOutsideOneToThreeThrow()
        {
            using (var dialog = new MessageDialog("Text", "Title"))
            {
                // Zero or four labels give ArgumentException, and null arguments to
                // ConfigureButtons give ArgumentNullException.
                Assert.Throws<ArgumentException>(() => dialog.SetButtonLabels());
                Assert.Throws<ArgumentException>(() => dialog.SetButtonLabels("1", "2", "3", "4"));
                Assert.Throws<ArgumentNullException>(() => dialog.ConfigureButtons(null, null));
            }
        }

        [Fact]
        public void WaitDialogShowsItsTitleOnceLoaded()
        {
            using (var dialog = new WaitDialog("Taking the picture"))
            {
                // Show is modeless and raises Load before returning, so the label can be read
                // right away.
                dialog.Show();

                Assert.Equal("Taking the picture", dialog.Controls["lblMessage"].Text);
                dialog.Close();
            }
        }
    }
}
