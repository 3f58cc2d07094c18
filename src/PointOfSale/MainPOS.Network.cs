/*
 * Links the main POS with its remotes over TCP port 8090. Every message ends in "\nf&" and is
 * routed by its first four characters. A remote first sends "vers" with its code. If the code
 * differs from the main's, the main answers "wkey". If it matches, the remote joins the broadcast
 * set and gets the version, the language and, when the program isn't fully registered, "unrg". A
 * "sync" request makes the main copy its database and run SyncC.exe, then stream images, the table
 * layout and the logo, ending with "syok". The remote saves these until it has synced. Order
 * saves, updates and closes pass both ways with the same prefixes. The file also closes orders,
 * times the unregistered block popup, checks the registration key and builds the recovery
 * password.
 */
using Microsoft.Win32;
using PointOfSale.Properties;
using Ini;
using RedCorona.Net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace PointOfSale
{
    //----------------------------------------------------------------------------------------
    //-----   MAIN POS MODULE
    //----------------------------------------------------------------------------------------
    //------    Connection with Network Server module(kitchen module)
    //------    Close order if done
    public partial class MainPOS
    {
        /// <summary>
        /// Adds the delimiter that ClientConnect sets on each remote, and sends only to remotes in
        /// authenticatedRemotes. Any exception is swallowed, including the one thrown when
        /// StartServer found no network and server is still null.
        /// </summary>
        public void ServerBroadcast(string message)
        {
            try
            {
                // Only to the remotes that gave the main's code
                server.Broadcast(System.Text.Encoding.UTF8.GetBytes(message + "\nf&"), authenticatedRemotes.ContainsKey);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Has no try/catch, so a send failure reaches the caller; StartClient catches it during
        /// the handshake.
        /// </summary>
        public void ClientBroadcast(string message)
        {
            client.Send(message + "\nf&");
        }

        /// <summary>
        /// Walks the tree depth-first and yields each matching element before its own descendants;
        /// a null root yields nothing.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }

        /// <summary>
        /// The later checks win: the three paid choices (2 cash, 3 credit, 4 other) count only
        /// while No payment is unchecked. The three unpaid reasons (5 by mistake, 6 guest left, 7
        /// other) need it checked, and 1 stays if nothing fits.
        /// </summary>
        void CloseOrder()
        {
            string status = "1";
            if (radioCash.IsChecked == true && radioNoPayment.IsChecked == false)
                status = "2";
            if (radioCredit.IsChecked == true && radioNoPayment.IsChecked == false)
                status = "3";
            if (radioOther.IsChecked == true && radioNoPayment.IsChecked == false)
                status = "4";
            if (radioByMistake.IsChecked == true && radioNoPayment.IsChecked == true)
                status = "5";
            if (radioGuestLeft.IsChecked == true && radioNoPayment.IsChecked == true)
                status = "6";
            if (radioNoPaymentOther.IsChecked == true && radioNoPayment.IsChecked == true)
                status = "7";

            string disRatio = "";

            if (discountRatio != 0) disRatio = discountRatio.ToString();

            // The note is escaped so a "?" in it can't split the message fields, and "empty"
            // stands in for a blank note or a zero discount so no field is blank.
            string note = "empty";
            if (txtPaymentNote.Text != "") note = Uri.EscapeDataString(txtPaymentNote.Text);
            string discount = "empty";
            if (disRatio != "") discount = disRatio;

            // The main writes the database itself and tells the remotes. A connected remote only
            // sends "clos" to the main. If neither holds, nothing is saved, but the discount is
            // still reset.
            if (isMainPOS)
            {
                // FileTime counts 100-nanosecond intervals since 1601, stored as a long.
                long ClosedAt = DateTime.Now.ToFileTime();

                // Only the note has its quotes doubled; the other values go straight into the SQL
                // text.
                UpdateDB("UPDATE [Orders] SET ClosedAt = " + ClosedAt + ", ClosedBy = " + activePersonnelID + ", TotalCost = '" + LastFullTotal + "', Notes = '" + txtPaymentNote.Text.Replace("'", "''") + "', Status = '" + status + "', Discount = '" + disRatio + "' WHERE OrderID = " + orderID);
                ServerBroadcast("clos?" + orderID + "?" + activePersonnelID + "?" + LastFullTotal + "?" + note + "?" + status + "?" + discount);
                grdMain.Opacity = 1;
                grdMain.IsEnabled = true;
                grdPayment.Visibility = Visibility.Hidden;
                ClearTables();
                GetOrdersOnTable();
                ClearMenu();
                grdTableLayout.Visibility = Visibility.Visible;
                txtMessage.Text = PointOfSale.Properties.Resources.saved;
                grdMessage.Visibility = Visibility.Visible;
                TimerOneSecond.Start();
            }
            else if (isConnected)
            {
                ClientBroadcast("clos?" + orderID + "?" + activePersonnelID + "?" + LastFullTotal + "?" + note + "?" + status + "?" + discount);
                grdMain.Opacity = 1;
                grdMain.IsEnabled = true;
                grdPayment.Visibility = Visibility.Hidden;
                ReturnToTableLayout();
                txtMessage.Text = PointOfSale.Properties.Resources.saved;
                grdMessage.Visibility = Visibility.Visible;
                TimerOneSecond.Start();
            }
            // A discount of 10 is stored as '10' and sent as "10"; after this reset the next order
            // starts with none.
            discountRatio = 0;
        }


        /// <summary>
        /// With no network, the IP shows as "-" and server stays null, so later broadcasts fail
        /// quietly.
        /// </summary>
        private void StartServer()
        {
            if (!System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
            {
                txtTableLayoutUserIP.Text = "IP:     -";
            }
            else
                server = new Server(8090, ClientConnect);
        }

        /// <summary>
        /// Returning true accepts the remote; the delimiter must match the "\nf&amp;" that remotes
        /// append.
        /// </summary>
        private bool ClientConnect(Server serv, ClientInfo new_client)
        {
            new_client.Delimiter = "\nf&";
            new_client.OnRead += ReadDataFromClient;
            return true;
        }

        /// <summary>
        /// Runs on the socket thread for each delimited message. The "vers" handshake must come
        /// before any other command is acted on.
        /// </summary>
        private void ReadDataFromClient(ClientInfo ci, string incomingText)
        {
            if (incomingText.Substring(0, 4) == "vers")
            {
                // The code is compared without regard to case, so "abc" and "ABC" both pass.
                if (!string.Equals(incomingText.Substring(4), networkKey, StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        ci.Send("wkey\nf&");
                    }
                    catch
                    {

                    }
                    return;
                }
                authenticatedRemotes[ci] = true;
                // These go to every authenticated remote, not only the one that just joined.
                ServerBroadcast("vers" + Assembly.GetExecutingAssembly().GetName().Version.ToString());
                ServerBroadcast("lang" + language);
                if (!fullRegistration)
                    ServerBroadcast("unrg");
            }
            // A remote that has not given the main's code gets no answer
            if (!authenticatedRemotes.ContainsKey(ci))
                return;
            // Whatever follows the prefix is saved as the IP value in config.db before TimerSync
            // starts.
            if (incomingText.Substring(0, 4) == "sync" || incomingText.Substring(0, 4) == "synk")
            {
                if (incomingText.Substring(0, 4) == "synk")
                    syncRequestedFromKitchen = true;
                using (var connection = new SQLiteConnection(SyncConnectionString))
                {
                    SQLiteCommand commandSQLite = new SQLiteCommand(connection);
                    connection.Open();
                    commandSQLite.CommandText = "UPDATE [Configuration] SET Value=@value WHERE Key='IP'";
                    commandSQLite.Parameters.AddWithValue("@value", incomingText.Substring(4));

                    commandSQLite.ExecuteNonQuery();

                }
                TimerSync.Start();
            }
            if (incomingText.Substring(0, 4) == "save")
            {
                SaveFromNetwork(incomingText);
            }
            if (incomingText.Substring(0, 4) == "updt")
            {
                UpdateFromNetwork(incomingText);

            }
            if (incomingText.Substring(0, 4) == "clos")
            {
                CloseFromNetwork(incomingText);
            }


        }

        /// <summary>
        /// Counts seconds after a sync request. At 3 the database is copied and SyncC.exe runs; a
        /// kitchen request ends there with "syok". Otherwise at 6 the files are sent, and because
        /// SendDataToClient sets syncCompleted, the same tick hides the panel and stops the timer.
        /// </summary>
        private void TimerSync_Tick(object sender, EventArgs e)
        {
            syncClock = syncClock + 1;

            if (syncClock == 3)
            {
                grdDifferentVersion.Visibility = Visibility.Visible;
                lblDifferentVersion.Text = PointOfSale.Properties.Resources.syncingData;

                File.Copy("data\\db.db", "sync\\db.db", true);
                Process.Start("SyncC.exe");

                if (syncRequestedFromKitchen)
                {
                    ServerBroadcast("syok");
                    grdDifferentVersion.Visibility = Visibility.Hidden;
                    syncClock = 0;
                    TimerSync.Stop();
                    syncCompleted = false;
                    syncRequestedFromKitchen = false;
                }
            }
            if (syncClock == 6)
            {
                SendDataToClient();
            }
            if (syncCompleted)
            {
                grdDifferentVersion.Visibility = Visibility.Hidden;
                syncClock = 0;
                TimerSync.Stop();
                syncCompleted = false;
            }
        }

        /// <summary>
        /// Each image goes out as two messages: its path, such as "img\a.png", and then "fil-" with
        /// the base64 bytes. The remote keeps the name from the first and writes the bytes from the
        /// second, so this order must stay. "syok" is sent last to mark the end.
        /// </summary>
        private void SendDataToClient()
        {
            //DIRECTORY INFORMATION*************************************
            string[] allfiles = System.IO.Directory.GetFiles("img");
            foreach (string imgs in allfiles)
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    using (FileStream file = new FileStream(imgs, FileMode.Open, FileAccess.Read))

                        file.CopyTo(ms);
                    byte[] bytes = ms.ToArray();

                    string base64 = Convert.ToBase64String(bytes);
                    ServerBroadcast(imgs);
                    ServerBroadcast("fil-" + base64);
                }
            }

            //TABLE LAYOUT INFORMATION*************************************
            using (MemoryStream ms = new MemoryStream())
            {
                using (FileStream file = new FileStream("data/tableLayout.xml", FileMode.Open, FileAccess.Read))
                    file.CopyTo(ms);
                byte[] bytes = ms.ToArray();

                string base64 = Convert.ToBase64String(bytes);
                ServerBroadcast("tab-" + base64);
            }

            //LOGO ****************************************
            if (File.Exists("imgc/logo.png"))
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    using (FileStream file = new FileStream("imgc/logo.png", FileMode.Open, FileAccess.Read))
                        file.CopyTo(ms);
                    byte[] bytes = ms.ToArray();

                    string base64 = Convert.ToBase64String(bytes);
                    ServerBroadcast("logo" + base64);
                }
            }

            ServerBroadcast("syok");
            syncCompleted = true;
        }

        /// <summary>
        /// Connects to the IP typed on the remote, then sends its own code as the first message. A
        /// failed connection or send re-enables the button and shows the error.
        /// </summary>
        private void StartClient()
        {
            try
            {
                Socket newConnection = Sockets.CreateTCPSocket(txtRemoteConnectionIP.Text, 8090);

                client = new ClientInfo(newConnection, false);

                client.OnRead += ReadDataFromServer;

                client.Delimiter = "\nf&";

                client.BeginReceive();
                ClientBroadcast("vers" + networkKey);
            }
            catch
            {
                btnRemoteClientConnect.IsEnabled = true;
                lblNetworkError.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Runs on the socket thread of the remote. Every file message is ignored once isSynced is
        /// set.
        /// </summary>
        private void ReadDataFromServer(ClientInfo ci, string incomingText)
        {
            if (incomingText.Substring(0, 4) == "vers")
            {
                // Only the first "vers" is used; isConnected is set only when both sides run the
                // same assembly version. TimerRemoteEntry starts either way.
                if (!isConnected)
                {
                    version = incomingText.Substring(4);
                    if (Assembly.GetExecutingAssembly().GetName().Version.ToString() == version)
                    {
                        isConnected = true;

                    }
                    TimerRemoteEntry.Start();
                }
            }
            if (incomingText.Substring(0, 4) == "lang")
            {
                // "no" is never written, so a remote that already stores another language keeps it
                // when the main uses "no".
                if (incomingText.Substring(4) != "no")
                {
                    IniFile ini = new IniFile(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Evvidex POS\\Settings.ini");
                    ini.IniWriteValue("Settings", "Language", incomingText.Substring(4));
                }
            }
            if (incomingText.Substring(0, 4) == "unrg")
            {
                remoteUnregistered = true;
            }
            if (incomingText.Substring(0, 4) == "wkey")
            {
                keyRefused = true;
            }

            // Keeps the name for the "fil-" message that SendDataToClient sends next.
            if (incomingText.Substring(0, 4) == "img\\")
            {
                if (!isSynced)
                    imageName = incomingText.Substring(4);
            }
            if (incomingText.Substring(0, 4) == "fil-")
            {
                if (!isSynced)
                {
                    incomingText = incomingText.Substring(4);

                    byte[] bytes = Convert.FromBase64String(incomingText);

                    // The full path must stay inside the img folder; a name such as "..\x.png"
                    // resolves outside it, and its bytes are dropped.
                    string imageFolder = Path.GetFullPath("img");
                    string imagePath = Path.GetFullPath(Path.Combine(imageFolder, imageName));
                    if (imagePath.StartsWith(imageFolder + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                    {
                        using (MemoryStream ms = new MemoryStream(bytes))
                        {
                            using (FileStream file = new FileStream(imagePath, FileMode.Create, FileAccess.Write))
                                ms.CopyTo(file);
                        }
                    }
                }
            }

            if (incomingText.Substring(0, 4) == "tab-")
            {
                if (!isSynced)
                {

                    incomingText = incomingText.Substring(4);

                    byte[] bytes = Convert.FromBase64String(incomingText);
                    using (MemoryStream ms = new MemoryStream(bytes))
                    {
                        using (FileStream file = new FileStream("data/tableLayout.xml", FileMode.Create, FileAccess.Write))
                            ms.CopyTo(file);
                    }
                }
            }
            if (incomingText.Substring(0, 4) == "logo")
            {
                if (!isSynced)
                {
                    incomingText = incomingText.Substring(4);

                    byte[] bytes = Convert.FromBase64String(incomingText);
                    using (MemoryStream ms = new MemoryStream(bytes))
                    {
                        using (FileStream file = new FileStream("imgc/logo.png", FileMode.Create, FileAccess.Write))
                            ms.CopyTo(file);
                    }
                }
            }

            // TimerClientSynced waits one tick, then sets isSynced and opens the remote POS, so
            // later file messages are not written.
            if (incomingText.Substring(0, 4) == "syok")
            {
                if (!isSynced)
                    TimerClientSynced.Start();
            }
            if (incomingText.Substring(0, 4) == "save")
            {
                SaveFromNetwork(incomingText);
            }
            if (incomingText.Substring(0, 4) == "updt")
            {
                UpdateFromNetwork(incomingText);
            }
            if (incomingText.Substring(0, 4) == "clos")
            {
                CloseFromNetwork(incomingText);
            }
        }

        private void TimerClientSynced_Tick(object sender, EventArgs e)
        {
            isSynced = true;
            TimerClientSynced.Stop();
            EnteredToRemotePOS();
        }

        /// <summary>
        /// Hides the message one second after CloseOrder starts this timer.
        /// </summary>
        private void TimerOneSecond_Tick(object sender, EventArgs e)
        {
            grdMessage.Visibility = Visibility.Hidden;
            TimerOneSecond.Stop();
        }

        private void btnMessageClose_Click(object sender, RoutedEventArgs e)
        {
            grdMessage.Visibility = Visibility.Hidden;
            btnMessageClose.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Marking the event handled stops the window from shifting when a touch pan hits its
        /// boundary.
        /// </summary>
        private void OnManipulationBoundaryFeedback(object sender, System.Windows.Input.ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// 2 cm gives 2 × 37.795 ≈ 75.59 px.
        /// </summary>
        public double CmToPx(double cm)
        {
            return cm * PixelUnitFactor.Cm;
        }

        public double PxToCm(double px)
        {
            return px / PixelUnitFactor.Cm;
        }

        /// <summary>
        /// Uses the last two characters behind "#1", with a single character padded by 0. For
        /// example, "7" gives "#107#", "45" gives "#145#" and "123" gives "#123#". A null or empty
        /// id gives "".
        /// </summary>
        public string GetOrderNo(string orderid)
        {
            string NO = "";

            if (!string.IsNullOrEmpty(orderid))
                if (orderid.Length < 2)
                    NO = "#10" + orderid.Substring(orderid.Length - 1, 1) + "#";
                else
                    NO = "#1" + orderid.Substring(orderid.Length - 2, 2) + "#";

            return NO;

        }

        /// <summary>
        /// Returns the first IPv4 address of the host, or "" when it has none.
        /// </summary>
        public static string GetLocalIPAddress()
        {
            var host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (var ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    return ip.ToString();
                }
            }
            return "";
        }

        /// <summary>
        /// Only the main backs up, each time overwriting db.db in a Backup folder under Documents.
        /// </summary>
        private void WindowMainPOS_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (isMainPOS)
            {
                if (!Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Evvidex POS\\Backup"))
                    Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Evvidex POS\\Backup");

                File.Copy("data/db.db", Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Evvidex POS\\Backup\\db.db", true);
            }

        }

        private void lblFactoryInstallationReset_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            grdFactoryInstallConfirm.Visibility = Visibility.Visible;
        }

        private void btnFactoryInstallCancel_Click(object sender, RoutedEventArgs e)
        {
            grdFactoryInstallConfirm.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Sets the Configuration key First to 'not' in config.db, then shuts the program down
        /// after the message.
        /// </summary>
        private void btnFactoryInstallConfirm_Click(object sender, RoutedEventArgs e)
        {
            using (var connection = new SQLiteConnection(ConfigConnectionString))
            {
                SQLiteCommand commandSQLite = new SQLiteCommand(connection);
                connection.Open();
                commandSQLite.CommandText = "UPDATE [Configuration] SET Value='not' WHERE Key='First'";

                commandSQLite.ExecuteNonQuery();
            }
            MessageBox.Show(PointOfSale.Properties.Resources.restartApp);
            Application.Current.Shutdown();

        }

        private void btnPasswordShutDown_Click(object sender, RoutedEventArgs e)
        {
            grdShutDown.Visibility = Visibility.Visible;
        }

        private void btnShutDownAppConfirm_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void btnShutDownAppCancel_Click(object sender, RoutedEventArgs e)
        {
            grdShutDown.Visibility = Visibility.Hidden;
        }

        public void DesignChange()
        {
            MessageBox.Show(PointOfSale.Properties.Resources.somethingChanged);
        }

        /// <summary>
        /// The popup shows on tick 420, when blockClock drops to 59. It stays until blockClock
        /// reaches 0, 60 ticks later, and then both clocks start again.
        /// </summary>
        private void TimerOneSecRegistration_Tick(object sender, EventArgs e)
        {
            registerClock++;
            every5seconds++;
            if (registerClock >= 420)
            {

                grdBlockPopup.Visibility = Visibility.Visible; //block window for 1 minute

                blockClock--;
                lblBlockPopupSeconds.Text = blockClock.ToString();
                if (blockClock < 1)
                {
                    blockClock = 60;    //minuten in seconden
                    registerClock = 0;   //reset counter
                    grdBlockPopup.Visibility = Visibility.Hidden;
                }
            }

            if (every5seconds == 5)
            {
                every5seconds = 0;
                // Saved every fifth tick, so a restart loses at most five seconds of either count.
                using (var connection = new SQLiteConnection(ConfigConnectionString))   //save regiterClock and blockClock every 5 seconds
                {
                    SQLiteCommand commandSQLite = new SQLiteCommand(connection);
                    connection.Open();
                    commandSQLite.CommandText = "UPDATE [Configuration] SET Value='" + registerClock + "' WHERE Key='registerClock'";

                    commandSQLite.ExecuteNonQuery();
                    commandSQLite.CommandText = "UPDATE [Configuration] SET Value='" + blockClock + "' WHERE Key='blockClock'";

                    commandSQLite.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Keeps only the digits of the Windows ProductId, drops its leading zeros and uses the
        /// first six as the machine number. The stored Key loses its first four characters and is
        /// reversed with activationKey1 for the semi check and activationKey2 for both flags. Any
        /// failure, such as a missing value or fewer than six digits, leaves both flags false.
        /// </summary>
        private void CheckRegistration()
        {
            string registerNumber = "";
            try
            {


                RegistryKey regKey = null;

                if (Environment.Is64BitOperatingSystem)

                {
                    regKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                }

                else
                {
                    regKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                }



                RegistryKey key = regKey.OpenSubKey(@"Software\Microsoft\Windows NT\CurrentVersion");


                string id = key.GetValue("ProductId").ToString();

                for (int t = 0; t < id.Length; t++)
                {
                    if (char.IsNumber(id[t]))
                    {
                        registerNumber += id[t].ToString();
                    }
                }

                // Stops at the first non-zero digit; a string of zeros stays as it is.
                for (int s = 0; s < registerNumber.Length; s++)
                {
                    if (registerNumber.Substring(s, 1) != "0")
                    {
                        registerNumber = registerNumber.Substring(s, registerNumber.Length - s);
                        break;
                    }
                }
                registerNumber = registerNumber.Substring(0, 6);
                int actual = Convert.ToInt32(registerNumber);

                //READ FROM REGISTRY

                RegistryKey regKey1 = null;

                if (Environment.Is64BitOperatingSystem)

                {
                    regKey1 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                }

                else
                {
                    regKey1 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                }



                RegistryKey key1 = regKey1.OpenSubKey(@"SOFTWARE\\Evvidex\\POS");

                string readNumber = key1.GetValue("Key").ToString();

                var value1 = readNumber.Length - 4;
                readNumber = readNumber.Substring(4, value1);
                int activate6 = Convert.ToInt32(readNumber);
                // The division is on integers, so an odd remainder is dropped before the second
                // subtraction.
                activate6 = (activate6 - activationKey1) / 2 - activationKey1;

                if (actual == activate6)
                {
                    semiRegistration = true;

                }

                activate6 = Convert.ToInt32(readNumber);
                activate6 = (activate6 - activationKey2) / 2 - activationKey2;

                if (actual == activate6)
                {
                    semiRegistration = true;
                    fullRegistration = true;

                }
            }
            catch
            {

            }
            registerNumber = "";
        }

        /// <summary>
        /// Makes the serial if none is stored, and shows it after the "POSR" prefix.
        /// </summary>
        private void LblAdminRecovery_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Write the string to a file.
            IniFile ini = new IniFile(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Evvidex POS\\Settings.ini");

            if (ini.IniReadValue("Settings", "Serial") == "")
            {
                ini.IniWriteValue("Settings", "Serial", RandomNo(6));
            }

            lblAdminRecoveryPass.Text = "POSR" + ini.IniReadValue("Settings", "Serial");
            pnlAdminRecovery.Visibility = Visibility.Visible;


        }

        private void BtnAdminRecoveryClose_Click(object sender, RoutedEventArgs e)
        {
            pnlAdminRecovery.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Picks only the digits 1 to 9, so the serial never starts with 0 and parses to a full
        /// six-digit number.
        /// </summary>
        public static string RandomNo(int length)
        {
            return new string(Enumerable.Repeat("123456789", length)
             .Select(s => s[randomNumber.Next(s.Length)]).ToArray());
        }

        /// <summary>
        /// Makes the serial if none is stored, then turns it into passwordRecovery with two integer
        /// steps. If the stored serial doesn't parse, passwordRecovery keeps its earlier value.
        /// </summary>
        private void SetAdminRecoveryPassword()
        {

            // Write the string to a file.
            IniFile ini = new IniFile(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Evvidex POS\\Settings.ini");

            if (ini.IniReadValue("Settings", "Serial") == "")
            {
                ini.IniWriteValue("Settings", "Serial", RandomNo(6));
            }
            try
            {
                int mathPass = Convert.ToInt32(ini.IniReadValue("Settings", "Serial"));
                mathPass = (mathPass - 1949) / 3 - 1949;
                mathPass = (mathPass + 1951) * 2 + 1951;
                passwordRecovery = mathPass.ToString();
            }
            catch
            {

            }
        }

        private void BtnAddDiscount_Click(object sender, RoutedEventArgs e)
        {
            pnlDiscountRates.Visibility = Visibility.Visible;
        }

        private void BtnDiscountClose_Click(object sender, RoutedEventArgs e)
        {
            pnlDiscountRates.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// The button's content is the ratio, so it must be a whole number; FromListToPrint(true)
        /// is then called with the new ratio in place.
        /// </summary>
        private void AddDiscount(object sender, RoutedEventArgs e)
        {
            Button selectedDiscount = (Button)sender;
            discountRatio = Convert.ToInt32(selectedDiscount.Content);
            FromListToPrint(true);
            pnlDiscountRates.Visibility = Visibility.Hidden;
        }
    }
}
