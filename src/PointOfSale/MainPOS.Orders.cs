/*
 * Implements the order workflow of the point-of-sale window: saving, updating, closing, printing
 * and syncing orders between a main terminal and its connected terminals. On the main terminal
 * (isMainPOS), SaveOrder reads the on-screen order list (pnlOrderItemsList), writes rows to the
 * Orders, OrdersItems and OrdersItemsSpecs tables, then sends a '?'-separated message through
 * ServerBroadcast. On other terminals SaveOrder only builds the same message and sends it through
 * ClientBroadcast. SaveFromNetwork, UpdateFromNetwork and CloseFromNetwork parse incoming messages
 * into the local database according to remoteSelection, and the main terminal re-broadcasts them.
 * Shared state such as orderID, lastTable, lastWaiter, lastDateTime and the refresh flags connects
 * these steps.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using PointOfSale.Properties;
using Resources = PointOfSale.Properties.Resources;

namespace PointOfSale
{
    /// <summary>
    /// Interaction logic for MainPOS.xaml
    /// </summary>
    public partial class MainPOS : Window
    {
        // Application Functions----------------------------------------------------
        // btnPrintKitchen_Click - only prints existing orders
        private void btnPrintKitchen_Click(object sender, RoutedEventArgs e)
        {
            // Reset the message and it's container
            grdMain.Opacity = 1;
            // Kitchen printing starts from the prompt opened by btnSaveAndPrintOrder_Click, so the
            // window is first restored to full opacity and re-enabled, and the prompt is hidden.
            grdMain.IsEnabled = true;
            grdPrintMessage.Visibility = Visibility.Hidden;

            // Check, if i don't do this, the receipt height is stuck with the height set by the payment function
            grdPrint.Children.Clear();
            // btnPayOrder_Click sets grdPrint to 600, so the height is set back to 300 here before
            // a new receipt is built.
            grdPrint.Height = 300;

            // Receipt width
            grdPrint.Width = CmToPx(Convert.ToDouble(cboxReceiptWidth, CultureInfo.InvariantCulture) / 10 + 0.45);

            // The visual element scroll viewer serves as a container to hold the visual elements.
            ScrollViewer scrollViewer = new ScrollViewer();
            // grdPrint holds a single ScrollViewer wrapping one StackPanel. That StackPanel, not
            // grdPrint, is what gets passed to PrintVisual at the end.
            grdPrint.Children.Add(scrollViewer);
            StackPanel stackPanel = new StackPanel
            {
                Margin = new Thickness(7, 0, 7, 0)
            };
            scrollViewer.Content = stackPanel;

            // Add the restaurant data to the receipt
            Grid receiptDataGrid = new Grid();
            // The header is a grid of five rows and two columns. Labels go in column 0 and their
            // values in column 1, with rows 0 to 4 holding the order number, receipt id, date,
            // waiter and table.
            receiptDataGrid.Margin = new Thickness(0, 30, 0, 0);

            RowDefinition rowDefinitionOne = new RowDefinition();
            RowDefinition rowDefinitionTwo = new RowDefinition();
            RowDefinition rowDefinitionThree = new RowDefinition();
            RowDefinition rowDefinitionFour = new RowDefinition();
            RowDefinition rowDefinitionFive = new RowDefinition();

            ColumnDefinition columnDefinitionOne = new ColumnDefinition();
            ColumnDefinition columnDefinitionTwo = new ColumnDefinition();

            receiptDataGrid.RowDefinitions.Add(rowDefinitionOne);
            receiptDataGrid.RowDefinitions.Add(rowDefinitionTwo);
            receiptDataGrid.RowDefinitions.Add(rowDefinitionThree);
            receiptDataGrid.RowDefinitions.Add(rowDefinitionFour);
            receiptDataGrid.RowDefinitions.Add(rowDefinitionFive);
            receiptDataGrid.ColumnDefinitions.Add(columnDefinitionOne);
            receiptDataGrid.ColumnDefinitions.Add(columnDefinitionTwo);

            stackPanel.Children.Add(receiptDataGrid);

            TextBlock receiptOrderNoLabel = new TextBlock
            {
                Text = txtReceiptOrderNo
            };

            TextBlock receiptNoLabel = new TextBlock
            {
                Text = txtReceiptReceipt
            };
            receiptNoLabel.SetValue(Grid.RowProperty, 1);

            TextBlock receiptDateLabel = new TextBlock
            {
                Text = txtReceiptDate
            };
            receiptDateLabel.SetValue(Grid.RowProperty, 2);

            TextBlock receiptWaiterLabel = new TextBlock
            {
                Text = txtReceiptWaiter
            };
            receiptWaiterLabel.SetValue(Grid.RowProperty, 3);

            TextBlock receiptTableLabel = new TextBlock
            {
                Text = txtReceiptTable
            };
            receiptTableLabel.SetValue(Grid.RowProperty, 4);

            // Row 0 shows the formatted number that GetOrderNo returns for orderID. Row 1 shows
            // the raw orderID as the receipt number.
            TextBlock orderNoTextBlock = new TextBlock
            {
                Text = GetOrderNo(orderID)
            };
            orderNoTextBlock.SetValue(Grid.RowProperty, 0);
            orderNoTextBlock.SetValue(Grid.ColumnProperty, 1);

            TextBlock orderIDTextBlock = new TextBlock
            {
                Text = orderID
            };
            orderIDTextBlock.SetValue(Grid.RowProperty, 1);
            orderIDTextBlock.SetValue(Grid.ColumnProperty, 1);

            // lastDateTime holds a Windows file time stored as text by SaveOrder, so it is
            // converted back with FromFileTime before being shown.
            TextBlock dateTimeTextBlock = new TextBlock
            {
                Text = DateTime.FromFileTime(Convert.ToInt64(lastDateTime)).ToString()
            };
            dateTimeTextBlock.SetValue(Grid.RowProperty, 2);
            dateTimeTextBlock.SetValue(Grid.ColumnProperty, 1);

            TextBlock waiterTextBlock = new TextBlock
            {
                Text = lastWaiter
            };
            waiterTextBlock.SetValue(Grid.RowProperty, 3);
            waiterTextBlock.SetValue(Grid.ColumnProperty, 1);

            TextBlock tableTextBlock = new TextBlock
            {
                Text = lastTable
            };
            tableTextBlock.SetValue(Grid.RowProperty, 4);
            tableTextBlock.SetValue(Grid.ColumnProperty, 1);

            receiptDataGrid.Children.Add(receiptOrderNoLabel);
            receiptDataGrid.Children.Add(receiptNoLabel);
            receiptDataGrid.Children.Add(receiptDateLabel);
            receiptDataGrid.Children.Add(receiptWaiterLabel);
            receiptDataGrid.Children.Add(receiptTableLabel);

            receiptDataGrid.Children.Add(orderNoTextBlock);
            receiptDataGrid.Children.Add(orderIDTextBlock);
            receiptDataGrid.Children.Add(dateTimeTextBlock);
            receiptDataGrid.Children.Add(waiterTextBlock);
            receiptDataGrid.Children.Add(tableTextBlock);

            // With Stretch.Fill and X2 = 1, a one-unit line is stretched into a horizontal rule
            // across the receipt width.
            Line dataLine = new Line
            {
                Stretch = Stretch.Fill,
                Stroke = Brushes.Black,
                X2 = 1,
                Margin = new Thickness(0, 5, 0, 5)
            };
            stackPanel.Children.Add(dataLine);

            // Get the stackpanel items one by one and transfer to print only
            // (The WrapPanels and TextBlocks are bound and will change the initial source)
            foreach (StackPanel sp in FindVisualChildren<StackPanel>(pnlOrderItemsList))
            {
                // Each item panel is serialized to XAML and parsed back into a separate copy. An
                // element that already has a parent cannot be added to another panel, and printing
                // the copy leaves the on-screen list untouched.
                StackPanel itemToPrint = XamlReader.Parse(XamlWriter.Save(sp)) as StackPanel;
                // The copy is given a transparent background so the printed item loses its
                // on-screen background colour.
                itemToPrint.Background = Brushes.Transparent;
                stackPanel.Children.Add(itemToPrint);

                Line line = new Line
                {
                    Stretch = Stretch.Fill,
                    Stroke = Brushes.Black,
                    X2 = 1
                };
                // A rule follows each item, so n items produce n separators after the header rule.
                stackPanel.Children.Add(line);
            }

            // Print a blank space at the end
            TextBlock textTextBlock = new TextBlock
            {
                Text = "",
                Margin = new Thickness(0, 30, 0, 0)
            };
            // The empty block with a 30-unit top margin adds blank space at the bottom of the
            // printout.
            stackPanel.Children.Add(textTextBlock);

            // Create the print dialog object and set options
            PrintDialog printDialog = new PrintDialog();

            // Directly print the visual
            printDialog.PrintVisual(stackPanel, "Receipt Printing");
        }

        /// <summary>
        /// Dismisses the print prompt without printing by undoing what btnSaveAndPrintOrder_Click
        /// set.
        /// </summary>
        private void btnPrintMessageClose_Click(object sender, RoutedEventArgs e)
        {
            // Reset the message and it's container
            grdMain.Opacity = 1;
            grdMain.IsEnabled = true;
            grdPrintMessage.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Dims and disables the main grid and shows the print prompt. Printing itself happens only
        /// in btnPrintKitchen_Click, from existing order data.
        /// </summary>
        private void btnSaveAndPrintOrder_Click(object sender, RoutedEventArgs e)
        {
            grdMain.Opacity = 0.3;
            grdMain.IsEnabled = false;
            grdPrintMessage.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Rewrites an existing order by deleting all its item rows and their spec rows, then
        /// calling SaveOrder(true) to insert the current screen contents under the same orderID.
        /// </summary>
        private void UpdateOrder()
        {
            // Initial creation
            using (var cn = new SQLiteConnection(connectionString))
            {
                SQLiteCommand cmd = new SQLiteCommand(cn);

                cn.Open();
                // The item rows are read before anything is deleted, because their OrdersItemsID
                // values are needed to find the spec rows. Once the items are gone, those spec
                // rows could no longer be located.
                cmd.CommandText = @"SELECT * FROM [OrdersItems] WHERE OrderID=@orderID";
                cmd.Parameters.AddWithValue("@orderID", orderID);

                SQLiteDataAdapter adapter = new SQLiteDataAdapter(cmd);
                DataTable dt = new DataTable("OrdersItems");
                
                adapter.Fill(dt);

                // Each loaded item row gets its own DELETE on OrdersItemsSpecs. An order with no
                // items skips this loop.
                for (int j = 0; j < dt.Rows.Count; j++)
                {
                    cmd.CommandText = @"DELETE FROM [OrdersItemsSpecs] WHERE OrdersItemsID=@ordersItemsID";
                    // Parameters are cleared before each reuse of the command, because it still
                    // holds @orderID or the previous @ordersItemsID.
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@ordersItemsID", dt.Rows[j]["OrdersItemsID"].ToString());
                    cmd.ExecuteNonQuery();
                }

                // Item rows are removed only after their specs have been deleted.
                cmd.CommandText = @"DELETE FROM [OrdersItems] WHERE OrderID=@orderID";
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@orderID", orderID);
                cmd.ExecuteNonQuery();
            }

            // SaveOrder opens its own connection, so it runs after the using block above has
            // closed this one.
            SaveOrder(true);
        }

        /// <summary>
        /// The update flag picks between creating a new order (false) and re-inserting the items of
        /// the existing orderID (true). The flag also decides whether a "save" or an "updt" message
        /// is sent.
        /// </summary>
        private void SaveOrder(bool update)
        {
            // Only the main terminal writes to its database here. Other terminals just send the
            // order to the network.
            if (isMainPOS)
            {
                string msg = "";

                // The open time is stored as a Windows file time (a long). lastDateTime keeps it
                // as text so btnPrintKitchen_Click can print it.
                long dt = DateTime.Now.ToFileTime();
                lastDateTime = dt.ToString();
                lastWaiter = activePersonnelName;

                // OpenedBy has FK constraint
                string SqlSaveOrder = "INSERT INTO [Orders] (OpenedAt, ClosedAt, OpenedBy, TableNo, Status) VALUES (" +
                "@openedAt, 0, @openedBy, @tableNo, '1')";

                // Initial creation
                using (var cn = new SQLiteConnection(connectionString))
                {
                    SQLiteCommand cmd = new SQLiteCommand(cn);

                    cn.Open();
                    string getID = "";
                    // A new Orders row is created only when not updating. New orders get ClosedAt
                    // 0 and Status '1'.
                    if (!update)
                    {
                        cmd.CommandText = SqlSaveOrder;
                        cmd.Parameters.AddWithValue("@openedAt", dt);
                        cmd.Parameters.AddWithValue("@openedBy", activePersonnelID);
                        cmd.Parameters.AddWithValue("@tableNo", lastTable);
                        cmd.ExecuteNonQuery();

                        // Retrieve latest ID (which is orderID)
                        cmd.Parameters.Clear();
                        // last_insert_rowid() reports the rowid of the last insert on this
                        // connection, so it must run on the same cn, right after the insert.
                        cmd.CommandText = "SELECT last_insert_rowid()";
                        long orderIdentity = (long)cmd.ExecuteScalar();
                        getID = orderIdentity.ToString();

                        txtOrderID.Text = orderIdentity.ToString();
                        txtOrderNo.Text = GetOrderNo(txtOrderID.Text);
                        // The new id goes into txtOrderID, txtOrderNo and the orderID field, which
                        // later updates, prints and broadcasts use.
                        orderID = txtOrderID.Text;
                    }

                    // Update the database OrdersItems
                    foreach (StackPanel sp in FindVisualChildren<StackPanel>(pnlOrderItemsList))
                    {
                        // item info
                        string item = "";
                        string count = "";
                        string notes = "";

                        // Inside a line, TextBlocks named "item" and "count" hold the item id (in
                        // Tag) and the quantity (in Text). A TextBlock named "notes" anywhere in
                        // the line holds the note.
                        foreach (Grid grid in FindVisualChildren<Grid>(sp))
                        {
                            foreach (TextBlock tb in FindVisualChildren<TextBlock>(grid))
                            {
                                if (tb.Name == "item") item = tb.Tag.ToString();
                                if (tb.Name == "count") count = tb.Text;
                            }
                        }

                        foreach (TextBlock tb in FindVisualChildren<TextBlock>(sp))
                        {
                            if (tb.Name == "notes") notes = tb.Text;
                        }

                        // On an update no new Orders row was created, so the existing orderID is
                        // used as the foreign key.
                        if(update) getID = orderID;

                        cmd.CommandText = @"INSERT INTO [OrdersItems] (OrderID, ItemID, HowMany, Notes) VALUES (" +
                        "@orderID, @itemID, @howMany, @notes)";
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@orderID", getID);
                        cmd.Parameters.AddWithValue("@itemID", item);
                        cmd.Parameters.AddWithValue("@howMany", count);
                        cmd.Parameters.AddWithValue("@notes", notes);
                        cmd.ExecuteNonQuery();

                        // An empty note is sent as the marker "empty" so the field is never blank
                        // in the message. The database row above already received the real empty
                        // string.
                        if (notes == "") notes = "empty";
                        // Each line appends "?item&?item?count?notes". Notes are URI-escaped, so a
                        // '?' or '&' typed into a note cannot split fields or form a false "item&"
                        // marker.
                        msg = msg + "?item&" + "?" + item + "?" + count + "?" + Uri.EscapeDataString(notes);

                        // Retrieve latest ID (which is OrdersItemsID)
                        cmd.Parameters.Clear();
                        cmd.CommandText = "SELECT last_insert_rowid()";
                        // This id links the spec rows inserted below to the item row just created.
                        long ordersItemsID = (long)cmd.ExecuteScalar();

                        // TextBlocks inside the line's WrapPanels are the chosen specs. Each Tag
                        // is stored as a SpecsID and appended to the message as one more field.
                        foreach (WrapPanel wp in FindVisualChildren<WrapPanel>(sp))
                        {
                            foreach (TextBlock _tb in FindVisualChildren<TextBlock>(wp))
                            {
                                cmd.CommandText = @"INSERT INTO [OrdersItemsSpecs] (OrdersItemsID, SpecsID) VALUES (" +
                                "@ordersItemsID, @specsID)";
                                cmd.Parameters.Clear();
                                cmd.Parameters.AddWithValue("@ordersItemsID", ordersItemsID);
                                cmd.Parameters.AddWithValue("@specsID", _tb.Tag.ToString());
                                cmd.ExecuteNonQuery();

                                // Example of one finished line in the message:
                                // "?item&?5?2?empty?3?7" means item 5, count 2, no note, specs 3
                                // and 7.
                                msg = msg + "?" + _tb.Tag.ToString();
                            }
                        }
                    }
                }

                // Save to network - broadcast message
                if (!update) ServerBroadcast("save?" + orderID + "?" + activePersonnelID + "?" + lastTable + msg);
                else ServerBroadcast("updt?" + orderID + msg);

                // After a successful save the screen switches to update mode: the order id and
                // number are shown, the save button becomes an update button, and paying and
                // printing are enabled.
                grdOrderID.Visibility = Visibility.Visible;
                grdOrderNo.Visibility = Visibility.Visible;
                btnSaveOrder.Content = Properties.Resources.update;
                btnPayOrder.IsEnabled = true;
                btnSaveAndPrintOrder.IsEnabled = true;

                // Show message
                txtMessage.Text = Properties.Resources.saved;
                grdMessage.Visibility = Visibility.Visible;
                // TimerOneSecond is started once the saved message becomes visible.
                TimerOneSecond.Start();
            }
            else
            {
                // Save to network - must have received orderID from the network beforehand
                // Save response from the server
                // response will always be received by the waiter -> check if(isConnected)
                if (isConnected)
                {
                    // Save to network - broadcast message
                    string msg = "";

                    // Update the database OrdersItems
                    foreach (StackPanel sp in FindVisualChildren<StackPanel>(pnlOrderItemsList))
                    {
                        // item info
                        string item = "";
                        string count = "";
                        string notes = "";

                        foreach (Grid grid in FindVisualChildren<Grid>(sp))
                        {
                            foreach (TextBlock tb in FindVisualChildren<TextBlock>(grid))
                            {
                                if (tb.Name == "item") item = tb.Tag.ToString();
                                if (tb.Name == "count") count = tb.Text;
                            }
                        }

                        foreach (TextBlock tb in FindVisualChildren<TextBlock>(sp))
                        {
                            if (tb.Name == "notes") notes = tb.Text;
                        }

                        // The message is built exactly as on the main terminal, but nothing is
                        // written to the database here. The main terminal does that when it
                        // receives the message.
                        if (notes == "") notes = "empty";
                        msg = msg + "?item&" + "?" + item + "?" + count + "?" + Uri.EscapeDataString(notes);

                        foreach (WrapPanel wp in FindVisualChildren<WrapPanel>(sp))
                        {
                            foreach (TextBlock _tb in FindVisualChildren<TextBlock>(wp))
                            {
                                msg = msg + "?" + _tb.Tag.ToString();
                            }
                        }
                    }

                    // Show message
                    txtMessage.Text = Properties.Resources.sent;
                    grdMessage.Visibility = Visibility.Visible;
                    // TimerOneSecond is started after the sent message is shown, as in the
                    // main-terminal path.
                    TimerOneSecond.Start();

                    // Broadcast
                    if (!update) ClientBroadcast("save?orderid?" + activePersonnelID + "?" + lastTable + msg);
                    else ClientBroadcast("updt?" + orderID + msg);

                    // Cancel
                    ReturnToTableLayout();
                }
            }
        }

        /// <summary>
        /// Applies an "updt?orderID?item&amp;?..." message by deleting the order's items and specs,
        /// then re-inserting them from the message. Messages with another first field pass through
        /// without database changes.
        /// </summary>
        private void UpdateFromNetwork(string message)
        {
            // remoteSelection:
            // 1 - don't update remote
            // 2 - update remote only
            // 3 - close with remote

            if (isMainPOS || remoteSelection == 1 || remoteSelection == 2)
            {
                // Main terminals and remoteSelection 1 or 2 write to the local database.
                // remoteSelection 3 skips this part.
                using (var cn = new SQLiteConnection(connectionString))
                {
                    SQLiteCommand cmd = new SQLiteCommand(cn);

                    cn.Open();

                    char[] delimiter = { '?' };
                    string[] fieldsInMessage = message.Split(delimiter);

                    if (fieldsInMessage[0] == "updt")
                    {
                        // Update (delete earlier and rewrite)
                        cmd.CommandText = @"SELECT * FROM [OrdersItems] WHERE OrderID=@orderID";
                        // fieldsInMessage[1] is the order id. Item groups start at index 2.
                        cmd.Parameters.AddWithValue("@orderID", fieldsInMessage[1]);

                        SQLiteDataAdapter adapter = new SQLiteDataAdapter(cmd);
                        DataTable dt = new DataTable("OrdersItems");
                        adapter.Fill(dt);

                        // As in UpdateOrder, spec rows are deleted first by the OrdersItemsIDs
                        // read above, then the item rows.
                        for (int j = 0; j < dt.Rows.Count; j++)
                        {
                            cmd.CommandText = @"DELETE FROM [OrdersItemsSpecs] WHERE OrdersItemsID=@ordersItemsID";
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@ordersItemsID", dt.Rows[j]["OrdersItemsID"].ToString());
                            cmd.ExecuteNonQuery();
                        }

                        cmd.CommandText = @"DELETE FROM [OrdersItems] WHERE OrderID=@orderID";
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@orderID", fieldsInMessage[1]);
                        cmd.ExecuteNonQuery();

                        // Example: "updt?12?item&?5?2?empty?3?7?item&?9?1?no%20ice" splits into 12
                        // fields. At i = 2 the next marker is at 8, so item 5 ×2 gets specs from
                        // indices 6–7 (3 and 7). At i = 8 no marker follows, so item 9 ×1 with
                        // note "no ice" runs to the end and has no specs.
                        for (int i = 2; i < fieldsInMessage.Length; i++)
                        {
                            if (fieldsInMessage[i] == "item&")
                            {
                                // Last item?
                                bool last = true;
                                // Each group is marker, item, count and notes, so specs begin at i
                                // + 4. The loop below moves the end to the next "item&" if there
                                // is one.
                                int nextItem = i + 4;
                                for (int j = i + 1; j < fieldsInMessage.Length; j++)
                                {
                                    if (fieldsInMessage[j] == "item&")
                                    {
                                        nextItem = j;
                                        last = false;
                                        break;
                                    }
                                }

                                string notes = "";

                                // The "empty" marker is turned back into an empty note, and any
                                // other value is URI-unescaped.
                                if (fieldsInMessage[i + 3] != "empty") notes = Uri.UnescapeDataString(fieldsInMessage[i + 3]);

                                cmd.CommandText = @"INSERT INTO [OrdersItems] (OrderID, ItemID, HowMany, Notes) VALUES (" +
                                "@orderID, @itemID, @howMany, @notes)";
                                cmd.Parameters.Clear();
                                cmd.Parameters.AddWithValue("@orderID", fieldsInMessage[1]);
                                cmd.Parameters.AddWithValue("@itemID", fieldsInMessage[i + 1]);
                                cmd.Parameters.AddWithValue("@howMany", fieldsInMessage[i + 2]);
                                cmd.Parameters.AddWithValue("@notes", notes);
                                cmd.ExecuteNonQuery();

                                // Retrieve latest ID (which is OrdersItemsID)
                                cmd.Parameters.Clear();
                                cmd.CommandText = "SELECT last_insert_rowid()";
                                long ordersItemsID = (long)cmd.ExecuteScalar();

                                int max = 0;
                                // The last group's specs run to the end of the array. Every other
                                // group's specs stop just before the next marker.
                                if (last) max = fieldsInMessage.Length; else max = nextItem;
                                for (int j = i + 4; j < max; j++)
                                {
                                    cmd.CommandText = @"INSERT INTO [OrdersItemsSpecs] (OrdersItemsID, SpecsID) VALUES (" +
                                    "@ordersItemsID, @specsID)";
                                    cmd.Parameters.Clear();
                                    cmd.Parameters.AddWithValue("@ordersItemsID", ordersItemsID);
                                    cmd.Parameters.AddWithValue("@specsID", fieldsInMessage[j]);
                                    cmd.ExecuteNonQuery();
                                }
                            }
                        }
                    }
                }

                // Sets refreshTables to true after the local database has been changed.
                refreshTables = true;
            }

            // The main terminal relays the same message unchanged so other connected terminals
            // apply it too.
            if (isMainPOS) {
                // Broadcast
                ServerBroadcast(message);
            }
        }

        /// <summary>
        /// Applies a "save?orderID?personnel?table?item&amp;?..." message as a new order. It then
        /// relays the message from the main terminal, and under remoteSelection 3 it only records
        /// the order id.
        /// </summary>
        private void SaveFromNetwork(string message)
        {
            // This is mainly executed by the waiter BEFORE isMainPOS set to true
            // This is also executed by both waiter and server AFTER    isMainPOS set to true

            // remoteSelection:
            // 1 - don't update remote
            // 2 - update remote only
            // 3 - close with remote
            string getID = "";
            // getID stays empty unless an order is inserted below.
            if (isMainPOS || remoteSelection == 1 || remoteSelection == 2)
            {
                long dt = DateTime.Now.ToFileTime();

                using (var cn = new SQLiteConnection(connectionString))
                {
                    SQLiteCommand cmd = new SQLiteCommand(cn);
                    cn.Open();
                    char[] delimiter = { '?' };
                    string[] fieldsInMessage = message.Split(delimiter);
                    if (fieldsInMessage[0] == "save")
                    {
                        // The main terminal lets the database assign a new OrderID. The incoming
                        // fields[1] is then the "orderid" placeholder and is ignored.
                        if (isMainPOS)
                        {
                            string SqlSaveOrder = "INSERT INTO [Orders] (OpenedAt, ClosedAt, OpenedBy, TableNo, Status) VALUES (" +
                            "@openedAt, 0, @openedBy, @tableNo, '1')";

                            cmd.CommandText = SqlSaveOrder;
                            cmd.Parameters.AddWithValue("@openedAt", dt);
                            cmd.Parameters.AddWithValue("@openedBy", fieldsInMessage[2]);
                            cmd.Parameters.AddWithValue("@tableNo", fieldsInMessage[3]);
                            cmd.ExecuteNonQuery();

                            cmd.Parameters.Clear();
                            cmd.CommandText = "SELECT last_insert_rowid()";
                            long orderIdentity = (long)cmd.ExecuteScalar();

                            getID = orderIdentity.ToString();
                        }
                        else
                        {
                            // Other terminals insert with the OrderID from the message, so their
                            // local copy keeps the id the main terminal assigned.
                            string SqlSaveOrder = "INSERT INTO [Orders] (OrderID, OpenedAt, ClosedAt, OpenedBy, TableNo, Status) VALUES (" +
                            "@orderID, @openedAt, 0, @openedBy, @tableNo, '1')";

                            cmd.CommandText = SqlSaveOrder;
                            cmd.Parameters.AddWithValue("@orderID", fieldsInMessage[1]);
                            cmd.Parameters.AddWithValue("@openedAt", dt);
                            cmd.Parameters.AddWithValue("@openedBy", fieldsInMessage[2]);
                            cmd.Parameters.AddWithValue("@tableNo", fieldsInMessage[3]);
                            cmd.ExecuteNonQuery();

                            getID = fieldsInMessage[1];
                        }

                        // Item groups start at index 4, after the personnel and table fields. The
                        // parsing matches UpdateFromNetwork, which starts at 2.
                        for (int i = 4; i < fieldsInMessage.Length; i++)
                        {
                            if (fieldsInMessage[i] == "item&")
                            {
                                // Last item?
                                bool last = true;
                                int nextItem = i + 4;
                                for (int j = i + 1; j < fieldsInMessage.Length; j++)
                                {
                                    if (fieldsInMessage[j] == "item&")
                                    {
                                        nextItem = j;
                                        last = false;
                                        break;
                                    }
                                }

                                string notes = "";

                                // The "empty" marker becomes an empty note, and any other value is
                                // unescaped.
                                if (fieldsInMessage[i + 3] != "empty") notes = Uri.UnescapeDataString(fieldsInMessage[i + 3]);

                                cmd.CommandText = @"INSERT INTO [OrdersItems] (OrderID, ItemID, HowMany, Notes) VALUES (" +
                                "@orderID, @itemID, @howMany, @notes)";
                                cmd.Parameters.Clear();
                                cmd.Parameters.AddWithValue("@orderID", getID);
                                cmd.Parameters.AddWithValue("@itemID", fieldsInMessage[i + 1]);
                                cmd.Parameters.AddWithValue("@howMany", fieldsInMessage[i + 2]);
                                cmd.Parameters.AddWithValue("@notes", notes);
                                cmd.ExecuteNonQuery();

                                // Retrieve latest ID (which is OrdersItemsID)
                                cmd.Parameters.Clear();
                                cmd.CommandText = "SELECT last_insert_rowid()";
                                long ordersItemsID = (long)cmd.ExecuteScalar();

                                int max = 0;
                                // Spec ids run from i + 4 up to the next "item&" marker, or to the
                                // end of the array for the last group.
                                if (last) max = fieldsInMessage.Length; else max = nextItem;
                                for (int j = i + 4; j < max; j++)
                                {
                                    cmd.CommandText = @"INSERT INTO [OrdersItemsSpecs] (OrdersItemsID, SpecsID) VALUES (" +
                                    "@ordersItemsID, @specsID)";
                                    cmd.Parameters.Clear();
                                    cmd.Parameters.AddWithValue("@ordersItemsID", ordersItemsID);
                                    cmd.Parameters.AddWithValue("@specsID", fieldsInMessage[j]);
                                    cmd.ExecuteNonQuery();
                                }
                            }
                        }
                    }
                }

                // Sets refreshTables to true after the local database has been changed.
                refreshTables = true;
            }

            // Broadcast
            // Needs the original message, hence before the remote orderID retrieval
            // The code below makes sure that all waiters which are connected (may not be connected, will
            // receive as soon as they reconnect) can update their local orders with the one
            // just sent by any waiter via the above save code.
            if (isMainPOS)
            {
                // Broadcast
                ServerBroadcast(message.Replace("orderid", getID));
            }

            // Just retrieve the last orderID from the network and that's it
            if (remoteSelection == 3)
            {
                // Under remoteSelection 3 nothing is stored. The order id comes from fields[1]
                // passed through GetOrderNo with every "#" removed, and refreshOrderScreen is set.
                char[] delimiter = { '?' };
                string[] fieldsInMessage = message.Split(delimiter);
                orderID = GetOrderNo(fieldsInMessage[1]);
                orderID = orderID.Replace("#", "");
                refreshOrderScreen = true;
            }
        }

        /// <summary>
        /// Applies a close message to an existing Orders row. Fields are: 1 order id, 2 closing
        /// user, 3 total cost, 4 escaped note or "empty", 5 status, 6 discount or "empty".
        /// </summary>
        private void CloseFromNetwork(string message)
        {
            // Only the main terminal and remoteSelection 1 or 2 write the closure locally.
            if (isMainPOS || remoteSelection == 1 || remoteSelection == 2)
            {
                using (var cn = new SQLiteConnection(connectionString))
                {
                    SQLiteCommand cmd = new SQLiteCommand(cn);

                    cn.Open();

                    // ClosedAt is the time this terminal processes the message, as a file time,
                    // not a time carried in the message.
                    long dt = DateTime.Now.ToFileTime();

                    char[] delimiter = { '?' };
                    string[] fieldsInMessage = message.Split(delimiter);

                    string notes = "";
                    if (fieldsInMessage[4] != "empty") notes = Uri.UnescapeDataString(fieldsInMessage[4]);

                    string discount = "";
                    // The "empty" discount marker is stored as an empty string, and any other
                    // value is stored as sent.
                    if (fieldsInMessage[6] != "empty") discount = fieldsInMessage[6];

                    string SqlCloseOrder = @"UPDATE [Orders] SET ClosedAt = @closedAt, ClosedBy = @closedBy, " +
                    "TotalCost = @totalCost, Notes = @notes, Status = @status, Discount = @discount WHERE OrderID = @orderID";

                    cmd.CommandText = SqlCloseOrder;
                    cmd.Parameters.AddWithValue("@closedAt", dt);
                    cmd.Parameters.AddWithValue("@closedBy", fieldsInMessage[2]);
                    cmd.Parameters.AddWithValue("@totalCost", fieldsInMessage[3]);
                    cmd.Parameters.AddWithValue("@notes", notes);
                    cmd.Parameters.AddWithValue("@status", fieldsInMessage[5]);
                    cmd.Parameters.AddWithValue("@discount", discount);
                    cmd.Parameters.AddWithValue("@orderID", fieldsInMessage[1]);
                    cmd.ExecuteNonQuery();
                }

                // Sets refreshTables to true after the local database has been changed.
                refreshTables = true;
            }

            // The main terminal relays the close unchanged to other connected terminals.
            if (isMainPOS) {
                // Broadcast
                ServerBroadcast(message);
            }
        }

        /// <summary>
        /// Opens the payment panel: dims and disables the main grid, builds a taller receipt into
        /// grdPrint and clears every payment choice.
        /// </summary>
        private void btnPayOrder_Click(object sender, RoutedEventArgs e)
        {
            grdMain.Opacity = 0.3;
            grdMain.IsEnabled = false;

            // The receipt area is set to 600 before FromListToPrint(true) runs. The close and
            // print handlers set it back to 300.
            grdPrint.Height = 600;
            FromListToPrint(true);

            // All seven radio buttons are unchecked, so the close buttons stay disabled until a
            // new choice enables them.
            radioCash.IsChecked = radioCredit.IsChecked = radioOther.IsChecked = radioNoPayment.IsChecked =
            radioByMistake.IsChecked = radioGuestLeft.IsChecked = radioNoPaymentOther.IsChecked = false;
            btnPaymentCloseOrder.IsEnabled = false;
            btnPaymentCloseAndPrintOrder.IsEnabled = false;

            // Payment notes textbox
            btnAddDiscount.IsEnabled = false;
            // The discount button is disabled and the payment note is blanked, so nothing carries
            // over from an earlier payment.
            txtPaymentNote.Text = "";

            grdPayment.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Cancels payment: hides the panel, restores the main grid and receipt height, and resets
        /// discountRatio to 0 so a discount is not carried over.
        /// </summary>
        private void btnPaymentClose_Click(object sender, RoutedEventArgs e)
        {
            grdPayment.Visibility = Visibility.Hidden;
            grdMain.Opacity = 1;
            grdMain.IsEnabled = true;

            grdPrint.Height = 300;

            // Re-set discountRatio to 0
            discountRatio = 0;
        }

        /// <summary>
        /// "No payment" needs a reason. The reason list is shown and closing stays disabled until
        /// radioNoPaymentReason_Checked runs. The discount button is hidden in this mode.
        /// </summary>
        private void radioNoPayment_Checked(object sender, RoutedEventArgs e)
        {
            grdNoPayment.Visibility = Visibility.Visible;
            btnPaymentCloseOrder.IsEnabled = false;
            btnPaymentCloseAndPrintOrder.IsEnabled = false;
            btnAddDiscount.Visibility = Visibility.Collapsed;
        }
        private void radioNoPayment_Unchecked(object sender, RoutedEventArgs e)
        {
            // Hides the reason list again when "no payment" is unchecked.
            grdNoPayment.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Cash enables both close buttons at once, and it also shows and enables the discount
        /// button.
        /// </summary>
        private void radioCash_Checked(object sender, RoutedEventArgs e)
        {
            btnPaymentCloseOrder.IsEnabled = true;
            btnPaymentCloseAndPrintOrder.IsEnabled = true;
            btnAddDiscount.IsEnabled = true;
            btnAddDiscount.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Choosing a no-payment reason is the step that allows the order to be closed.
        /// </summary>
        private void radioNoPaymentReason_Checked(object sender, RoutedEventArgs e)
        {
            btnPaymentCloseOrder.IsEnabled = true;
            btnPaymentCloseAndPrintOrder.IsEnabled = true;
        }

        /// <summary>
        /// Closes the order through CloseOrder without printing.
        /// </summary>
        private void btnPaymentCloseOrder_Click(object sender, RoutedEventArgs e)
        {
            CloseOrder();
        }
        /// <summary>
        /// Closes the order first, then prints. The receipt printed is whatever grdPrint held when
        /// this ran, which btnPayOrder_Click filled through FromListToPrint(true).
        /// </summary>
        private void btnPaymentCloseAndPrintOrder_Click(object sender, RoutedEventArgs e)
        {
            CloseOrder();
            // The height is set back to 300 because btnPayOrder_Click raised it to 600.
            grdPrint.Height = 300;

            // The content of the ScrollViewer holds the receipt to print
            foreach (ScrollViewer scroll in FindVisualChildren<ScrollViewer>(grdPrint))
            {
                // Create the print dialog object and set options
                PrintDialog printDialog = new PrintDialog();

                // Directly print the visual
                printDialog.PrintVisual((StackPanel)scroll.Content, "Receipt Printing");
            }
        }
    }
}
