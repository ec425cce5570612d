/*
 * Polls a serial port on a background thread for NMEA text and raises dataReceived with each
 * pass's $GPRMC sentence, or with made-up ones in demo mode. Start opens the port and launches
 * Run, which loops every 0.9 s until Stop clears the run flag, aborts the thread and closes the
 * port. Port, thread and flags are static, so all instances share them, and the last constructed
 * instance sets the port.
 */
using System;
using System.IO.Ports;
using System.Threading;
using System.Timers;

namespace Minomex.FindMe
{
    public class DataReader
    {
        private static Thread thread = null;
        private static SerialPort serialPort;
        private static bool m_run = false;
        private static string m_port;
        private static bool m_demo;

        public static string line = "";
        private static int counter = 0;

        public delegate void DataReceivedEventHandler(string data);
        /// <summary>
        /// Raised from the worker thread, not the UI thread, so UI handlers must marshal back
        /// themselves.
        /// </summary>
        public event DataReceivedEventHandler dataReceived;

        public DataReader(string port)
        {
            m_port = port;
        }

        public void Start(bool demo)
        {
            m_demo = demo;
            if (!demo)
            {
                serialPort = new SerialPort(m_port);
                try
                {
                    serialPort.Open();
                }
                catch (Exception)
                {
                    // Wraps any open failure in one generic exception, and the thread is not
                    // started when this throws.
                    throw new Exception("Error opening port. Maybe nonexisting port, or already used by another application.");
                }
            }
            thread = new Thread(new ThreadStart(Run));
            // Set before the thread starts, or Run would see false and exit at once.
            m_run = true;
            thread.Start();
        }

        public void Stop()
        {
            m_run = false;
            // Gives the loop time to see the cleared flag, but Run sleeps 900 ms per pass, so the
            // thread may still be sleeping and is aborted below.
            Thread.Sleep(500);
            if (thread != null)
            {
                thread.Abort();
                thread = null;
            }
            if (!m_demo)
            {
                if ((serialPort != null) && (serialPort.IsOpen))
                {
                    serialPort.Close();
                }
                serialPort = null;
            }
        }

        private void Run()
        {
            byte[] buff = new byte[100];
            while(m_run)
            {
                System.Threading.Thread.Sleep(900);
                if (m_demo)
                {
                    counter++;
                        if (dataReceived != null)
                            dataReceived(randomString());
                }
                else
                    if (m_run == true)
                    {
                        // Cleared each pass, so the event fires only when this read held a
                        // complete $GPRMC line. Text after the last newline is dropped rather than
                        // kept for the next pass.
                        line = "";
                        string receivedString = serialPort.ReadExisting();
                        string oneLine;
                        int tmp=-1;
                        // Splits on the port's NewLine, and if one read holds several $GPRMC
                        // lines, only the last is kept.
                        while ((tmp = receivedString.IndexOf(serialPort.NewLine))>-1)
                        {
                            oneLine = receivedString.Substring(0, tmp);
                            receivedString = receivedString.Substring(tmp+serialPort.NewLine.Length);
                            if(oneLine.StartsWith("$GPRMC") == true) // $GPRMC,161538,V,,,,,,,000000,,,N*75
                            {
                                line = oneLine;
                            }

                        }
                        if (line.Length > 0)
                        {
                            if (dataReceived != null)
                                dataReceived(line);
                        }
                    }
            }

        }

        private string randomString()
        {
            Random r = new Random();
            string latitude = (int)(r.NextDouble() * 10 - 1) + "" + (int)(r.NextDouble() * 10 - 1) + "" + (int)(r.NextDouble() * 10 - 1) + "" + (int)(r.NextDouble() * 10 - 1);
            string longitude = (int)(r.NextDouble() * 10 - 1) + "" + (int)(r.NextDouble() * 10 - 1) + "" + (int)(r.NextDouble() * 10 - 1) + "" + (int)(r.NextDouble() * 10 - 1);
            string latdeg = (int)(r.NextDouble() * 1 - 1) + "" ;
            string longdeg = (int)(r.NextDouble() * 1 - 1) + "" ;
            // Each tick increments counter before this call, so counters 1–29 give status V and
            // 30–59 give A, repeating. For example, 45/30 = 1, which is odd, so the status is A.
            if ((counter/30)%2==0)
                return "$GPRMC,170111,V,434"+latdeg+"."+latitude+",N,0201" + longdeg + "."+longitude +",E,000.0,360.0,060199,017.5,W*73";
            else
                return "$GPRMC,170111,A,434" + latdeg + "." + latitude + ",N,0201" + longdeg + "." + longitude + ",E,000.0,360.0,060199,017.5,W*73";
        }
    }
}
