/*
 * Drives FrmMain through reflection on its private control fields, then checks the log text and
 * button states after a run. Also checks how EnumComboBox maps between its selected index and the
 * enum value.
 */
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using CALVITRO.FUZClient;
using CALVITRO.FUZLib;
using FUZClient;
using Xunit;

namespace CALVITRO.Tests
{
    public class ClientTests
    {
        /// <summary>
        /// GetField returns null for a name that does not match a field, so a renamed control fails
        /// here with a NullReferenceException.
        /// </summary>
        private static T Field<T>(Form form, string name)
        {
            return (T)typeof(FrmMain).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        [Fact]
        public void FrmMain_Run_ShowsTheFusedImageAndItsMeasures()
        {
            using (FrmMain form = new FrmMain())
            {
                form.Show();
                // What Add... puts into the list after the file dialog.
                Field<ListBox>(form, "lstFiles").Items.AddRange(TestImages.CreatePair(20, 12).ToArray());
                Field<EnumComboBox>(form, "cmbType").Value = Settings.eType.YUV;

                // PerformClick runs the whole fusion synchronously, so the assertions below see
                // the finished state.
                Field<Button>(form, "btnRun").PerformClick();

                Assert.Equal(new Size(20, 12), Field<PictureBox>(form, "picResult").Image.Size);
                string log = Field<TextBox>(form, "txtLog").Text;
                Assert.Contains("Fusion for G/Cr component...", log);
                Assert.Contains("Channel 3, image 2: MOD total:", log);
                // Run is enabled again and Cancel disabled, the state FusionFinishEvent leaves
                // behind.
                Assert.True(Field<Button>(form, "btnRun").Enabled);
                Assert.False(Field<Button>(form, "btnCancel").Enabled);
            }
        }

        [Fact]
        public void EnumComboBox_ValueAndAllowEmpty()
        {
            using (EnumComboBox box = new EnumComboBox())
            {
                box.EnumType = typeof(Settings.eType);
                // While empty values are allowed, nothing is selected.
                Assert.Equal(-1, box.SelectedIndex);

                box.AllowEmpty = false;
                // Turning AllowEmpty off selects the first member.
                Assert.Equal(Settings.eType.Grayscale, box.Value);
                box.SelectedIndex = 1;
                Assert.Equal(Settings.eType.RGB, box.Value);
                box.Value = Settings.eType.ObdetixUpper;
                // The selected index equals the enum's numeric value.
                Assert.Equal((int)Settings.eType.ObdetixUpper, box.SelectedIndex);
            }
        }
    }
}
