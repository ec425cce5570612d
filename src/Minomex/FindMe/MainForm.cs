/*
 * Shows a tile-based map for a GPS receiver on a single form, centred on either the last GPS fix
 * or a position the user pans to. Startup runs through Init: it reads the settings, indexes the
 * map tile files and the point-of-interest layers, and then shows the form. Load then connects a
 * DataReader whose sentences reach Process, which stores each fix in location. A timer copies
 * location into position and repaints the view. Painting draws the tiles, waypoints, layer markers
 * and a cross-hair, and records centerPixel and the marker hit boxes that the mouse handlers use
 * afterwards.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO.Ports;
using System.Globalization;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using System.Resources;
using System.Drawing.Drawing2D;
using System.Threading;
using Minomex.FindMe;
using System.Drawing.Imaging;
using System.Timers;
using Minomex.FindMe.Properties;
using OpenNETCF.Windows.Forms;



namespace Minomex.FindMe
{
	/// <summary>
	/// Main window. It owns the GPS reader, the settings table, the tile index and cache, the
	/// waypoint list and the data layers, and routes menu, mouse and timer events to them.
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
        private System.Windows.Forms.MainMenu mainMenu;
        private System.Windows.Forms.MenuItem fileMenuItem;
        private System.Windows.Forms.MenuItem settingsMenuItem;
        private DisplayPanel displayPane;
        private System.Windows.Forms.MenuItem exitMenuItem;
        private System.Windows.Forms.Button zoomInButton;
        private System.Windows.Forms.Button zoomOutButton;
        private System.Windows.Forms.Panel statusPanel;
        private System.Windows.Forms.Label textLabel;
        private System.Windows.Forms.Timer displayTimer;
        private System.Windows.Forms.MenuItem aboutMenuItem;
        private System.Windows.Forms.MenuItem connectMenuItem;
        private System.Windows.Forms.MenuItem disconnectMenuItem;
        private System.Windows.Forms.MenuItem logMenuItem;
        private System.Windows.Forms.MenuItem menuItem2;
        private ContextMenu contextMenu;
        private MenuItem addWaypointMenuItem;
        private MenuItem waypointsMenuItem;
        private MenuItem addWaypointMainMenuItem;
        private MenuItem clearWaypointsMenuItem;
        private MenuItem saveWaypointsMenuItem;
        private MenuItem menuItem3;
        private MenuItem defaultViewMenuItem;
        private MenuItem menuItem5;
        private MenuItem dataMenuItem;
        private MenuItem layersMenuItem;
        private LogForm logForm;

		/// <summary>
		/// Required designer variable.
		/// </summary>
        private System.ComponentModel.IContainer components = null;

		public MainForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
            logForm = new LogForm();
		}


        // Form overrides dispose to clean up the component list.
        protected override void Dispose( bool disposing )
        {
            // Only an explicit Dispose frees the designer components; a finalizer call skips them
            // and goes straight to the base class.
            if( disposing )
            {
                if( components != null )
                    components.Dispose();
            }
            base.Dispose( disposing );
        }
          
        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainMenu = new System.Windows.Forms.MainMenu();
            this.fileMenuItem = new System.Windows.Forms.MenuItem();
            this.connectMenuItem = new System.Windows.Forms.MenuItem();
            this.disconnectMenuItem = new System.Windows.Forms.MenuItem();
            this.logMenuItem = new System.Windows.Forms.MenuItem();
            this.menuItem5 = new System.Windows.Forms.MenuItem();
            this.waypointsMenuItem = new System.Windows.Forms.MenuItem();
            this.addWaypointMainMenuItem = new System.Windows.Forms.MenuItem();
            this.saveWaypointsMenuItem = new System.Windows.Forms.MenuItem();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.clearWaypointsMenuItem = new System.Windows.Forms.MenuItem();
            this.dataMenuItem = new System.Windows.Forms.MenuItem();
            this.layersMenuItem = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.defaultViewMenuItem = new System.Windows.Forms.MenuItem();
            this.settingsMenuItem = new System.Windows.Forms.MenuItem();
            this.aboutMenuItem = new System.Windows.Forms.MenuItem();
            this.exitMenuItem = new System.Windows.Forms.MenuItem();
            this.statusPanel = new System.Windows.Forms.Panel();
            this.textLabel = new System.Windows.Forms.Label();
            this.displayTimer = new System.Windows.Forms.Timer();
            this.contextMenu = new System.Windows.Forms.ContextMenu();
            this.addWaypointMenuItem = new System.Windows.Forms.MenuItem();
            this.displayPane = new Minomex.FindMe.DisplayPanel();
            this.zoomOutButton = new System.Windows.Forms.Button();
            this.zoomInButton = new System.Windows.Forms.Button();
            this.statusPanel.SuspendLayout();
            this.displayPane.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenu
            // 
            this.mainMenu.MenuItems.Add( this.fileMenuItem );
            // 
            // fileMenuItem
            // 
            this.fileMenuItem.MenuItems.Add( this.connectMenuItem );
            this.fileMenuItem.MenuItems.Add( this.disconnectMenuItem );
            this.fileMenuItem.MenuItems.Add( this.logMenuItem );
            this.fileMenuItem.MenuItems.Add( this.menuItem5 );
            this.fileMenuItem.MenuItems.Add( this.waypointsMenuItem );
            this.fileMenuItem.MenuItems.Add( this.dataMenuItem );
            this.fileMenuItem.MenuItems.Add( this.menuItem2 );
            this.fileMenuItem.MenuItems.Add( this.defaultViewMenuItem );
            this.fileMenuItem.MenuItems.Add( this.settingsMenuItem );
            this.fileMenuItem.MenuItems.Add( this.aboutMenuItem );
            this.fileMenuItem.MenuItems.Add( this.exitMenuItem );
            this.fileMenuItem.Text = "Menu";
            this.fileMenuItem.Popup += new System.EventHandler( this.fileMenuItem_Popup );
            // 
            // connectMenuItem
            // 
            this.connectMenuItem.Text = "Start GPS";
            this.connectMenuItem.Click += new System.EventHandler( this.connectMenuItem_Click );
            // 
            // disconnectMenuItem
            // 
            this.disconnectMenuItem.Text = "Stop GPS";
            this.disconnectMenuItem.Click += new System.EventHandler( this.disconnectMenuItem_Click );
            // 
            // logMenuItem
            // 
            this.logMenuItem.Text = "GPS Log";
            this.logMenuItem.Click += new System.EventHandler( this.logMenuItem_Click );
            // 
            // menuItem5
            // 
            this.menuItem5.Text = "-";
            // 
            // waypointsMenuItem
            // 
            this.waypointsMenuItem.MenuItems.Add( this.addWaypointMainMenuItem );
            this.waypointsMenuItem.MenuItems.Add( this.saveWaypointsMenuItem );
            this.waypointsMenuItem.MenuItems.Add( this.menuItem3 );
            this.waypointsMenuItem.MenuItems.Add( this.clearWaypointsMenuItem );
            this.waypointsMenuItem.Text = "Waypoints";
            // 
            // addWaypointMainMenuItem
            // 
            this.addWaypointMainMenuItem.Text = "Add Waypoint Here";
            this.addWaypointMainMenuItem.Click += new System.EventHandler( this.addWaypointMainMenuItem_Click );
            // 
            // saveWaypointsMenuItem
            // 
            this.saveWaypointsMenuItem.Text = "Save Waypoints";
            this.saveWaypointsMenuItem.Click += new System.EventHandler( this.saveWaypointsMenuItem_Click );
            // 
            // menuItem3
            // 
            this.menuItem3.Text = "-";
            // 
            // clearWaypointsMenuItem
            // 
            this.clearWaypointsMenuItem.Text = "Clear Waypoints";
            this.clearWaypointsMenuItem.Click += new System.EventHandler( this.clearWaypointsMenuItem_Click );
            // 
            // dataMenuItem
            // 
            this.dataMenuItem.MenuItems.Add( this.layersMenuItem );
            this.dataMenuItem.Text = "Data";
            // 
            // layersMenuItem
            // 
            this.layersMenuItem.Text = "Info Layers";
            this.layersMenuItem.Click += new System.EventHandler( this.layersMenuItem_Click );
            // 
            // menuItem2
            // 
            this.menuItem2.Text = "-";
            // 
            // defaultViewMenuItem
            // 
            this.defaultViewMenuItem.Text = "Default View";
            this.defaultViewMenuItem.Click += new System.EventHandler( this.defaultViewMenuItem_Click );
            // 
            // settingsMenuItem
            // 
            this.settingsMenuItem.Text = "Settings ...";
            this.settingsMenuItem.Click += new System.EventHandler( this.settingsMenuItem_Click );
            // 
            // aboutMenuItem
            // 
            this.aboutMenuItem.Text = "About";
            this.aboutMenuItem.Click += new System.EventHandler( this.aboutMenuItem_Click );
            // 
            // exitMenuItem
            // 
            this.exitMenuItem.Text = "E&xit";
            this.exitMenuItem.Click += new System.EventHandler( this.exitMenuItem_Click );
            // 
            // statusPanel
            // 
            this.statusPanel.BackColor = System.Drawing.Color.Gainsboro;
            this.statusPanel.Controls.Add( this.textLabel );
            this.statusPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.statusPanel.Location = new System.Drawing.Point( 0, 250 );
            this.statusPanel.Name = "statusPanel";
            this.statusPanel.Size = new System.Drawing.Size( 240, 18 );
            // 
            // textLabel
            // 
            this.textLabel.Font = new System.Drawing.Font( "Tahoma", 7F, System.Drawing.FontStyle.Regular );
            this.textLabel.Location = new System.Drawing.Point( 3, 4 );
            this.textLabel.Name = "textLabel";
            this.textLabel.Size = new System.Drawing.Size( 233, 12 );
            this.textLabel.Text = "Offline";
            // 
            // displayTimer
            // 
            this.displayTimer.Interval = 1000;
            this.displayTimer.Tick += new System.EventHandler( this.displayTimer_Tick );
            // 
            // contextMenu
            // 
            this.contextMenu.MenuItems.Add( this.addWaypointMenuItem );
            // 
            // addWaypointMenuItem
            // 
            this.addWaypointMenuItem.Text = "Add Waypoint here";
            this.addWaypointMenuItem.Click += new System.EventHandler( this.addWaypointMenuItem_Click );
            // 
            // displayPane
            // 
            this.displayPane.BackColor = System.Drawing.Color.Khaki;
            this.displayPane.ContextMenu = this.contextMenu;
            this.displayPane.Controls.Add( this.zoomOutButton );
            this.displayPane.Controls.Add( this.zoomInButton );
            this.displayPane.Dock = System.Windows.Forms.DockStyle.Fill;
            this.displayPane.Location = new System.Drawing.Point( 0, 0 );
            this.displayPane.Name = "displayPane";
            this.displayPane.Size = new System.Drawing.Size( 240, 268 );
            this.displayPane.TabIndex = 1;
            this.displayPane.MouseDown += new System.Windows.Forms.MouseEventHandler( this.displayPane_MouseDown );
            this.displayPane.Paint += new System.Windows.Forms.PaintEventHandler( this.displayPane_Paint );
            this.displayPane.MouseUp += new System.Windows.Forms.MouseEventHandler( this.displayPane_MouseUp );
            // 
            // zoomOutButton
            // 
            this.zoomOutButton.Font = new System.Drawing.Font( "Tahoma", 7F, System.Drawing.FontStyle.Regular );
            this.zoomOutButton.Location = new System.Drawing.Point( 180, 227 );
            this.zoomOutButton.Name = "zoomOutButton";
            this.zoomOutButton.Size = new System.Drawing.Size( 56, 20 );
            this.zoomOutButton.TabIndex = 6;
            this.zoomOutButton.Text = "Zoom Out";
            this.zoomOutButton.Click += new System.EventHandler( this.zoomOutButton_Click );
            // 
            // zoomInButton
            // 
            this.zoomInButton.Font = new System.Drawing.Font( "Tahoma", 7F, System.Drawing.FontStyle.Regular );
            this.zoomInButton.Location = new System.Drawing.Point( 180, 204 );
            this.zoomInButton.Name = "zoomInButton";
            this.zoomInButton.Size = new System.Drawing.Size( 56, 20 );
            this.zoomInButton.TabIndex = 5;
            this.zoomInButton.Text = "Zoom In";
            this.zoomInButton.Click += new System.EventHandler( this.zoomInButton_Click );
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF( 96F, 96F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size( 240, 268 );
            this.ContextMenu = this.contextMenu;
            this.Controls.Add( this.statusPanel );
            this.Controls.Add( this.displayPane );
            this.Menu = this.mainMenu;
            this.MinimizeBox = false;
            this.Name = "MainForm";
            this.Text = "FenviNo";
            this.Closing += new System.ComponentModel.CancelEventHandler( this.MainForm_Closing );
            this.Load += new System.EventHandler( this.MainForm_Load );
            this.statusPanel.ResumeLayout( false );
            this.displayPane.ResumeLayout( false );
            this.ResumeLayout( false );

        }

        #endregion






        #region Variables and properties

        /// <summary>
        /// Connection states held in status. INVALID means offline, SCAN means the reader is
        /// running without a valid fix, and VALID means the last sentence carried a fix.
        /// </summary>
        const int STATUS_INVALID = 0;
        const int STATUS_SCAN = 1;
        const int STATUS_VALID = 2;
        /// <summary>
        /// Number of dot counts cycled in the "Acquiring" message, so the message shows 0 to 3
        /// dots.
        /// </summary>
        const int SCAN_STEPS = 4;

        internal SplashScreen splashScreen = null;
        /// <summary>
        /// Stays false until Init has read settings and maps; until then Paint draws nothing.
        /// </summary>
        bool ready = false;
        /// <summary>
        /// Settings keyed by "Port", "MapFolder", "StartMagnitude", "StartLatitude" and
        /// "StartLevel". All values are strings, and StartMagnitude holds the longitude.
        /// </summary>
        Hashtable settings = new Hashtable();
        /// <summary>
        /// Zoom bounds. Level is clamped to this range on load and on every zoom, and the zoom
        /// buttons are disabled at each end.
        /// </summary>
        static int maxLevel = 16;
        static int minLevel = 1;
        /// <summary>
        /// In-memory tile bitmaps keyed by the quad key string.
        /// </summary>
        Hashtable tiles = new Hashtable();
        /// <summary>
        /// Maps a key built from a folder prefix and a file name to the tile file path, filled by
        /// ReadMapFolder.
        /// </summary>
        Hashtable tileHash = new Hashtable();
        /// <summary>
        /// Keys in insertion order, used by AddToCache to choose which bitmaps to dispose.
        /// </summary>
        ArrayList tileCache = new ArrayList();
        int cacheSize = 10;

        /// <summary>
        /// Created in MainForm_Load. Start and Stop depend on it.
        /// </summary>
        DataReader reader = null;

        /// <summary>
        /// Last raw sentence passed to Process, read by LogMessage on the UI thread.
        /// </summary>
        string text = "Start";
        CultureInfo usFormat = new CultureInfo("en-US");
        /// <summary>
        /// Centre of the displayed map. It follows GPS fixes while a fix is valid, and panning or
        /// DefaultView also set it.
        /// </summary>
        GpsPoint position = new GpsPoint();
        /// <summary>
        /// Most recent fix parsed by Process, copied into position on timer ticks.
        /// </summary>
        GpsPoint location = new GpsPoint();
        /// <summary>
        /// Global pixel coordinate of position at the current level, recomputed on each paint and
        /// reused by the waypoint, marker and panning code.
        /// </summary>
        Point centerPixel = new Point();
        /// <summary>
        /// Screen point where the last press started, compared on release to tell a drag from a
        /// tap.
        /// </summary>
        Point previousPoint = new Point();
        bool isValid = false;
        int status = STATUS_INVALID;
        int timerCounter = 0;
        /// <summary>
        /// Current zoom level. Tile keys, pixel positions and marker filtering all depend on it.
        /// </summary>
        int level = 11;
        Bitmap backgroundImage = null;
        Image infoImage = null;
        /// <summary>
        /// Hit boxes of the layer points drawn in the last paint, rebuilt by PaintMarkers and
        /// searched on tap.
        /// </summary>
        List<Marker> markers = new List<Marker>();
        List<POI> waypoints = new List<POI>();
        List<DataLayer> layers = new List<DataLayer>();
        Brush markerBrush = null;
        Pen markerPen = null;

        #endregion

        #region Methods

        public delegate void EmptyDelegate();

        /// <summary>
        /// Sets status from isValid and refreshes the label, map and timer. Off the UI thread, the
        /// three updates are queued with BeginInvoke in that same order.
        /// </summary>
        private void MainForm_ValidityChanged(object sender, EventArgs e)
        {
            if (isValid)
            {
                status = STATUS_VALID;
            }
            else
            {
                status = STATUS_SCAN;
            }
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new EmptyDelegate(DisplayMessage));
                this.BeginInvoke(new EmptyDelegate(Display));
                this.BeginInvoke(new EmptyDelegate(AdjustTimer));
            }
            else
            {
                DisplayMessage();
                Display();
                AdjustTimer();
            }
        }
 
        /// <summary>
        /// Renders the visible tiles into an off-screen bitmap and copies it to the panel, then
        /// draws waypoints, markers and a red cross-hair at the panel centre.
        /// </summary>
        private void displayPane_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            if (ready)
            {
                int x = 0, y = 0;
                Point dispCenter = new Point(displayPane.Bounds.Width / 2, displayPane.Bounds.Height / 2);

                int tileX = 0, tileY = 0;

                // Converts the centre position to a global pixel at this level. The screen
                // corners, offset by half the panel size, then give the range of tiles to draw.
                Tiles.LatLongToPixelXY(position.Latitude, position.Longitude, level, out x, out y);

                centerPixel = new Point(x, y);

                int startX = x - displayPane.Bounds.Width / 2;
                int startY = y - displayPane.Bounds.Height / 2;
                int finishX = x + displayPane.Bounds.Width / 2;
                int finishY = y + displayPane.Bounds.Height / 2;
                int minTileX = 0;
                int minTileY = 0;
                int maxTileX = 0;
                int maxTileY = 0;
                Tiles.PixelXYToTileXY(startX, startY, out minTileX, out minTileY);
                Tiles.PixelXYToTileXY(finishX, finishY, out maxTileX, out maxTileY);

                Tiles.PixelXYToTileXY(x, y, out tileX, out tileY);
                // restX and restY are the offset of the centre pixel inside its own tile.
                int restX = x % Tiles.TileSize;
                int restY = y % Tiles.TileSize;

                // The off-screen bitmap is reused while the panel keeps its size, and made again
                // at the new size when the panel is resized.
                if (backgroundImage == null || backgroundImage.Size != displayPane.Bounds.Size)
                {
                    if (backgroundImage != null) backgroundImage.Dispose();
                    backgroundImage = new Bitmap(displayPane.Bounds.Width, displayPane.Bounds.Height);
                }
                // The bitmap is cleared to white, so tiles with no cached bitmap and no file stay
                // white.
                Graphics bg = Graphics.FromImage(backgroundImage);
                bg.Clear(Color.White);

                for (int j = minTileY; j <= maxTileY; j++)
                {
                    for (int i = minTileX; i <= maxTileX; i++)
                    {
                        // Places each tile relative to the centre tile. For example, with the
                        // panel centre at x=120 and restX=100, the centre tile's left edge is at
                        // 20 and the tile to its right starts at 20 plus TileSize.
                        int posX = dispCenter.X - restX + (i - tileX) * Tiles.TileSize;
                        int posY = dispCenter.Y - restY + (j - tileY) * Tiles.TileSize;


                        string quadKey = Tiles.TileXYToQuadKey(i, j, level);

                        // Looks in the memory cache first. On a miss, the tile is loaded from the
                        // file recorded in tileHash, drawn, and added to the cache.
                        Bitmap currentTile = tiles[quadKey] as Bitmap;

                        if (currentTile != null)
                        {
                            bg.DrawImage(currentTile, posX, posY);
                        }
                        else
                        {
                            string location = tileHash[quadKey] as string;

                            if (location != null)
                            {
                                currentTile = new Bitmap(location);
                                bg.DrawImage(currentTile, posX, posY);
                                AddToCache(quadKey, currentTile);

                            }
                        }
                    }

                    e.Graphics.DrawImage(backgroundImage, 0, 0);
                }

                // Waypoints and markers are drawn straight onto the panel graphics, on top of the
                // copied background.
                PaintWaypoints(e.Graphics, displayPane.Bounds);
                PaintMarkers(e.Graphics, displayPane.Bounds);




                // Two 10-pixel red lines at the panel centre mark the current position.
                e.Graphics.DrawLine(Pens.Red, dispCenter.X - 5, dispCenter.Y, dispCenter.X + 5, dispCenter.Y);
                e.Graphics.DrawLine(Pens.Red, dispCenter.X, dispCenter.Y - 5, dispCenter.X, dispCenter.Y + 5);

                bg.Dispose();
            }

        }

        public void PaintTrack(Graphics g, Rectangle clip)
        {
            

        }
 
        /// <summary>
        /// Rebuilds the marker list from every visible layer and draws a small orange dot for each
        /// point inside the current view. This keeps the tap hit test in step with what was last
        /// drawn.
        /// </summary>
        public void PaintMarkers(Graphics g, Rectangle clip)
        {
            markers.Clear();

            // The view rectangle in global pixels, centred on centerPixel and the size of the
            // panel.
            Rectangle rect = new Rectangle(centerPixel.X - clip.Width / 2, centerPixel.Y - clip.Height / 2, clip.Width, clip.Height);

            foreach (DataLayer layer in layers)
            {
                if(layer.Visible)
                foreach (POI point in layer.Points)
                {
                    // A point appears only once the zoom level has reached its MaxLevel.
                    if (point.MaxLevel <= level)
                    {
                        int x = 0, y = 0;
                        Tiles.LatLongToPixelXY(point.Latitude, point.Longitude, level, out x, out y);
                        if (rect.Contains(x, y))
                        {
                            // The hit box is 10 by 10 pixels and starts 6 pixels above and to the
                            // left of the point, in panel coordinates.
                            Marker marker = new Marker(new Rectangle(x - rect.Left - 6, y - rect.Top - 6, 10, 10), point);
                            markers.Add(marker);
                        }
                    }
                }
            }


            foreach (Marker marker in markers)
            {
                if (markerBrush == null) markerBrush = new SolidBrush(Color.Orange);
                if (markerPen == null) markerPen = new Pen(Color.Black);
                int w = 3;

                // Hint chooses where the 3-pixel dot sits relative to the hit box: a Hint of 0
                // places it near the top right corner, and any other value places it lower and
                // further right.
                if (marker.Point.Hint == 0)
                {
                    g.FillEllipse(markerBrush, marker.Bounds.Right - 1, marker.Bounds.Top - 2, w, w);
                    g.DrawEllipse(markerPen, marker.Bounds.Right - 1, marker.Bounds.Top - 2, w, w);
                }
                else
                {
                    g.FillEllipse(markerBrush, marker.Bounds.Right + 2, marker.Bounds.Top + 4, w, w);
                    g.DrawEllipse(markerPen, marker.Bounds.Right + 2, marker.Bounds.Top + 4, w, w);

                }

                
            }

        }

        /// <summary>
        /// Draws each waypoint inside the view as a red 5 by 5 square centred on it. Nothing is
        /// drawn below zoom level 15.
        /// </summary>
        public void PaintWaypoints(Graphics g, Rectangle clip)
        {
            if (level >= 15)
            {

                Rectangle rect = new Rectangle(centerPixel.X - clip.Width / 2, centerPixel.Y - clip.Height / 2, clip.Width, clip.Height);

                foreach (POI point in waypoints)
                {
                    int x = 0, y = 0;
                    Tiles.LatLongToPixelXY(point.Latitude, point.Longitude, level, out x, out y);
                    if (rect.Contains(x, y))
                    {
                        // Subtracting the view's left and top edges turns global pixels into panel
                        // coordinates.
                        int RX = x - (centerPixel.X - clip.Width / 2);
                        int RY = y - (centerPixel.Y - clip.Height / 2);
                        g.FillRectangle(Brushes.Red, RX - 2, RY - 2, 5, 5);
                        g.DrawRectangle(Pens.Black, RX - 2, RY - 2, 5, 5);
                    }
                }
            }
        }

        private void exitMenuItem_Click(object sender, System.EventArgs e)
        {
            Exit();
        }

        /// <summary>
        /// Shared shutdown path for the Exit menu item and the Closing event.
        /// </summary>
        private void Exit()
        {
            // Stop runs before the settings are saved, so the position saved is the last one
            // displayed. Application.Exit raises Closing again, which must not come back here.
            this.Closing -= new System.ComponentModel.CancelEventHandler( this.MainForm_Closing );
            Stop();
            SaveSettings();
            Application.Exit();
        }

        /// <summary>
        /// Marks the state offline, stops the reader and waits one second, then turns off the timer
        /// and redraws with the "Offline" label.
        /// </summary>
        private void Stop()
        {
            status = STATUS_INVALID;
            isValid = false;
            if (reader != null)
            {
                reader.Stop();
                Thread.Sleep(1000);
            }

            displayTimer.Enabled = false;
            Display();
            DisplayMessage();
        }


        /// <summary>
        /// Stores a loaded tile and records its key so it can be trimmed later.
        /// </summary>
        private void AddToCache(string key, Bitmap image)
        {
            tiles[key] = image;
            tileCache.Add(key);
            // The cache grows to twice cacheSize and is then cut back to the first cacheSize keys
            // added. With cacheSize 10, the 21st tile trims the list to 10, and tiles 11 to 21 are
            // disposed, removed from memory and reloaded from disk on the next paint. The caller
            // has already drawn the new tile.
            if (tileCache.Count > cacheSize * 2)
            {
                for (int i = cacheSize; i < tileCache.Count; i++)
                {
                    ((Bitmap)tiles[tileCache[i]]).Dispose();
                    tiles.Remove(tileCache[i]);
                }

                tileCache.RemoveRange(cacheSize, tileCache.Count - cacheSize);
            }
        }

        /// <summary>
        /// Handles one sentence from the reader. It stores the sentence for the log and, for
        /// $GPRMC, updates location and isValid.
        /// </summary>
        public void Process(string content)
        {
            text = content;

            string[] splittedLine = content.Split(new char[] { ',' });
            if (splittedLine.Length > 0)
            {
                if (splittedLine[0] == "$GPRMC")
                {
                    // Field 2 holds the RMC status, and "A" marks a valid fix. Any other value
                    // clears isValid and leaves location unchanged.
                    bool valid = splittedLine[2] == "A";
                    if (valid)
                    {
                        // Splits ddmm.mmmm into degrees and minutes. For example, "4849.0181"
                        // gives 48 + 49.0181/60 ≈ 48.81697. Longitude uses three degree digits
                        // (dddmm.mmmm).
                        double latitude = Convert.ToDouble(splittedLine[3].Substring(0, 2));
                        double lat_minutes = Convert.ToDouble(splittedLine[3].Substring(2), usFormat);
                        latitude = latitude + lat_minutes / 60;

                        double longitude = Convert.ToDouble(splittedLine[5].Substring(0, 3));
                        double lon_minutes = Convert.ToDouble(splittedLine[5].Substring(3), usFormat);
                        longitude = longitude + lon_minutes / 60;

                        // The GpsPoint constructor takes longitude first, then latitude.
                        location = new GpsPoint(longitude, latitude);
                    }
                    isValid = valid;
                }

                // Invoke runs LogMessage on the form's thread and waits for it, so the log reads
                // text before the next sentence overwrites it.
                this.Invoke(new EventHandler(LogMessage));
            }

        }

        public void Display()
        {
            displayPane.Refresh();
        }

        /// <summary>
        /// Polls every 5 seconds with a fix and every second while scanning. When offline, the
        /// timer is left as it is; Stop disables it.
        /// </summary>
        public void AdjustTimer()
        {
            if (status == STATUS_VALID)
            {
                displayTimer.Interval = 5000;
                displayTimer.Enabled = true;
            }
            else if (status == STATUS_SCAN)
            {
                displayTimer.Interval = 1000;
                displayTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Shows the position when a fix is valid, "Acquiring satellite lock" followed by
        /// timerCounter dots while scanning, and "Offline" otherwise.
        /// </summary>
        public void DisplayMessage()
        {
            if (status == STATUS_VALID)
            {
                textLabel.Text = position.ToString();
            }
            else if (status == STATUS_SCAN)
            {
                string message = "Acquiring satellite lock ";
                for (int i = 0; i < timerCounter; i++)
                {
                    message += ".";
                }
                textLabel.Text = message;
            }
            else
            {
                textLabel.Text = "Offline";
            }
        }

        #endregion


        /// <summary>
        /// Loads settings.dat from the program folder. A read failure is ignored. Defaults are then
        /// filled in for each missing key, and position and level are taken from the result.
        /// </summary>
        private void ReadSettings()
        {
            string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + Path.DirectorySeparatorChar + "settings.dat";

            if (File.Exists(path))
            {
                try
                {
                    settings = HashtableWriter.Read(path);
                }
                catch (Exception)
                {
                }
            }

            // "COM5" is used only when the file has no Port entry.
            if (!settings.Contains("Port")) settings["Port"] = "COM5";
            // When no map folder is stored, the storage cards are searched first, and the fixed
            // path is used only when that search finds nothing.
            if (!settings.Contains("MapFolder"))
            {
                string folder = ScanForMaps();

                if (folder == string.Empty)
                {
                    settings["MapFolder"] = "\\SD Card\\MGMapsCache";
                }
                else
                {
                    settings["MapFolder"] = folder;
                }
            }

            if (!settings.Contains("StartMagnitude")) settings["StartMagnitude"] = "20.461005277";
            if (!settings.Contains("StartLatitude")) settings["StartLatitude"] = "44.816969166";
            if (!settings.Contains("StartLevel")) settings["StartLevel"] = "11";


            // Values are parsed as en-US, so a decimal point is expected whatever the device
            // culture.
            position = new GpsPoint(Convert.ToDouble(settings["StartMagnitude"],usFormat), Convert.ToDouble(settings["StartLatitude"],usFormat));
            level = Convert.ToInt32(settings["StartLevel"]);
            // Clamps the stored level into the zoom range. For example, 20 becomes 16 and 0
            // becomes 1.
            level = Math.Min(maxLevel, Math.Max(minLevel, level));
        }

        /// <summary>
        /// Writes the current centre and level back to settings.dat, using the same keys and en-US
        /// format that ReadSettings parses.
        /// </summary>
        private void SaveSettings()
        {
            string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + Path.DirectorySeparatorChar + "settings.dat";

            settings["StartMagnitude"] = String.Format(usFormat.NumberFormat,"{0}", position.Longitude);
            settings["StartLatitude"] = String.Format(usFormat.NumberFormat, "{0}", position.Latitude);
            settings["StartLevel"] = level.ToString();
          
            
           

            HashtableWriter.Write(path, settings);

        }

        /// <summary>
        /// Loads every .poi file in the map folder as a visible layer named after the file. A file
        /// that fails to load is skipped.
        /// </summary>
        private void ReadPoints()
        {
            string foldername = settings["MapFolder"] as string;

            if (Directory.Exists(foldername))
            {
                string[] files = Directory.GetFiles(foldername, "*.poi");

                foreach (string file in files)
                {
                    try
                    {

                        string name = Path.GetFileNameWithoutExtension(file);
                     
                        DataLayer layer = new DataLayer(name,POIReader.Read(file),true);

                        layers.Add(layer);

                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Looks in the root directory for folders marked both Temporary and Directory. It returns
        /// the first one that holds the cache subfolder, or an empty string when none does.
        /// </summary>
        private string ScanForMaps()
        {
            DirectoryInfo DIF = new DirectoryInfo("\\");
            FileAttributes folder = FileAttributes.Temporary | FileAttributes.Directory;
            foreach (DirectoryInfo DI in DIF.GetDirectories())
            {
                if ((DI.Attributes & folder) == folder)
                {
                    // DI.Name is the bare folder name, so the result is built from that name plus
                    // the subfolder, not from a full path.
                    string foldername = DI.Name + Path.DirectorySeparatorChar + "MGMapsCache";

                    if (Directory.Exists(foldername))
                    {
                        return foldername;
                    }
                }
            }

            return string.Empty;
        }

        private void ReadMaps()
        {
            string foldername = settings["MapFolder"] as string;

            ReadMapFolder(foldername);
        }

        /// <summary>
        /// Indexes every .mgm file under the folder, recursively. Each file is keyed by a prefix
        /// taken from the path and the file's own name.
        /// </summary>
        private void ReadMapFolder(string folder)
        {
            if (Directory.Exists(folder))
            {
                // The prefix is the text after the last "_" in the path, up to the next separator.
                // For example, "\maps\set_A\7" gives "A", and a file "x.mgm" under it is keyed
                // "A_x". Paint looks keys up by the string that Tiles.TileXYToQuadKey returns, so
                // the two must agree.
                int from = folder.LastIndexOf("_") + 1;
                int until = folder.IndexOf(Path.DirectorySeparatorChar, from);
                string prefix = until < 0 ? folder.Substring(from) : folder.Substring(from, until - from);


                string[] files = Directory.GetFiles(folder, "*.mgm");

                foreach (string file in files)
                {
                    try
                    {

                        string name = prefix+"_"+Path.GetFileNameWithoutExtension(file);
                        // A later file with the same key replaces the earlier path.
                        tileHash[name] = file;


                    }
                    catch (Exception)
                    {
                    }
                }

                string[] subfolders = Directory.GetDirectories(folder);

                foreach (string subfolder in subfolders)
                {
                    ReadMapFolder(subfolder);
                }

            }
        }

        /// <summary>
        /// Restarts the reader in scanning state with a 1-second timer. Any exception is shown in a
        /// message box instead of being thrown.
        /// </summary>
        private void Start()
        {

            try
            {
                isValid = false;
                // The reader is stopped before it is started, so choosing Start while already
                // running does not begin a second session.
                reader.Stop();
                reader.Start(false);
                status = STATUS_SCAN;
                timerCounter = 0;
                displayTimer.Interval = 1000;
                displayTimer.Enabled = true;
            }
            catch (Exception error)
            {
                MessageBox.Show(error.Message);
            }
        }

        private void settingsMenuItem_Click(object sender, System.EventArgs e)
        {
            SettingsForm form = new SettingsForm(settings);
            form.ShowDialog();
        }

        private void zoomInButton_Click(object sender, System.EventArgs e)
        {
            ZoomIn();
        }

        /// <summary>
        /// Resets the view to level 11 and the same start coordinates that ReadSettings uses as
        /// defaults, changing the fields of position in place.
        /// </summary>
        private void DefaultView()
        {
            level = 11;
            position.Longitude = 20.461005277;
            position.Latitude = 44.816969166;

            displayPane.Refresh();

            zoomInButton.Enabled = level < maxLevel;
            zoomOutButton.Enabled = level > minLevel;
        }

        /// <summary>
        /// Steps one level within the zoom range, repaints, and disables whichever button has
        /// reached its limit.
        /// </summary>
        private void ZoomIn()
        {
            level = Math.Min(level + 1, maxLevel);
            displayPane.Refresh();

            zoomInButton.Enabled = level < maxLevel;
            zoomOutButton.Enabled = level > minLevel;
        }

        private void ZoomOut()
        {
            level = Math.Max(level - 1, minLevel);
            displayPane.Refresh();

            zoomInButton.Enabled = level < maxLevel;
            zoomOutButton.Enabled = level > minLevel;
        }

        private void zoomOutButton_Click(object sender, System.EventArgs e)
        {
            ZoomOut();
        }

        private void displayPane_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            this.previousPoint.X = e.X;
            this.previousPoint.Y = e.Y;

        }

        /// <summary>
        /// A release more than 5 pixels from the press on either axis pans the map; anything
        /// smaller is treated as a tap on a marker.
        /// </summary>
        private void displayPane_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            int dX = e.X - this.previousPoint.X;
            int dY = e.Y - this.previousPoint.Y;

            if (Math.Abs(dX) > 5 || Math.Abs(dY) > 5)
            {
                double latitude = 0;
                double longitude = 0;
                // Dragging moves the map with the finger. For example, a drag 20 pixels to the
                // right makes the centre pixel 20 pixels smaller in x before it is converted back
                // to coordinates.
                Tiles.PixelToLocation(centerPixel.X - dX, centerPixel.Y - dY, level, out longitude, out latitude);
                position = new GpsPoint(longitude, latitude);
                displayPane.Refresh();
            }
            else
            {
                // Hit-tests against the markers from the last paint. The first box containing the
                // point wins.
                Marker markerFound = null;
                foreach (Marker marker in markers)
                {
                    if (marker.Bounds.Contains(e.X, e.Y))
                    {
                        markerFound = marker;
                        break;
                    }
                }

                if (markerFound != null)
                {
                    InfoForm infoForm = new InfoForm(markerFound.Point);
                    infoForm.ShowDialog();
                    displayPane.Refresh();
                }
            }
        }

        /// <summary>
        /// Reads a named image from the assembly's Images resources and returns null when no such
        /// resource exists.
        /// </summary>
        public Image GetImage(string name)
        {
            ResourceManager rm = new ResourceManager("Minomex.FindMe.Images", this.GetType().Assembly);
            Object obj = rm.GetObject(name);
            return obj == null ? null : (Image)obj;
        }  

        /// <summary>
        /// Each tick recomputes status from isValid. With a fix, it copies location into position
        /// and repaints. While scanning, it only advances the dot count. It then resets the
        /// interval.
        /// </summary>
        private void displayTimer_Tick(object sender, System.EventArgs e)
        {
            if (isValid)
            {
                status = STATUS_VALID;
            }
            else
            {
                status = STATUS_SCAN;
            }

            if (status == STATUS_VALID)
            {
                // Copies the fix under a lock on location, so position receives a separate object
                // instead of sharing the one that Process writes.
                lock (location)
                {

                    position = location.Clone();
                }

                Display();
                DisplayMessage();
            }
            else if (status == STATUS_SCAN)
            {
                DisplayMessage();
                // The counter cycles through 0, 1, 2 and 3.
                timerCounter = (timerCounter+1) % SCAN_STEPS;
            }

            AdjustTimer();

        }

        /// <summary>
        /// Closes the splash screen, then runs the same shutdown as the Exit menu item.
        /// </summary>
        private void MainForm_Closing(object sender, CancelEventArgs e)
        {
            CloseSplash();
            Exit();
        }

        /// <summary>
        /// Enables Start only while offline and Stop only while the reader is active or has a fix.
        /// </summary>
        private void fileMenuItem_Popup(object sender, EventArgs e)
        {
            if (status == STATUS_INVALID)
            {
                disconnectMenuItem.Enabled = false;
                connectMenuItem.Enabled = true;
            }
            else
            {
                disconnectMenuItem.Enabled = true;
                connectMenuItem.Enabled = false;
            }
        }

        private void connectMenuItem_Click(object sender, EventArgs e)
        {
            Start();
        }

        private void disconnectMenuItem_Click(object sender, EventArgs e)
        {
            Stop();
        }

        private void logMenuItem_Click(object sender, EventArgs e)
        {
            logForm.Show();
        }

        /// <summary>
        /// Load runs on the first Show, which happens inside Init's CloseSplash. ReadSettings has
        /// therefore already supplied Port.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            infoImage = GetImage("Marker");
                string port = (string)settings["Port"];
                // The reader's dataReceived event is wired to Process; Start is what begins
                // reading.
                reader = new DataReader(port);
                reader.dataReceived += new DataReader.DataReceivedEventHandler(Process);
        }

        /// <summary>
        /// Startup sequence. Settings come first because ReadMaps and ReadPoints use MapFolder.
        /// Painting is enabled before the form is shown.
        /// </summary>
        public void Init()
        {
            ReadSettings();
            ReadMaps();
            ReadPoints();

            ready = true;
            CloseSplash();
        }

        private void aboutMenuItem_Click(object sender, EventArgs e)
        {
            AboutForm form = new AboutForm();
            form.ShowDialog();
        }

        private void addWaypointMenuItem_Click(object sender, EventArgs e)
        {
            AddWaypoint();
        }

        private void AddWaypoint()
        {
            NewPointForm form = new NewPointForm(position, waypoints);
            form.ShowDialog();
        }

        private void ClearWaypoints()
        {
            waypoints.Clear();
            Display();
        }

        private void ClearCurrentTrack()
        {
            Display();
        }

        /// <summary>
        /// Builds a GPX document from the waypoints and writes it as UTF-8 to a file the user
        /// picks. An empty list only shows a message.
        /// </summary>
        private void SaveWaypoints()
        {
            if (waypoints.Count > 0)
            {
                string data = "<?xml version=\"1.0\" standalone=\"yes\" ?>" + "<gpx version=\"1.0\" creator=\"FindMe - http://www.mapsite.example\">";

                foreach (POI segment in waypoints)
                {
                    // Longitude is written as the GPX lon attribute and Latitude as lat, in en-US
                    // format.
                    data += "<wpt lon=\"" + segment.Longitude.ToString(usFormat) + "\" lat=\"" + segment.Latitude.ToString(usFormat) + "\" >";
                    data += "<name>" + ReplaceForXML(segment.Name) + "</name>";
                    data += "<description>" + ReplaceForXML(segment.Description) + "</description>";

                    data += "</wpt>";
                }

                data += "</gpx>";

                SaveFileDialog fd = new SaveFileDialog();
                // The suggested file name is the current day, month, year and time, so repeated
                // saves get distinct names.
                fd.FileName = DateTime.Now.ToString("ddMMyyyy-HHmmss") + ".gpx";
                fd.Filter = "GPX file (*.gpx)|*.gpx|All files (*.*)|*.*";

                if(DialogResult.OK == fd.ShowDialog())
                {
                    FileStream stream = null;
                    StreamWriter writer = null;
                    // The finally block closes the writer and the stream even when writing throws.
                    try
                    {
                        stream = new FileStream(fd.FileName, FileMode.Create, FileAccess.Write);
                        writer = new StreamWriter(stream, System.Text.Encoding.UTF8);
                        writer.WriteLine(data);
                    }
                    finally
                    {
                        if (writer != null) writer.Close();
                        if (stream != null) stream.Close();
                    }
                }
            }
            else
            {
                MessageBox.Show("Nothing to save.");
            }
        }

        private void clearWaypointsMenuItem_Click(object sender, EventArgs e)
        {
            ClearWaypoints();
        }

        private void addWaypointMainMenuItem_Click(object sender, EventArgs e)
        {
            AddWaypoint();
        }

        private void saveWaypointsMenuItem_Click(object sender, EventArgs e)
        {
            SaveWaypoints();
        }

        /// <summary>
        /// Escapes the five XML special characters for use in element text.
        /// </summary>
        private static string ReplaceForXML(string sText)
        {
            // "&" must go first. Otherwise the "&" of the later entities would be escaped again,
            // turning "&lt;" into "&amp;lt;".
            sText = sText.Replace("&", "&amp;");
            sText = sText.Replace("'", "&apos;");
            sText = sText.Replace("\"", "&quot;");
            sText = sText.Replace("<", "&lt;");
            sText = sText.Replace(">", "&gt;");
            return sText;
        }

        private void defaultViewMenuItem_Click(object sender, EventArgs e)
        {
            DefaultView();
        }

        /// <summary>
        /// Thins a point list by keeping a point only when it is more than filterDistance from the
        /// last kept one. For example, with distance 5, the points (0,0), (3,4), (4,4) and (10,4)
        /// keep (0,0), (4,4) and (10,4).
        /// </summary>
        public static List<Point> Filter(List<Point> points, double filterDistance)
        {
            List<Point> filteredPoints = new List<Point>();
            // The list must hold at least one point, because the first entry is read before the
            // loop.
            Point currentPoint = points[0];
            filteredPoints.Add(currentPoint);

            for (int i = 0; i < points.Count; i++)
            {
                double distance = Distance(currentPoint, points[i]);
                if (distance > filterDistance)
                {
                    currentPoint = points[i];
                    filteredPoints.Add(currentPoint);
                }
            }

            return filteredPoints;
        }

        public static double Distance(Point first, Point second)
        {
            int sx = first.X - second.X;
            int sy = first.Y - second.Y;
            return Math.Sqrt(sx * sx + sy * sy);
        }

        private void clearCurrentTrackMenuItem_Click(object sender, EventArgs e)
        {
            ClearCurrentTrack();
        }

        private void layersMenuItem_Click(object sender, EventArgs e)
        {
            LayersForm form = new LayersForm(layers);
            form.ShowDialog();
        }

        public void LogMessage(object o, EventArgs e)
        {
            logForm.AppendMessage(text);
        }

        /// <summary>
        /// Invoke runs Show and the splash close on the form's thread, in that order. Init can
        /// therefore call this from the thread that created the splash.
        /// </summary>
        private void CloseSplash()
        {
            this.Invoke(new EventHandler(DoDisplay));
            if (splashScreen != null)
            {
                this.Invoke(new EventHandler(splashScreen.DoClose));
            }
        }

        public void DoDisplay(object o, EventArgs e)
        {
            this.Show();
        }

    }
}
