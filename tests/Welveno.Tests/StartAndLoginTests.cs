using System.Windows.Forms;
using Xunit;

namespace Welveno.Tests
{
    [Collection("Welveno")]
    public class StartAndLoginTests
    {
        private ProgramFixture program;

        public StartAndLoginTests(ProgramFixture program)
        {
            this.program = program;
        }

        [Fact]
        public void SavedAccountLogsInAndEnablesTheTasks()
        {
            // The title shows the account holder's name, not the business name.
            ProgramFixture.WaitFor(() => program.Main.Text != "Welveno - For All Your Fax Needs");
            Assert.Equal("Welveno - " + ProgramFixture.AccountName, program.Main.Text);
            Assert.True(program.OnUi(() => ProgramFixture.Get<PictureBox>(program.Main, "sendFaxIcon").Enabled));
            Assert.Equal("Logged in successfully", ProgramFixture.Get<Label>(program.Main, "hintLabel").Text);
        }
    }
}
