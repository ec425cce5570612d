/*
 * Tests the GPS side of MainForm by feeding NMEA sentences straight to Process, calling the
 * display timer's handler by hand and reading the status label through reflection. One test runs
 * DataReader's demo feed without a port and counts the sentences it raises.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Minomex.FindMe;
using Xunit;

namespace FindMe.Tests
{
    public class GpsTests
    {
        static string Status(MainForm main)
        {
            return App.Get<Label>(main, "textLabel").Text;
        }

        /// <summary>
        /// The handler is called directly, so each test decides exactly how many refreshes happen
        /// instead of waiting on the timer.
        /// </summary>
        static void Tick(MainForm main)
        {
            App.Call(main, "displayTimer_Tick", null, EventArgs.Empty);
        }

        [Fact]
        public void WithoutAFixTheDotsCountAndWithOneTheMapRecentresOnIt()
        {
            MainForm main = App.Start();
            // Status V in this RMC sentence marks no fix. The status expected after two ticks
            // carries a single dot.
            main.Process("$GPRMC,161538,V,,,,,,,000000,,,N*75");
            Tick(main);
            Tick(main);
            Assert.Equal("Acquiring satellite lock .", Status(main));

            // 4449.0181 N is 44 degrees 49.0181 minutes, so 44 + 49.0181 / 60 = 44.816968.
            // 02027.6603 E gives 20 + 27.6603 / 60 = 20.461005.
            main.Process("$GPRMC,120000,A,4449.0181,N,02027.6603,E,000.0,000.0,131226,,,*00");
            Tick(main);
            GpsPoint position = App.Get<GpsPoint>(main, "position");
            Assert.Equal(44.816968, position.Latitude, 6);
            Assert.Equal(20.461005, position.Longitude, 6);
            // Once there is a fix, the status is exactly the position's own ToString text.
            Assert.Equal(position.ToString(), Status(main));

            App.Menu(main, "disconnectMenuItem_Click");
            Assert.Equal("Offline", Status(main));
            App.Close(main);
        }

        [Fact]
        public void APortThatCannotBeOpenedShowsTheErrorAndStaysOffline()
        {
            MainForm main = App.Start("Port:/nonexistent/gps\nMapFolder:none\n");
            // App.Message answers the error box with OK and returns its text.
            Assert.StartsWith("Error opening port.", App.Message(() => App.Menu(main, "connectMenuItem_Click")));
            Assert.Equal("Offline", Status(main));
            App.Close(main);
        }

        [Fact]
        public void GpsLogListsTheLinesAndOpensAgainAfterItWasClosed()
        {
            MainForm main = App.Start();
            main.Process("$GPGSV,1,1,00*79");
            main.Process("$GPRMC,161538,V,,,,,,,000000,,,N*75");
            App.Menu(main, "logMenuItem_Click");
            Form log = App.Get<Form>(main, "logForm");
            ListBox lines = App.All<ListBox>(log)[0];
            Assert.Equal(new object[] { "$GPGSV,1,1,00*79", "$GPRMC,161538,V,,,,,,,000000,,,N*75" }, lines.Items.Cast<object>());

            // Closing the log only hides it, so the same form object is visible again after the
            // menu is used a second time.
            log.Close();
            Assert.False(log.Visible);
            App.Menu(main, "logMenuItem_Click");
            Assert.True(log.Visible);
            App.Close(main);
        }

        [Fact]
        public void DemoFeedSendsGprmcSentencesAboutOnceASecondWithoutAPort()
        {
            List<string> received = new List<string>();
            DataReader reader = new DataReader("none");
            reader.dataReceived += delegate(string data) { lock (received) received.Add(data); };
            reader.Start(true);
            // About one sentence a second for three seconds should give 2 to 4 lines, which leaves
            // room for thread timing on either side.
            Thread.Sleep(3000);
            reader.Stop();

            Assert.InRange(received.Count, 2, 4);
            // Every line must be a GPRMC sentence at time 170111, with fix flag A or V and a
            // position at 43 degrees 4x minutes N and 20 degrees 1x minutes E.
            Assert.All(received, line => Assert.Matches(@"^\$GPRMC,170111,[AV],434\d\.\d{4},N,0201\d\.\d{4},E,", line));
        }
    }
}
