/*
 * Drives startup, first-time setup, login and the menu tile navigation of the sales window.
 * CheckFirstConfig prepares folders and databases and reads the Configuration rows by position. It
 * then enters main mode, which starts the server, or leaves remote mode to the connect flow. That
 * flow ends in the timer tick and EnteredToRemotePOS. LoadDB copies the item rows into the shared
 * components string array and reads the receipt settings, then calls CreateControls to build one
 * tile per item. CreateControls keeps the tiles in the grids, images and textBlocks arrays, whose
 * slots match the rows of components. Each tile's Tag holds that row index, which
 * GridCreated_MouseDown uses to drill into categories or open the order dialog. The login handlers
 * match PINs against the personnel table that GetUsers loads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Data.SQLite;
using System.Data;
using System.Diagnostics;//Process: ProcessStartInfo
using System.Xml.Linq;
using System.Globalization;
using System.Windows.Threading;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Security.Permissions;
using Ini;

namespace PointOfSale
{
    /// <summary>
    /// Interaction logic for MainPOS.xaml
    /// </summary>
    public partial class MainPOS : Window
    {
        /// <summary>
        /// The three arrays are sized to the row count of components and share its indices. Code
        /// elsewhere indexes all of them with the same i, so they must be rebuilt together whenever
        /// components changes.
        /// </summary>
        private void CreateControls()
        {
            images = new Image[components.GetLength(0)];
            textBlocks = new TextBlock[components.GetLength(0)];
            grids = new Grid[components.GetLength(0)];
            for (int i = 0; i < components.GetLength(0); i++)
            {                
                // Each tile is a 150×150 grid split 5:2, with the image on top and the caption
                // below. SetItemsSizeRelatingToPanel later resizes it to match the panel.
                Grid Container = new Grid { Height = 150, Width = 150, Margin = new Thickness(10) };
                RowDefinition rows = new RowDefinition();
                rows.Height = new GridLength(5, GridUnitType.Star);
                RowDefinition rows1 = new RowDefinition();
                rows1.Height = new GridLength(2, GridUnitType.Star);
                Container.RowDefinitions.Add(rows);
                Container.RowDefinitions.Add(rows1);
                // The row index stored in Tag is how the click handler finds this tile's data in
                // components.
                Container.Tag = i;
                Container.MouseDown += GridCreated_MouseDown;

                Image Img = new Image();
                // The image file name is the item's column 0 value plus ".png" in the img folder
                // under the application base directory.
                var uri = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"img\" + components[i, 0] +".png");                
                if (File.Exists(uri))
                {                    
                    try
                    {
                        Uri u = new Uri(uri, UriKind.Absolute);
                        BitmapImage b = new BitmapImage();
                        b.BeginInit();
                        // OnLoad reads the whole file during EndInit, and IgnoreImageCache skips
                        // any cached copy of the same URI. A replaced image is therefore shown
                        // fresh on the next rebuild.
                        b.CacheOption = BitmapCacheOption.OnLoad;
                        b.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                        b.UriSource = u;
                        b.EndInit();

                        Img.Source = b;
                    }
                    catch
                    {                        
                        // A file that exists but cannot be decoded falls back to the bundled
                        // main-menu image, the same as a missing file does.
                        BitmapImage b1 = new BitmapImage();
                        b1.BeginInit();
                        b1.UriSource = new Uri("Images/Main Menu.png", UriKind.Relative);
                        b1.EndInit();
                        Img.Source = b1;
                    }
                }
                else
                {                  
                    BitmapImage b1 = new BitmapImage();
                    b1.BeginInit();
                    b1.UriSource = new Uri("Images/Main Menu.png", UriKind.Relative);
                    b1.EndInit();
                    Img.Source = b1;
                }
                
                Img.Stretch = Stretch.Uniform;
                Img.SetValue(Grid.RowProperty, 0);
                Img.Tag = i;

                TextBlock text = new TextBlock { Text = components[i, 1], TextWrapping = TextWrapping.Wrap, TextAlignment = TextAlignment.Center };
                text.SetValue(Grid.RowProperty, 1);
                text.Tag = i;

                Container.Children.Add(Img);//set Img in row 0
                Container.Children.Add(text);//set text in row 1

                // Only tiles whose parent, column 2, matches the current lastItemParent are shown
                // now. All tiles are still stored so navigation can show them later.
                if (components[i, 2] == lastItemParent) pnlItems.Children.Add(Container);
                grids[i] = Container;
                images[i] = Img;
                textBlocks[i] = text;
                pnlMainMenu.MouseDown += GridCreated_MouseDown;
            }
        }

        /// <summary>
        /// Resets to a blank order at the top menu level. It empties the order list and order id,
        /// disables the save, print and pay buttons, and shows only tiles whose parent is "0".
        /// </summary>
        private void ClearMenu()
        {
            orderID = "";
            btnSaveOrder.Content = PointOfSale.Properties.Resources.save;
            btnSaveOrder.IsEnabled = false;
            btnSaveAndPrintOrder.IsEnabled = false;
            btnPayOrder.IsEnabled = false;
            pnlOrderItemsList.Children.Clear();
            pnlItems.Children.Clear();
            pnlCategory.Children.Clear();
            // The breadcrumb panel is reduced to the main-menu tile alone.
            pnlCategory.Children.Add(pnlMainMenu);
            for (int i = 0; i < components.GetLength(0); i++)
            {                
                if (components[i, 2] == "0") pnlItems.Children.Add(grids[i]);
            }
            lastItemParent = "0";

            // Removing every tile background clears any highlight left from the previous order.
            for (int i = 0; i < components.GetLength(0); i++) grids[i].Background = null;
        }

        private void GridCreated_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Three cases are handled. The main-menu tile returns to the top level. A tile with an
            // empty or null column 3 is an orderable item and opens the order dialog. Any other
            // tile is a category and drills into or back along the breadcrumb.
            Grid SelectedGrid = (Grid)sender;
            if(SelectedGrid.Name== "pnlMainMenu")
            {
                pnlItems.Children.Clear();
                pnlCategory.Children.Clear();
                pnlCategory.Children.Add(SelectedGrid);
                for (int i = 0; i < components.GetLength(0); i++)
                {                    
                    if (components[i, 2] == "0") pnlItems.Children.Add(grids[i]);
                }
                lastItemParent = "0";
                for (int i = 0; i < components.GetLength(0); i++) grids[i].Background = null;
            }
            else if (components[(int)SelectedGrid.Tag, 3] == "" || components[(int)SelectedGrid.Tag, 3] == null)
            {
                // The dialog is filled from the item's row: column 0 id, 1 name, 4 unit, 5 default
                // value, 6 increment, 7 price and 10 VAT. The tile's image is shown with them.
                txtOrderDialogItem.Tag = components[(int)SelectedGrid.Tag, 0];
                txtOrderDialogItem.Text = components[(int)SelectedGrid.Tag, 1];
                txtOrderDialogDefaultValue.Text = components[(int)SelectedGrid.Tag, 5];
                imgOrderDialogImage.Source = images[(int)SelectedGrid.Tag].Source;
                unitDefaultValue = components[(int)SelectedGrid.Tag, 5];
                unitIncrementValue = components[(int)SelectedGrid.Tag, 6];
                unitPrice = components[(int)SelectedGrid.Tag, 7];
                // The price separator is normalised to the configured decimalKey. For example,
                // "2.50" becomes "2,50" when decimalKey is ",", and "2,50" becomes "2.50"
                // otherwise.
                if (decimalKey == ",") unitPrice = unitPrice.Replace('.', ',');
                else unitPrice = unitPrice.Replace(',', '.');
                itemUnit = components[(int)SelectedGrid.Tag, 4];
                unitVAT = components[(int)SelectedGrid.Tag, 10];
                GetSpecsFromDB(components[(int)SelectedGrid.Tag, 0]);
                OpenMenuDialog();
            }
            else
            {
                // A category tile already in the breadcrumb truncates everything after it. For
                // example, with four breadcrumb entries and the clicked tile at index 1,
                // targetIndex is 2 and deleteCount is 2, which leaves two entries.
                if (SelectedGrid.Parent.GetValue(FrameworkElement.NameProperty).ToString() == "pnlCategory")
                {
                    pnlItems.Children.Clear();
                    int targetIndex = pnlCategory.Children.IndexOf(SelectedGrid) + 1;
                    int deleteCount = pnlCategory.Children.Count - targetIndex;
                    pnlCategory.Children.RemoveRange(targetIndex, deleteCount);
                    lastItemParent = components[(int)SelectedGrid.Tag, 0];
                    for (int i = 0; i < components.GetLength(0); i++)
                    {
                        if (components[i, 2] == components[(int)SelectedGrid.Tag, 0])
                        {
                            pnlItems.Children.Add(grids[i]);
                        }
                    }
                }
                else
                {
                    // pnlItems is cleared before the tile is added to pnlCategory, because a WPF
                    // element can have only one parent. It would still be a child of pnlItems
                    // otherwise.
                    pnlItems.Children.Clear();
                    pnlCategory.Children.Add(SelectedGrid);                    
                    lastItemParent = components[(int)SelectedGrid.Tag, 0];
                    for (int i = 0; i < components.GetLength(0); i++)
                    {
                        if (components[i, 2] == components[(int)SelectedGrid.Tag, 0])
                        {
                            pnlItems.Children.Add(grids[i]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The windowLoaded check stops resizing before the tile arrays exist.
        /// </summary>
        private void pnlItems_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (windowLoaded) SetItemsSizeRelatingToPanel();
        }

        /// <summary>
        /// Every tile becomes a square one sixth of the panel's current width, with font size width
        /// / 8.5. For example, a 900-pixel panel gives 150-pixel tiles and a font of about 17.6.
        /// The main-menu tile copies the same size.
        /// </summary>
        private void SetItemsSizeRelatingToPanel()
        {
            for (int i = 0; i < components.GetLength(0); i++)
            {
                grids[i].Width = pnlItems.ActualWidth / 6;
                pnlMainMenu.Width = grids[i].Width;
                grids[i].Height = grids[i].Width;
                pnlMainMenu.Height = grids[i].Height;
                textBlocks[i].FontSize = grids[i].Width / 8.5;
                txtMainMenu.FontSize = textBlocks[i].FontSize;
            }
        }

        /// <summary>
        /// Each keypad button appends its own Content to the PIN box, so the button's caption is
        /// the digit entered.
        /// </summary>
        private void btnPassword1_Click(object sender, RoutedEventArgs e)
        {
            Button b = (Button)sender;
           passwordBox.Password += b.Content;
        }

        private void btnPasswordClear_Click(object sender, RoutedEventArgs e)
        {
            passwordBox.Clear();
        }

        /// <summary>
        /// The PIN is checked against each loaded personnel row, and the first match logs that
        /// person in.
        /// </summary>
        private void btnPasswordEnter_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < dataTablePersonnel.Rows.Count; i++)
            {
                if (dataTablePersonnel.Rows[i]["PIN"].ToString() == passwordBox.Password)
                {                    
                    activePersonnelID = dataTablePersonnel.Rows[i]["PersonnelID"].ToString();
                    activePersonnelName= dataTablePersonnel.Rows[i]["Name"].ToString();
                    grdPasswordMain.Visibility = Visibility.Hidden;
                    txtTableLayoutUser.Text = activePersonnelName;
                    txtMainUser.Text = activePersonnelName;
                    GetOrdersOnTable();
                    // The admin button is shown only for PersonnelID "1" on the main POS. Every
                    // other login collapses it.
                    if (activePersonnelID=="1"&&isMainPOS)
                    {
                        btnTableLayoutGotoAdmin.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        btnTableLayoutGotoAdmin.Visibility = Visibility.Collapsed;
                    }
                    break;
                }
            }
            // A password equal to passwordRecovery logs in as the first personnel row, so the
            // personnel table must have at least one row. This check runs even after a PIN match
            // above.
            if (passwordBox.Password == passwordRecovery)
            {
                activePersonnelID = dataTablePersonnel.Rows[0]["PersonnelID"].ToString();
                activePersonnelName = dataTablePersonnel.Rows[0]["Name"].ToString();
                grdPasswordMain.Visibility = Visibility.Hidden;
                txtTableLayoutUser.Text = activePersonnelName;
                txtMainUser.Text = activePersonnelName;
                GetOrdersOnTable();
                if (activePersonnelID == "1" && isMainPOS)
                {
                    btnTableLayoutGotoAdmin.Visibility = Visibility.Visible;
                }
                else
                {
                    btnTableLayoutGotoAdmin.Visibility = Visibility.Collapsed;
                }
            }
            // The box is cleared after every attempt, whether or not it matched.
            passwordBox.Clear();
        }
        /// <summary>
        /// Logout resets tables, the menu and the order dialog, then shows the login overlay above
        /// the table layout.
        /// </summary>
        private void btnTableLayoutLogout_Click(object sender, RoutedEventArgs e)
        {
            ClearTables();
            ClearMenu();
            CloseMenuDialog();
            grdPasswordMain.Visibility = Visibility.Visible;
            grdTableLayout.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// These relative paths resolve against the process's current directory. CreateControls, by
        /// contrast, builds image paths from the application base directory.
        /// </summary>
        private void CheckFirstConfig()
        {
            if (!Directory.Exists("img"))
            {
                Directory.CreateDirectory("img");
            }
            if (!Directory.Exists("imgc"))
            {
                Directory.CreateDirectory("imgc");
            }
            if (!Directory.Exists("sync"))
            {
                Directory.CreateDirectory("sync");
            }
            // A missing config database is treated as a fresh install. Setup copies of the data
            // files and item images are laid down, but existing data files and images are not
            // replaced.
            if (!File.Exists("data/config.db"))
            {
                if (!Directory.Exists("data"))
                {
                    Directory.CreateDirectory("data");
                }
                File.Copy("setup/config.db", "data/config.db", true);                       
                if (!File.Exists("data/db.db")) File.Copy("setup/db.db", "data/db.db", true);
                if (!File.Exists("data/tableLayout.xml")) File.Copy("setup/tableLayout.xml", "data/tableLayout.xml", true);

                string[] filePaths = Directory.GetFiles(@"setup/img");
                foreach (string file in filePaths){
                    if (!File.Exists(file.Replace("setup/img", "img"))) File.Copy(file, file.Replace("setup/img", "img"), true);                    
                }
            }
            // If the item database is still missing, it is restored from the backup folder under
            // the user's Documents folder when a backup exists, and from the setup copy otherwise.
            if (!File.Exists("data/db.db"))
            {
                if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Evvidex POS\\Backup\\db.db"))
                {
                    File.Copy(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Evvidex POS\\Backup\\db.db", "data/db.db", true);
                }
                else File.Copy("setup/db.db", "data/db.db", true);
            }

            using (SQLiteConnection con = new SQLiteConnection(ConfigConnectionString))
            {
                SQLiteCommand command = new SQLiteCommand(con);
                con.Open();
                command.CommandText = "SELECT * FROM [Configuration]";
                SQLiteDataAdapter da = new SQLiteDataAdapter(command);
                DataTable dt = new DataTable("Configuration");
                da.Fill(dt);

                // Configuration is read by row position, with the value in column 2. Row 0 holds
                // the mode, row 1 the remote IP, and row 2 a setup flag that is "0" until the
                // firewall rules are added. A non-administrator is handed to the GetAdmin window,
                // and mode selection is skipped.
                if (dt.Rows[2][2].ToString() == "0")
                {
                    WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                    bool hasAdministrativeRight = principal.IsInRole(WindowsBuiltInRole.Administrator);
                    if (!hasAdministrativeRight)
                    {
                        Hide();
                        GetAdmin ga = new GetAdmin();
                        ga.Show();
                        return;
                    }

                    // Three hidden cmd processes add inbound allow rules through netsh. They are
                    // started without waiting, and the flag row is set to '1' right away, so this
                    // block runs only once.
                    var p = new Process();
                    var si = new ProcessStartInfo();
                    si.WindowStyle = ProcessWindowStyle.Hidden;
                    si.FileName = "cmd.exe";
                    si.Arguments = "/C netsh advfirewall firewall add rule name=\"POS\" dir=in action=allow program=\"C:\\Evvidex\\POS\\POS.exe\" enable=yes";
                    p.StartInfo = si;
                    p.Start();
                    var ps = new Process();
                    var si1 = new ProcessStartInfo();
                    si1.WindowStyle = ProcessWindowStyle.Hidden;
                    si1.FileName = "cmd.exe";
                    si1.Arguments = "/C netsh advfirewall firewall add rule name=\"POSSyncS\" dir=in action=allow program=\"C:\\Evvidex\\POS\\SyncS.exe\" enable=yes";
                    ps.StartInfo = si1;
                    ps.Start();
                    var pc = new Process();
                    var si2 = new ProcessStartInfo();
                    si2.WindowStyle = ProcessWindowStyle.Hidden;
                    si2.FileName = "cmd.exe";
                    si2.Arguments = "/C netsh advfirewall firewall add rule name=\"POSSyncC\" dir=in action=allow program=\"C:\\Evvidex\\POS\\SyncC.exe\" enable=yes";
                    pc.StartInfo = si2;
                    pc.Start();
                    command.CommandText = "UPDATE [Configuration] SET Value='1' WHERE Key='Defender'";
                    command.ExecuteNonQuery();
                }

                txtRemoteConnectionIP.Text = dt.Rows[1][2].ToString();
                // "main" enters the main POS at once. "remote" hides the setup screen for the
                // connect flow. Any other value leaves the first-configuration screen visible.
                if (dt.Rows[0][2].ToString() == "main")
                {
                    isMainPOS = true;
                    EnteredToMainPOS();
                }
                else if (dt.Rows[0][2].ToString() == "remote")
                {
                    isMainPOS = false;
                    grdFirstConfiguration.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// One-shot timer: it stops itself and re-enables the connect button on each tick. The
        /// remoteSelection values 1, 2 and 3 are the ones set by the kitchen, POS and order-screen
        /// choices.
        /// </summary>
        private void TimerRemoteEntry_Tick(object sender, EventArgs e)
        {
            if (isConnected)
            {
                if (remoteSelection == 2)//pos
                {
                    grdDifferentVersion.Visibility = Visibility.Visible;
                    lblDifferentVersion.Text = PointOfSale.Properties.Resources.syncingData;
                    // The POS and kitchen modes each broadcast a four-letter prefix, "sync" or
                    // "synk", followed by the local IP, then start SyncS.exe to receive data.
                    ClientBroadcast("sync" + GetLocalIPAddress());
                    Process.Start("SyncS.exe");
                }
                else if (remoteSelection == 1) {//kitchen
                    grdDifferentVersion.Visibility = Visibility.Visible;
                    lblDifferentVersion.Text = PointOfSale.Properties.Resources.syncingData;
                    ClientBroadcast("synk" + GetLocalIPAddress());
                    Process.Start("SyncS.exe");
                }
                else if (remoteSelection == 3)
                {
                    // The order-screen mode does not sync. It hides the setup screens and shows
                    // the order screen directly.
                    grdFirstConfiguration.Visibility = Visibility.Hidden;
                    grdRemoteConnection.Visibility = Visibility.Hidden;
                    grdDifferentVersion.Visibility = Visibility.Hidden;
                    isSynced = true;
                    grdOrderScreen.Visibility = Visibility.Visible;
                }
            }
            else
            {
                grdDifferentVersion.Visibility = Visibility.Visible;
                // With no connection, the label text is extended with the local assembly version
                // and the main POS version. Because it appends with +=, repeated failures add the
                // text again.
                lblDifferentVersion.Text += " "+ PointOfSale.Properties.Resources.remotePOS+": "+System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString()+" "+ PointOfSale.Properties.Resources.mainPOS+": "+version;
            }
            TimerRemoteEntry.Stop();
            btnRemoteClientConnect.IsEnabled = true;
        }


        /// <summary>
        /// Main mode needs a network key for clients. If none is set, a new one is generated and
        /// saved before the server starts.
        /// </summary>
        private void EnteredToMainPOS()
        {
            if (networkKey == "")
            {
                byte[] key = new byte[6];
                using (var random = new System.Security.Cryptography.RNGCryptoServiceProvider()) random.GetBytes(key);
                // Six random bytes become a 12-character uppercase hex string, because
                // BitConverter's dashes are removed.
                networkKey = BitConverter.ToString(key).Replace("-", "");
                IniFile ini = new IniFile(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Evvidex POS\\Settings.ini");
                ini.IniWriteValue("Settings", "NetworkKey", networkKey);
            }
            grdFirstConfiguration.Visibility = Visibility.Hidden;
            grdRemoteConnection.Visibility = Visibility.Hidden;
            grdSelectRemoteOptions.Visibility = Visibility.Hidden;
            GetUsers();
            ReadTablesFromXML("data/tableLayout.xml");
            txtTableLayoutUserIP.Text = "IP: " + GetLocalIPAddress();
            txtMainUserIP.Text = txtTableLayoutUserIP.Text;
            // StartServer runs before LoadDB, so the table layout and users are in place while
            // items load.
            StartServer();
            LoadDB();
            // Without full registration, the register and block counters are read from
            // Configuration rows 3 and 4, and the one-second registration timer starts.
            if (!semiRegistration)
            {
                using (SQLiteConnection con = new SQLiteConnection(ConfigConnectionString))
                {
                    SQLiteCommand command = new SQLiteCommand(con);
                    con.Open();
                    command.CommandText = "SELECT * FROM [Configuration]";
                    SQLiteDataAdapter da = new SQLiteDataAdapter(command);
                    DataTable dt = new DataTable("Configuration");
                    da.Fill(dt);
                    registerClock = Convert.ToInt32(dt.Rows[3][2].ToString());
                    blockClock = Convert.ToInt32(dt.Rows[4][2].ToString());
                }
                lblUnregisteredWarning.Visibility = Visibility.Visible;
                TimerOneSecRegistration.Start();
            }
        }

        /// <summary>
        /// Remote POS mode loads users, tables and items as the main POS does, but starts no
        /// server. Kitchen mode shows the preparation selection instead.
        /// </summary>
        private void EnteredToRemotePOS()
        {
            if(remoteSelection == 2)
            {
                grdFirstConfiguration.Visibility = Visibility.Hidden;
                grdRemoteConnection.Visibility = Visibility.Hidden;
                grdDifferentVersion.Visibility = Visibility.Hidden;
                GetUsers();
                ReadTablesFromXML("data/tableLayout.xml");
                txtTableLayoutUserIP.Text = "Connected";
                txtMainUserIP.Text = txtTableLayoutUserIP.Text;
                LoadDB();

            }
            else if(remoteSelection == 1)
            {
                using (SQLiteConnection con = new SQLiteConnection(connectionString))
                {
                    SQLiteCommand command = new SQLiteCommand(con);
                    con.Open();
                    command.CommandText = "SELECT * FROM [Preparations]";
                    SQLiteDataAdapter da = new SQLiteDataAdapter(command);
                    DataTable dt = new DataTable("Preparations");
                    da.Fill(dt);
                    // Preparations rows 1 to 3 give the names of the three options, from column 1.
                    // Their column 2 must be exactly "true" to enable the option. Row 0 is not
                    // used, and no option is disabled here.
                    txtPrepSelectOption1.Text = dt.Rows[1][1].ToString();
                    txtPrepSelectOption2.Text = dt.Rows[2][1].ToString();
                    txtPrepSelectOption3.Text = dt.Rows[3][1].ToString();
                    if (dt.Rows[1][2].ToString()=="true") txtPrepSelectOption1.IsEnabled = true;
                    if (dt.Rows[2][2].ToString()=="true")txtPrepSelectOption2.IsEnabled = true;
                    if (dt.Rows[3][2].ToString()=="true")txtPrepSelectOption3.IsEnabled = true;
                }                
                grdPrepSelectScreen.Visibility = Visibility.Visible;
            }
            if (remoteUnregistered)
            {
                using (SQLiteConnection con = new SQLiteConnection(ConfigConnectionString))
                {
                    SQLiteCommand command = new SQLiteCommand(con);
                    con.Open();
                    command.CommandText = "SELECT * FROM [Configuration]";
                    SQLiteDataAdapter da = new SQLiteDataAdapter(command);
                    DataTable dt = new DataTable("Configuration");
                    da.Fill(dt);
                    registerClock = Convert.ToInt32(dt.Rows[3][2].ToString());
                    blockClock = Convert.ToInt32(dt.Rows[4][2].ToString());
                }
                lblUnregisteredWarning.Visibility = Visibility.Visible;
                TimerOneSecRegistration.Start();
            }
        }

        /// <summary>
        /// The entered IP and network key are saved before connecting, so the next start reuses
        /// them. The IP is passed as a SQL parameter.
        /// </summary>
        private void btnRemoteClientConnect_Click(object sender, RoutedEventArgs e)
        {
            using (SQLiteConnection con = new SQLiteConnection(ConfigConnectionString))
            {
                SQLiteCommand command = new SQLiteCommand(con);
                con.Open();
                command.CommandText = "UPDATE [Configuration] SET Value=@ip WHERE Key='IP'";
                command.Parameters.AddWithValue("@ip", txtRemoteConnectionIP.Text);
                command.ExecuteNonQuery();
            }
            networkKey = txtRemoteConnectionKey.Text;
            IniFile ini = new IniFile(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Evvidex POS\\Settings.ini");
            ini.IniWriteValue("Settings", "NetworkKey", networkKey);
            // The button stays disabled until TimerRemoteEntry_Tick re-enables it.
            btnRemoteClientConnect.IsEnabled = false;
            StartClient();            
        }

        private void GetUsers()
        {
            using (SQLiteConnection con = new SQLiteConnection(connectionString))
            {
                SQLiteCommand command = new SQLiteCommand(con);
                con.Open();
                // Under SQL comparison rules, NOT (NULL = 'Removed') is not true. Rows with a NULL
                // Status are therefore left out as well.
                command.CommandText = "SELECT * FROM [Personnel] WHERE NOT Status='Removed'";
                SQLiteDataAdapter da = new SQLiteDataAdapter(command);
                dataTablePersonnel = new DataTable("Personnel");
                da.Fill(dataTablePersonnel);
            }
        }
        /// <summary>
        /// Loads the items and settings, then rebuilds the menu tiles, so every call replaces all
        /// tile controls.
        /// </summary>
        private void LoadDB()
        {
            using (SQLiteConnection con = new SQLiteConnection(connectionString))
            {
                SQLiteCommand command = new SQLiteCommand(con);
                con.Open();
                command.CommandText = "SELECT * FROM [Items] WHERE NOT Status='Deleted'";
                SQLiteDataAdapter da = new SQLiteDataAdapter(command);
                DataTable items = new DataTable("Items");
                da.Fill(items);
                // The first 11 columns of each item row are copied by position as strings. DBNull
                // becomes "", which is what the empty-column-3 check in the click handler relies
                // on.
                components = new string[items.Rows.Count, 11];
                for (int i = 0; i < items.Rows.Count; i++)
                {
                    for (int j = 0; j < 11; j++) components[i, j] = items.Rows[i][j].ToString();
                }

                // Changing CommandText on the same command object makes the existing adapter run
                // the Settings query on the next Fill.
                command.CommandText = "SELECT * FROM [Settings]";
                DataTable table = new DataTable("Settings");
                da.Fill(table);
                Dictionary<string, string> settings = new Dictionary<string, string>();
                // If a key appears more than once, the last row wins. Any key read below that is
                // missing makes the indexer throw KeyNotFoundException.
                foreach (DataRow row in table.Rows) settings[row["Key"].ToString()] = row["Value"].ToString();
                decimalKey = settings["decimalKey"];
                currency = settings["currency"];
                cboxReceiptWidth = settings["cboxReceiptWidth"];
                allowPersonnel = settings["allowPersonnel"] == "true";
                txtReceiptCompany = settings["txtReceiptCompany"];
                txtReceiptAdress = settings["txtReceiptAdress"];
                txtReceiptOrderNo = settings["txtReceiptOrderNo"];
                txtReceiptReceipt = settings["txtReceiptReceipt"];
                txtReceiptDate = settings["txtReceiptDate"];
                txtReceiptWaiter = settings["txtReceiptWaiter"];
                txtReceiptTable = settings["txtReceiptTable"];
                txtReceiptItem = settings["txtReceiptItem"];
                txtReceiptQty = settings["txtReceiptQty"];
                txtReceiptPrice = settings["txtReceiptPrice"];
                txtReceiptSubTotal = settings["txtReceiptSubTotal"];
                txtReceiptTotal = settings["txtReceiptTotal"];
                txtReceiptVAT = settings["txtReceiptVAT"];
                txtReceiptAdditional = settings["txtReceiptAdditional"];
                VATOnly = settings["VATOnly"];
                DiscountOnly = settings["DiscountOnly"];
            }

            // The logo is loaded with OnLoad, so the file is read fully and not held open.
            // imgPrint keeps its earlier source if the file is absent.
            if (File.Exists("imgc/logo.png"))
            {
                BitmapImage logo = new BitmapImage();
                logo.BeginInit();
                logo.CacheOption = BitmapCacheOption.OnLoad;
                logo.UriSource = new Uri(Path.GetFullPath("imgc/logo.png"), UriKind.Absolute);
                logo.EndInit();
                imgPrint.Source = logo;
            }
            CreateControls();
        }

        /// <summary>
        /// Runs one SQL statement on the item database with its own connection. The caller supplies
        /// the complete statement text.
        /// </summary>
        private void UpdateDB(string sql)
        {
            using (SQLiteConnection con = new SQLiteConnection(connectionString))
            {
                SQLiteCommand command = new SQLiteCommand(sql, con);
                con.Open();
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Both mode tiles are hidden and the confirmation is shown, with its text built from the
        /// setup labels. The choice waits in isMainInstallSelected until confirm or cancel.
        /// </summary>
        private void grdMainPOSSelect_MouseDown(object sender, MouseButtonEventArgs e)
        {
            grdMainPOSSelect.Visibility = Visibility.Collapsed;
            grdRemotePOSSelect.Visibility = Visibility.Collapsed;
            grdPOSSelectConfirm.Visibility = Visibility.Visible;            
            lblFirstConfigConfirm.Text= lblFirstConfigWillBeSetup.Text+" "+ lblFirstConfigMainPOS.Text;
            isMainInstallSelected = true;
        }

        private void grdRemotePOSSelect_MouseDown(object sender, MouseButtonEventArgs e)
        {
            grdMainPOSSelect.Visibility = Visibility.Collapsed;
            grdRemotePOSSelect.Visibility = Visibility.Collapsed;
            grdPOSSelectConfirm.Visibility = Visibility.Visible;
            lblFirstConfigConfirm.Text = lblFirstConfigWillBeSetup.Text + " " + lblFirstConfigRemotePOS.Text;
            isMainInstallSelected = false;
        }

        private void btnFirstConfigCancel_Click(object sender, RoutedEventArgs e)
        {
            grdMainPOSSelect.Visibility = Visibility.Visible;
            grdRemotePOSSelect.Visibility = Visibility.Visible;
            grdPOSSelectConfirm.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// The chosen mode is written to Configuration key 'First'. Main enters at once, while
        /// remote only records the mode and leaves connecting to the remote flow.
        /// </summary>
        private void btnFirstConfigConfirm_Click(object sender, RoutedEventArgs e)
        {
            if (isMainInstallSelected)
            {
                using (SQLiteConnection con = new SQLiteConnection(ConfigConnectionString))
                {
                    SQLiteCommand command = new SQLiteCommand(con);
                    con.Open();
                    command.CommandText = "UPDATE [Configuration] SET Value='main' WHERE Key='First'";
                    command.ExecuteNonQuery();
                }
                isMainPOS = true;
                EnteredToMainPOS();
            }
            else
            {
                using (SQLiteConnection con = new SQLiteConnection(ConfigConnectionString))
                {
                    SQLiteCommand command = new SQLiteCommand(con);
                    con.Open();
                    command.CommandText = "UPDATE [Configuration] SET Value='remote' WHERE Key='First'";
                    command.ExecuteNonQuery();
                }
                isMainPOS = false;
            }
            grdFirstConfiguration.Visibility = Visibility.Hidden;
        }




        /// <summary>
        /// Each remote option stores its code, 1 for kitchen, 2 for POS and 3 for order screen. The
        /// timer tick and EnteredToRemotePOS branch on these values.
        /// </summary>
        private void borderKitchen_MouseDown(object sender, MouseButtonEventArgs e)
        {
        remoteSelection = 1;
        grdSelectRemoteOptions.Visibility = Visibility.Hidden;
        }

        private void borderPOS_MouseDown(object sender, MouseButtonEventArgs e)
        {            
            remoteSelection = 2;
            grdSelectRemoteOptions.Visibility = Visibility.Hidden;
        }

        private void borderOrderScreen_MouseDown(object sender, MouseButtonEventArgs e)
        {
            remoteSelection = 3;
            grdSelectRemoteOptions.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Each child element of the XML root becomes one table panel. Its "where" attribute names
        /// the TabItem it goes in, and its size and position are invariant-culture numbers such as
        /// "120.5".
        /// </summary>
        private void ReadTablesFromXML(string fileName)
        {
            try
            {
                var loadedXML = XDocument.Load(fileName);                
                foreach (var table in loadedXML.Root.Elements())
                {                    
                    string location = table.Attribute("where").Value;
                    string name = table.Attribute("name").Value;
                    string width = table.Attribute("width").Value;
                    string height = table.Attribute("height").Value;
                    string left = table.Attribute("left").Value;
                    string top = table.Attribute("top").Value;
                    Grid grd = new Grid();
                    // If no TabItem has a matching name, grd stays a new unattached Grid, and the
                    // table is built but never shown.
                    foreach (TabItem item in tabTableLayout.Items)
                    {
                        if (item.Name == location) grd = (Grid)item.Content;
                    }

                    // Left and top alignment plus a left/top margin place the table at absolute
                    // coordinates inside its tab grid.
                    StackPanel mainPanel = new StackPanel { HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top, Width =Convert.ToDouble(width, CultureInfo.InvariantCulture), Height = Convert.ToDouble(height, CultureInfo.InvariantCulture), Background = Brushes.DarkGray };
                    mainPanel.Margin = new Thickness(Convert.ToDouble(left, CultureInfo.InvariantCulture), Convert.ToDouble(top, CultureInfo.InvariantCulture), 0, 0);                        
                    grd.Children.Add(mainPanel);
                    mainPanel.MouseDown += Table_MouseDown;
                    
                    TextBlock txt = new TextBlock { TextAlignment = TextAlignment.Center, FontSize = 20, Foreground = Brushes.White, Height = mainPanel.Height };
                    
                    txt.Text = name;
                    mainPanel.Children.Add(txt);
                    
                }                
            }
            catch (Exception ex)
            {
                // A missing attribute or unreadable file stops the loop and shows the error.
                // Tables added before the failure stay on screen.
                MessageBox.Show(ex.Message);
            }
        }
    }
}
