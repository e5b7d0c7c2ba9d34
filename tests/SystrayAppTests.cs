/*
 * Builds SystrayApp against a temporary state file named by APPSERVICE_STATE; whether that file
 * exists, and what it holds, decides whether the companion app answers and which earbud state it
 * reports. Private controls and fields are read by reflection. PumpUntil runs the Windows Forms
 * message loop until asynchronous updates arrive, or fails the test at a deadline. Each instance
 * points the variable at a new temp file, sets the UI culture to en-US, and deletes the file on
 * dispose.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using HPEliteBudsSystemtray;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Drives SystrayApp as Program creates it, with the companion app's stand-in reading the state
    /// file named by APPSERVICE_STATE. Needs a display (xvfb-run).
    /// </summary>
    public class SystrayAppTests : IDisposable
    {
        /// <summary>
        /// GetTempFileName creates an empty file, so tests that need the app unavailable delete it
        /// first, and the others overwrite it with JSON.
        /// </summary>
        private readonly string stateFile = Path.GetTempFileName();

        public SystrayAppTests()
        {
            Environment.SetEnvironmentVariable("APPSERVICE_STATE", stateFile);
            CultureInfo.CurrentUICulture = new CultureInfo("en-US");
        }

        public void Dispose()
        {
            File.Delete(stateFile);
        }

        private static T Field<T>(SystrayApp app, string name)
        {
            // A misspelt name makes GetField return null, so the test fails with a
            // NullReferenceException; a wrong T fails the cast.
            return (T)typeof(SystrayApp).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(app);
        }

        private static void PumpUntil(Func<bool> condition, int seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            // RequestReceived is raised through Task.Run, so DoEvents lets the queued UI work run
            // between checks every 20 ms, and the assertion fails the test once the deadline
            // passes.
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        private static Color Colour(Icon icon)
        {
            using (Bitmap bitmap = icon.ToBitmap())
            {
                // The pixel at (8,8) is enough to tell the icons apart; comparing the icon objects
                // themselves would not match resource icons.
                return bitmap.GetPixel(8, 8);
            }
        }

        [Theory]
        [InlineData("de-DE", "Earbuds nicht verbunden", "Schließen")]
        [InlineData("fr-FR", "Earbuds not connected", "Dismiss")]
        public void StartsDisconnectedInTheUsersLanguageOrEnglish(string language, string heading, string dismiss)
        {
            // Without the state file the connection cannot open, so the app stays disconnected;
            // de-DE expects German text and fr-FR expects the English fallback.
            File.Delete(stateFile);
            CultureInfo.CurrentUICulture = new CultureInfo(language);

            SystrayApp app = new SystrayApp();

            Assert.Equal(heading, Field<Label>(app, "title").Text);
            Assert.Equal(dismiss, Field<Button>(app, "dismissButton").Text);
            Assert.Equal("IXVEVO Elite Earbuds", Field<NotifyIcon>(app, "notifyIcon").Text);
            Assert.Equal(Colour(HPEliteBudsSystemtray.Properties.Resources.offline), Colour(Field<NotifyIcon>(app, "notifyIcon").Icon));
        }

        [Fact]
        public void ConnectedStatusShowsBothEarbudsAndTheLowBatteryIcon()
        {
            // A right battery of 5 is expected to select the low-battery icon, even with the left
            // at 80.
            File.WriteAllText(stateFile, "{\"connectionStatus\": \"Connected\", \"leftBattery\": 80, \"rightBattery\": 5}");

            TextWriter console = Console.Out;
            StringWriter sent = new StringWriter();
            // The console is captured only during construction, where each message sent is printed
            // as the service name followed by its keys.
            Console.SetOut(sent);
            SystrayApp app = new SystrayApp();
            Console.SetOut(console);
            NotifyIcon notifyIcon = Field<NotifyIcon>(app, "notifyIcon");
            PumpUntil(() => notifyIcon.Text.Contains("R: 5%"), 10);

            // Exactly one message, detectPairing to the HPElite service, is expected during
            // construction.
            Assert.Equal("HPElite: detectPairing", sent.ToString().Trim());

            Form form = Field<Form>(app, "form");
            Assert.Contains(Field<PictureBox>(app, "earbud1"), form.Controls.Cast<Control>());
            Assert.DoesNotContain(Field<Button>(app, "dismissButton"), form.Controls.Cast<Control>());
            Assert.Equal("80%", Field<Label>(app, "batteryLabel").Text);
            Assert.Equal("5%", Field<Label>(app, "batteryLabel2").Text);
            Assert.Contains("L: 80%  R: 5%", notifyIcon.Text);
            Assert.Equal(Colour(HPEliteBudsSystemtray.Properties.Resources.lowbattery), Colour(notifyIcon.Icon));
        }

        [Fact]
        public void UnavailableEarbudShowsNotAvailableAndAFullOneAWiderLabel()
        {
            // A value of 255 is expected to show N/A and to leave "L:" out of the tooltip, while
            // 100 widens the right label to 37 pixels.
            File.WriteAllText(stateFile, "{\"connectionStatus\": \"Connected\", \"leftBattery\": 255, \"rightBattery\": 100}");

            SystrayApp app = new SystrayApp();
            Label left = Field<Label>(app, "batteryLabel");
            Label right = Field<Label>(app, "batteryLabel2");
            PumpUntil(() => left.Text == "N/A" && right.Width == 37, 10);

            Assert.Equal("100%", right.Text);
            Assert.DoesNotContain("L:", Field<NotifyIcon>(app, "notifyIcon").Text);
        }

        [Fact]
        public void CompanionAppClosingBringsTheDisconnectedLayoutBack()
        {
            File.WriteAllText(stateFile, "{\"connectionStatus\": \"Connected\", \"leftBattery\": 60, \"rightBattery\": 60}");
            SystrayApp app = new SystrayApp();
            Label left = Field<Label>(app, "batteryLabel");
            PumpUntil(() => left.Text == "60%", 10);

            // With the file gone the next message fails, and because this connection had reached
            // the app, ServiceClosed fires once and the layout with the dismiss button returns.
            File.Delete(stateFile);
            Form form = Field<Form>(app, "form");
            Button dismissButton = Field<Button>(app, "dismissButton");
            PumpUntil(() => form.Controls.Contains(dismissButton), 20);

            Assert.False(form.Controls.Contains(left));
            Assert.Equal("Earbuds not connected", Field<Label>(app, "title").Text);
            Assert.Equal("off", Field<string>(app, "hostStatus"));
        }

        [Fact]
        public void LeftClickOpensThePopupBottomRightAndDismissHidesIt()
        {
            File.Delete(stateFile);
            SystrayApp app = new SystrayApp();
            Form form = Field<Form>(app, "form");

            // The click handler is invoked directly with a left-button MouseEventArgs, because a
            // tray icon cannot be clicked from a test; DoEvents then lets the form show.
            typeof(SystrayApp).GetMethod("NotifyIcon_Click", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(app, new object[] { null, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0) });
            Application.DoEvents();
            Rectangle workingArea = Screen.PrimaryScreen.WorkingArea;
            Assert.True(form.Visible);
            // The popup must sit flush against the bottom-right corner of the primary screen's
            // working area.
            Assert.Equal(new Point(workingArea.Right - form.Width, workingArea.Bottom - form.Height), form.Location);

            Field<Button>(app, "dismissButton").PerformClick();
            Assert.False(form.Visible);
        }
    }
}
