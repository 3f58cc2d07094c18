/*
 * Holds the main window's shared state and wires its one-second timers, then loads settings when
 * the window opens. Network handlers run on the socket thread and only set volatile flags.
 * TimerRefresh, started last in WindowMainPOS_Loaded, polls those flags on the UI thread and
 * applies their changes. Loading reads the language and network code from Settings.ini in the
 * user's Documents folder. It then checks registration before the recovery password and first-run
 * setup are prepared.
 */
using System;
using System.Collections.Concurrent;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.IO.Ports;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml.Serialization;
using System.Xml.XPath;
using Ini;
using RedCorona.Net;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using Image = System.Windows.Controls.Image;
using Panel = System.Windows.Controls.Panel;
using TextBox = System.Windows.Controls.TextBox;
using TextBoxBase = System.Windows.Controls.Primitives.TextBoxBase;


namespace PointOfSale
{
    public partial class MainPOS : Window
    {
        /// <summary>
        /// Shared by RandomNo, which builds the recovery serial.
        /// </summary>
        private static Random randomNumber = new Random();

        // The databases, as paths relative to the program's folder
        private string connectionString = "Data Source=data/db.db";
        /// <summary>
        /// This and SyncConnectionString both open data/config.db: the registration clocks and
        /// factory reset use this one, and the sync handler writes the remote IP through the other.
        /// </summary>
        private string ConfigConnectionString = "Data Source=data/config.db";
        private string SyncConnectionString = "Data Source=data/config.db";

        // The menu: one row of components for each item or category
        private string[,] components = new string[0, 11];
        private Grid[] grids = new Grid[0];
        private Image[] images = new Image[0];
        private TextBlock[] textBlocks = new TextBlock[0];

        // The order being taken
        private string orderID = "";
        private string lastTable;
        private string lastDateTime;
        private string lastWaiter;
        private string currentOrderWaiterID;
        private string activePersonnelID;
        private string activePersonnelName;
        private StackPanel stackPanelFromList;
        private bool updateOrderItem;
        private string unitDefaultValue;
        private string unitIncrementValue;
        private string unitPrice;
        private string itemUnit;
        private string unitVAT;
        private string lastItemParent = "0";
        private string LastFullTotal;
        /// <summary>
        /// Set by AddDiscount and put back to 0 at the end of CloseOrder; 0 means no discount, so
        /// the order is stored with an empty Discount and sent as "empty".
        /// </summary>
        private int discountRatio;

        // The settings that prices and receipts read, from the Settings table of db.db
        private string decimalKey;
        private string currency;
        private string cboxReceiptWidth;
        private bool allowPersonnel;
        private string txtReceiptCompany;
        private string txtReceiptAdress;
        private string txtReceiptOrderNo;
        private string txtReceiptReceipt;
        private string txtReceiptDate;
        private string txtReceiptWaiter;
        private string txtReceiptTable;
        private string txtReceiptItem;
        private string txtReceiptQty;
        private string txtReceiptPrice;
        private string txtReceiptSubTotal;
        private string txtReceiptTotal;
        private string txtReceiptVAT;
        private string txtReceiptAdditional;
        private string VATOnly;
        private string DiscountOnly;

        // The network
        private Server server;
        private ClientInfo client;
        private bool isMainPOS;
        private bool isConnected;
        private bool isSynced;
        private int remoteSelection;
        private string version;
        private string imageName;
        private string language;
        private int syncClock;
        private bool syncCompleted;
        /// <summary>
        /// Set by a "synk" message, so TimerSync sends "syok" straight after the database copy and
        /// skips sending files.
        /// </summary>
        private bool syncRequestedFromKitchen;
        private bool remoteUnregistered;
        /// <summary>
        /// These three are volatile because the socket thread writes them while TimerRefresh_Tick
        /// reads and clears them on the UI thread.
        /// </summary>
        private volatile bool refreshTables;
        private volatile bool refreshOrderScreen;
        private volatile bool keyRefused;
        // The code that a remote gives in its "vers" message: the main's own, or the one typed on a remote
        private string networkKey;
        /// <summary>
        /// Used as a set, as only the keys are looked up: a remote is added once its "vers" code
        /// matches. ContainsKey is the filter that ServerBroadcast passes on.
        /// </summary>
        private ConcurrentDictionary<ClientInfo, bool> authenticatedRemotes = new ConcurrentDictionary<ClientInfo, bool>();
        private int prepID;

        // The registration
        private bool semiRegistration;
        private bool fullRegistration;
        /// <summary>
        /// Seconds counted by TimerOneSecRegistration; at 420 the block popup shows, and blockClock
        /// counts down from 60 before both are reset.
        /// </summary>
        private int registerClock;
        private int blockClock = 60;
        /// <summary>
        /// Counts ticks up to 5; on the fifth tick both clocks are saved to config.db and it goes
        /// back to 0.
        /// </summary>
        private int every5seconds;
        /// <summary>
        /// CheckRegistration tests the stored key against the first two of these.
        /// </summary>
        private const int activationKey1 = 3571;
        private const int activationKey2 = 7919;
        private const int activationKey3 = 5381;
        private const int activationKey4 = 6007;

        private DataTable dataTablePersonnel = new DataTable("Personnel");
        private string passwordRecovery;
        private bool isMainInstallSelected;
        private bool windowLoaded;

        private DispatcherTimer TimerOneSecond = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        private DispatcherTimer TimerSync = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        private DispatcherTimer TimerRemoteEntry = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        private DispatcherTimer TimerClientSynced = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        private DispatcherTimer TimerOneSecRegistration = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        private DispatcherTimer TimerRefresh = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };

        /// <summary>
        /// Only the handlers are attached here; each timer is started where its step begins, such
        /// as TimerSync when a sync request arrives.
        /// </summary>
        public MainPOS()
        {
            InitializeComponent();
            TimerOneSecond.Tick += TimerOneSecond_Tick;
            TimerSync.Tick += TimerSync_Tick;
            TimerRemoteEntry.Tick += TimerRemoteEntry_Tick;
            TimerClientSynced.Tick += TimerClientSynced_Tick;
            TimerOneSecRegistration.Tick += TimerOneSecRegistration_Tick;
            TimerRefresh.Tick += TimerRefresh_Tick;
        }

        private void WindowMainPOS_Loaded(object sender, RoutedEventArgs e)
        {
            // An empty read means the key or the file is missing, so the language falls back to
            // "no".
            IniFile ini = new IniFile(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Evvidex POS\\Settings.ini");
            language = ini.IniReadValue("Settings", "Language");
            if (language == "") language = "no";
            networkKey = ini.IniReadValue("Settings", "NetworkKey");
            txtRemoteConnectionKey.Text = networkKey;

            // Registration is checked first, so the flags are set before the rest of startup runs.
            CheckRegistration();
            SetAdminRecoveryPassword();
            CheckFirstConfig();
            windowLoaded = true;
            SetItemsSizeRelatingToPanel();
            // Started last, so flags set by the network are only applied once loading has
            // finished.
            TimerRefresh.Start();
        }

        // The network handlers run on the socket's thread; this shows what they changed
        private void TimerRefresh_Tick(object sender, EventArgs e)
        {
            // Each flag is cleared before its work, so a flag set again during that work is seen
            // on the next tick.
            if (refreshTables)
            {
                refreshTables = false;
                // A remoteSelection of 1 refreshes the prep screen; any other value reloads the
                // orders on the tables.
                if (remoteSelection == 1) RefreshPrepScreen();
                else GetOrdersOnTable();
            }
            if (refreshOrderScreen)
            {
                refreshOrderScreen = false;
                // Adds an entry for whatever orderID holds when this tick runs.
                TextBlock order = new TextBlock { Text = orderID, Margin = new Thickness(20) };
                order.MouseDown += OrderScreenPreparing_MouseDown;
                wrapOrderScreenPreparing.Children.Add(order);
            }
            // Set when the main answers "wkey"; the connect button comes back so the code can be
            // typed again.
            if (keyRefused)
            {
                keyRefused = false;
                btnRemoteClientConnect.IsEnabled = true;
                lblNetworkError.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// WPF draws 96 device-independent pixels per inch, so Cm is 96 / 2.54 and Pt is 96 / 72.
        /// </summary>
        private struct PixelUnitFactor
        {
            public const double Px = 1.0d;
            public const double Inch = 96.0;
            public const double Cm = 37.7952755905512;
            public const double Pt = 1.33333333333333;
        }
    }
}
