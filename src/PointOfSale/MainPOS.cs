/*
 * Drives the table layout, order list, preparation screen and order-item dialog of the
 * point-of-sale window, reading and writing the SQLite database through connectionString. Clicking
 * a table repaints every table panel from the orders with Status 1, highlights the clicked table
 * and lists its orders with Status 1 as cards whose Tag carries the order's ID, opening time,
 * waiter name and waiter ID. Clicking a card copies those values into shared fields (orderID,
 * lastDateTime, lastWaiter, currentOrderWaiterID) before the order screen is shown. The
 * preparation screen groups order items by the prepID picked on the selection screen, and closing
 * a card sets that order's Status to 2. The menu dialog collects spec checkboxes and a note that
 * AddItemToOrderList turns into a new or updated row of pnlOrderItemsList, so the dialog must
 * still be open when it runs.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using System.Data.SQLite;
using System.Xml.Linq;
using System.Windows.Media;
using System.Windows.Threading;

namespace PointOfSale
{
    public partial class MainPOS : Window
    {
        private void Table_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clearing first resets every table's highlight, hides the new-order button and
            // empties the order list, so the cards and highlight built below are the only ones
            // shown; GetOrdersOnTable then repaints every table panel for open orders.
            ClearTables();
            GetOrdersOnTable();
            StackPanel s = (StackPanel)sender;
            string table = "";
            // If the panel holds several TextBlocks, each is highlighted but the last one's text
            // becomes the table number; with none, table stays empty and the query below finds no
            // rows for it.
            foreach (TextBlock txt in FindVisualChildren<TextBlock>(s))
            {
                txt.Background = Brushes.DarkGreen;
                table = txt.Text;
                lastTable = table;
            }
            btnTableLayoutNewOrder.Visibility = Visibility.Visible;

            using (SQLiteConnection connection = new SQLiteConnection(connectionString))
            {
                SQLiteCommand command = new SQLiteCommand(connection);
                connection.Open();

                // The inner join drops any order whose OpenedBy has no matching Personnel row, so
                // such orders get no card even though the table may still be painted as occupied.
                command.CommandText = "SELECT * FROM [Orders] INNER JOIN [Personnel] ON Orders.OpenedBy=Personnel.PersonnelID WHERE Orders.TableNo=@tableNo AND Orders.Status='1'";
                command.Parameters.AddWithValue("@tableNo", table);
                SQLiteDataAdapter adapter = new SQLiteDataAdapter(command);
                DataTable tableOrders = new DataTable("Orders");
                adapter.Fill(tableOrders);
                
                for (int i = 0; i < tableOrders.Rows.Count; i++)
                {
                    // Each order becomes a 5-row, 2-column grid: captions in column 0 and values
                    // in column 1, with order number on row 0 and order ID, table, waiter and
                    // opening time on rows 1 to 4.
                    Grid g = new Grid();
                    g.Margin = new Thickness(5, 20, 5, 0);
                    g.Background = Brushes.DarkBlue;
                    g.MouseDown += new MouseButtonEventHandler(TableLayoutOrderListMouseDown);

                    RowDefinition r1 = new RowDefinition();
                    RowDefinition r2 = new RowDefinition();
                    RowDefinition r3 = new RowDefinition();
                    RowDefinition r4 = new RowDefinition();
                    RowDefinition r5 = new RowDefinition();

                    ColumnDefinition c1 = new ColumnDefinition();
                    ColumnDefinition c2 = new ColumnDefinition();

                    g.RowDefinitions.Add(r1);
                    g.RowDefinitions.Add(r2);
                    g.RowDefinitions.Add(r3);
                    g.RowDefinitions.Add(r4);
                    g.RowDefinitions.Add(r5);

                    g.ColumnDefinitions.Add(c1);
                    g.ColumnDefinitions.Add(c2);

                    TextBlock txtOrderNoLabel = new TextBlock() { Text = Properties.Resources.orderNO, FontSize = 14, Foreground = Brushes.White };
                    TextBlock txtOrderIDLabel = new TextBlock() { Text = Properties.Resources.orderID, FontSize = 14, Foreground = Brushes.White };
                    txtOrderIDLabel.SetValue(Grid.RowProperty, 1);
                    TextBlock txtTableLabel = new TextBlock() { Text = Properties.Resources.table, FontSize = 14, Foreground = Brushes.White };
                    txtTableLabel.SetValue(Grid.RowProperty, 2);
                    TextBlock txtPersonnelLabel = new TextBlock() { Text = Properties.Resources.personnel, FontSize = 14, Foreground = Brushes.White };
                    txtPersonnelLabel.SetValue(Grid.RowProperty, 3);
                    TextBlock txtOpenedAtLabel = new TextBlock() { Text = Properties.Resources.openedAt, FontSize = 14, Foreground = Brushes.White };
                    txtOpenedAtLabel.SetValue(Grid.RowProperty, 4);

                    // The order number is derived from the order ID by GetOrderNo, so both are
                    // shown side by side.
                    TextBlock txtOrderNoValue = new TextBlock() { Text = GetOrderNo(tableOrders.Rows[i]["OrderID"].ToString()), FontSize = 14, Foreground = Brushes.White };
                    txtOrderNoValue.SetValue(Grid.ColumnProperty, 1);
                    TextBlock txtOrderIDValue = new TextBlock() { Text = tableOrders.Rows[i]["OrderID"].ToString(), FontSize = 14, Foreground = Brushes.White };
                    txtOrderIDValue.SetValue(Grid.RowProperty, 1);
                    txtOrderIDValue.SetValue(Grid.ColumnProperty, 1);
                    TextBlock txtTableValue = new TextBlock() { Text = tableOrders.Rows[i]["TableNo"].ToString(), FontSize = 14, Foreground = Brushes.White };
                    txtTableValue.SetValue(Grid.RowProperty, 2);
                    txtTableValue.SetValue(Grid.ColumnProperty, 1);
                    TextBlock txtPersonnelValue = new TextBlock() { Text = tableOrders.Rows[i]["Name"].ToString(), FontSize = 14, Foreground = Brushes.White };
                    txtPersonnelValue.SetValue(Grid.RowProperty, 3);
                    txtPersonnelValue.SetValue(Grid.ColumnProperty, 1);
                    // OpenedAt is stored as a Windows file time; FromFileTime turns it into local
                    // time and only the short time is shown. A non-numeric value makes
                    // Convert.ToInt64 throw.
                    TextBlock txtOpenedAtValue = new TextBlock() { Text = DateTime.FromFileTime(Convert.ToInt64(tableOrders.Rows[i]["OpenedAt"].ToString())).ToShortTimeString(), FontSize = 14, Foreground = Brushes.White };
                    txtOpenedAtValue.SetValue(Grid.RowProperty, 4);
                    txtOpenedAtValue.SetValue(Grid.ColumnProperty, 1);

                    g.Children.Add(txtOrderNoLabel);
                    g.Children.Add(txtOrderNoValue);
                    
                    g.Children.Add(txtOrderIDLabel);
                    g.Children.Add(txtTableLabel);
                    g.Children.Add(txtPersonnelLabel);
                    g.Children.Add(txtOpenedAtLabel);

                    g.Children.Add(txtOrderIDValue);
                    g.Children.Add(txtTableValue);
                    g.Children.Add(txtPersonnelValue);
                    g.Children.Add(txtOpenedAtValue);
                    

                    grdTableLayoutOrderList.Children.Add(g);
                    // The array order is a contract: TableLayoutOrderListMouseDown reads index 0
                    // as order ID, 1 as opening time, 2 as waiter name and 3 as waiter ID.
                    g.Tag = new[] { tableOrders.Rows[i]["OrderID"].ToString(), tableOrders.Rows[i]["OpenedAt"].ToString(), tableOrders.Rows[i]["Name"].ToString(), tableOrders.Rows[i]["OpenedBy"].ToString() };
                }
            }
        }

        private void ClearTables()
        {
            // Each tab's content must be a Grid, or the cast throws; only TextBlock backgrounds
            // are reset here, while panel backgrounds are left to GetOrdersOnTable.
            foreach (TabItem tabItem in this.tabTableLayout.Items)
            {
                Grid tabGrid = (Grid)tabItem.Content;

                foreach (StackPanel p in FindVisualChildren<StackPanel>(tabGrid))
                {
                    foreach (TextBlock txt in FindVisualChildren<TextBlock>(p))
                    {
                        txt.Background = Brushes.Transparent;
                    }
                }
            }
            btnTableLayoutNewOrder.Visibility = Visibility.Hidden;
            grdTableLayoutOrderList.Children.Clear();
        }

        private void GetOrdersOnTable()
        {
            using (SQLiteConnection connection = new SQLiteConnection(connectionString))
            {
                SQLiteCommand command = new SQLiteCommand(connection);
                connection.Open();
                // Loads every order with Status 1, across all tables, in one query; matching to
                // tables happens in memory below.
                command.CommandText = "SELECT * FROM [Orders] WHERE Status=1";
                SQLiteDataAdapter adapter = new SQLiteDataAdapter(command);
                DataTable table = new DataTable("Orders");
                adapter.Fill(table);

                // Every table panel is first reset to gray so that tables whose orders are no
                // longer Status 1 lose their blue colour.
                foreach (TabItem tabItem in this.tabTableLayout.Items)
                {
                    Grid tabGrid = (Grid)tabItem.Content;
                    foreach (StackPanel p in FindVisualChildren<StackPanel>(tabGrid))
                    {
                        p.Background = Brushes.DarkGray;
                    }
                }
                // A table panel turns blue when any of its TextBlocks' text equals an order's
                // TableNo; with two orders on one table the panel is simply painted blue twice.
                for (int x = 0; x < table.Rows.Count; x++)
                {
                    foreach (TabItem tabItem in this.tabTableLayout.Items)
                    {
                        Grid tabGrid = (Grid)tabItem.Content;

                        foreach (StackPanel p in FindVisualChildren<StackPanel>(tabGrid))
                        {
                            foreach (TextBlock txt in FindVisualChildren<TextBlock>(p))
                            {
                                if (table.Rows[x]["TableNo"].ToString() == txt.Text)
                                {
                                    p.Background = Brushes.DarkBlue;
                                }
                            }
                        }
                    }
                }
            }
        }

        private void TableLayoutOrderListMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The sender is a card built in Table_MouseDown, so its Tag is always the four-string
            // array read below.
            Grid g = (System.Windows.Controls.Grid)sender;
            orderID = ((string[])g.Tag)[0];
            lastDateTime = ((string[])g.Tag)[1];
            lastWaiter = ((string[])g.Tag)[2];
            currentOrderWaiterID = ((string[])g.Tag)[3];

            // The shared fields must be set before FillOrderItemsFromDB runs, since orderID is the
            // only identifier handed over for the selected order.
            FillOrderItemsFromDB();
            grdTableLayout.Visibility = Visibility.Hidden;
            grdOrderID.Visibility = Visibility.Visible;
            grdOrderNo.Visibility = Visibility.Visible;
            txtOrderID.Text = orderID;
            txtOrderNo.Text = GetOrderNo(orderID);
            btnSaveOrder.Content = Properties.Resources.update;

            // Saving, printing and paying are enabled when allowPersonnel is true, when the
            // order's waiter is the active person, or when the active person's ID is "1";
            // otherwise the buttons are left in whatever state they already had.
            if ((allowPersonnel == true || currentOrderWaiterID==activePersonnelID) || activePersonnelID=="1")
            {
                btnSaveOrder.IsEnabled = true;
                btnSaveAndPrintOrder.IsEnabled = true;
                btnPayOrder.IsEnabled = true;
            }
            
        }

        private void btnTableLayoutNewOrder_Click(object sender, RoutedEventArgs e)
        {
            grdTableLayout.Visibility = Visibility.Hidden;
            // An empty orderID marks the order as not yet saved, and the active person becomes its
            // waiter so the permission check treats them as the owner.
            orderID = "";
            currentOrderWaiterID = activePersonnelID;
            grdOrderID.Visibility = Visibility.Collapsed; //daha kaydedilmedi
            grdOrderNo.Visibility = Visibility.Collapsed; //daha kaydedilmedi
        }

        private void btnTableLayoutGotoAdmin_Click(object sender, RoutedEventArgs e)
        {
            // The admin window is shown non-modally with the registration and key values copied
            // in; disabling the button keeps this button from opening a second copy.
            DesignItem di = new DesignItem();
            di.semiRegistration = semiRegistration;
            di.fullRegistration = fullRegistration;
            di.activationKey1 = activationKey1;
            di.activationKey2 = activationKey2;
            di.activationKey3 = activationKey3;
            di.activationKey4 = activationKey4;
            di.networkKey = networkKey;
            di.Show();
            btnTableLayoutGotoAdmin.IsEnabled = false;
        }

        private void tabTableLayout_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Switching tabs drops the highlight and the order list, because the selected table
            // may lie on the tab being left.
            ClearTables();
        }

        private void OrderScreenPreparing_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The order tile moves from the preparing panel to the ready panel, and its handler is
            // swapped so the next click removes it.
            TextBlock s = (TextBlock)sender;
            // Removing before adding matters: a WPF element can have only one parent panel, so
            // adding it while still in the preparing panel would throw.
            wrapOrderScreenPreparing.Children.Remove(s);
            s.Background = Brushes.DarkGreen;
            s.Foreground = Brushes.White;
            // Unsubscribing with a new delegate works because delegates for the same method and
            // target compare equal.
            s.MouseDown -= new MouseButtonEventHandler(OrderScreenPreparing_MouseDown);
            s.MouseDown += new MouseButtonEventHandler(OrderScreenReady_MouseDown);
            wrapOrderScreenReady.Children.Add(s);
        }

        private void OrderScreenReady_MouseDown(object sender, MouseButtonEventArgs e)
        {
            TextBlock s = (TextBlock)sender;
            // A second click on a ready tile removes it from the screen; nothing is written to the
            // database here.
            wrapOrderScreenReady.Children.Remove(s);
        }

        private void txtPrepSelectOption1_MouseDown(object sender, MouseButtonEventArgs e)
        {
            grdPrepSelectScreen.Visibility = Visibility.Hidden;
            grdPreparationScreen.Visibility = Visibility.Visible;
            // prepID is compared with Items.PreparedBy in RefreshPrepScreen, so each option shows
            // only the items whose PreparedBy has that value.
            prepID = 2;
            RefreshPrepScreen();
        }

        private void txtPrepSelectOption2_MouseDown(object sender, MouseButtonEventArgs e)
        {
            grdPrepSelectScreen.Visibility = Visibility.Hidden;
            grdPreparationScreen.Visibility = Visibility.Visible;
            prepID = 3;
            RefreshPrepScreen();
        }

        private void txtPrepSelectOption3_MouseDown(object sender, MouseButtonEventArgs e)
        {
            grdPrepSelectScreen.Visibility = Visibility.Hidden;
            grdPreparationScreen.Visibility = Visibility.Visible;
            prepID = 4;
            RefreshPrepScreen();
        }

        private void RefreshPrepScreen()
        {
            // Existing cards are removed first, so every refresh rebuilds the screen from the
            // database.
            wrapPrepScreen.Children.Clear();
            using (SQLiteConnection connection = new SQLiteConnection(connectionString))
            {
                SQLiteCommand command = new SQLiteCommand(connection);
                connection.Open();

                command.CommandText = "SELECT * FROM [Orders] WHERE Status='1'";
                SQLiteDataAdapter adapter = new SQLiteDataAdapter(command);
                DataTable table = new DataTable("Orders");
                adapter.Fill(table);

                for (int i = 0; i < table.Rows.Count; i++)
                {
                    // The same command object is reused for all three queries, which is why the
                    // parameters are cleared before each new query text.
                    command.CommandText = "SELECT * FROM [OrdersItems] INNER JOIN [Items] ON OrdersItems.ItemID=Items.ItemID WHERE Items.PreparedBy=@prepID AND OrdersItems.OrderID=@orderID";
                    command.Parameters.Clear();
                    command.Parameters.AddWithValue("@prepID", prepID);
                    command.Parameters.AddWithValue("@orderID", table.Rows[i]["OrderID"].ToString());
                    SQLiteDataAdapter adapter2 = new SQLiteDataAdapter(command);
                    DataTable table2 = new DataTable("OrdersItems");
                    adapter2.Fill(table2);
                    // The card is added to the screen only when its first matching item is met, so
                    // orders with no item for this prepID get no card at all.
                    bool first = false;
                    StackPanel sPanel = new StackPanel() { Margin = new Thickness(10, 10, 10, 10), Width = 300, Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFECEFF1"), Tag = table.Rows[i]["OrderID"].ToString() };

                    for (int j = 0; j < table2.Rows.Count; j++)
                    {
                        if (first == false)
                        {
                            wrapPrepScreen.Children.Add(sPanel);
                            // The close button carries the order ID in its Tag, which
                            // PrepScreenOrderClose matches against the card's Tag.
                            Button btnClose = new Button() { Content = "X", Width = 50, Height = 30, Foreground = Brushes.White, Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFB71C1C"), HorizontalAlignment = HorizontalAlignment.Right, Tag = table.Rows[i]["OrderID"].ToString() };
                            btnClose.Click += new RoutedEventHandler(PrepScreenOrderClose);
                            sPanel.Children.Add(btnClose);
                            TextBlock txtOrderID = new TextBlock() { FontSize = 20, TextAlignment = TextAlignment.Center, Text = GetOrderNo(table.Rows[i]["OrderID"].ToString()) };
                            sPanel.Children.Add(txtOrderID);
                            TextBlock txtTime = new TextBlock() { FontSize = 20, TextAlignment = TextAlignment.Center, Text = DateTime.FromFileTime(Convert.ToInt64(table.Rows[i]["OpenedAt"].ToString())).ToShortTimeString() };
                            sPanel.Children.Add(txtTime);
                            first = true;
                        }
                        // Each item line reads "HowMany x ItemName", followed by its specs and its
                        // note, indented with leading spaces. For example, an order with two
                        // matching items, where the first has one spec and a note, yields seven
                        // children: button, order number, time, item, spec, note, item.
                        TextBlock txtItem = new TextBlock() { FontSize = 20, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(5, 0, 0, 0), Text = table2.Rows[j]["HowMany"].ToString() + " x " + table2.Rows[j]["ItemName"].ToString() };
                        sPanel.Children.Add(txtItem);
                        command.CommandText = "SELECT * FROM [OrdersItemsSpecs] INNER JOIN [Specs] ON OrdersItemsSpecs.SpecsID=Specs.SpecsID WHERE OrdersItemsSpecs.OrdersItemsID=@ordersItemsID";
                        command.Parameters.Clear();
                        command.Parameters.AddWithValue("@ordersItemsID", table2.Rows[j]["OrdersItemsID"].ToString());
                        SQLiteDataAdapter adapter3 = new SQLiteDataAdapter(command);
                        DataTable table3 = new DataTable("OrdersItemsSpecs");
                        adapter3.Fill(table3);

                        for (int k = 0; k < table3.Rows.Count; k++)
                        {
                            TextBlock txtSpec = new TextBlock() { FontSize = 20, FontStyle = FontStyles.Italic, Text = "       " + table3.Rows[k]["Spec"].ToString() };
                            sPanel.Children.Add(txtSpec);
                        }
                        // A note line is added only when the Notes column is non-empty.
                        if (table2.Rows[j]["Notes"].ToString() != "")
                        {
                            TextBlock txtNote = new TextBlock() { FontSize = 20, FontStyle = FontStyles.Italic, TextWrapping = TextWrapping.Wrap, Text = "       " + table2.Rows[j]["Notes"].ToString() };
                            sPanel.Children.Add(txtNote);
                        }

                    }
                }
            }
            // The no-order label shows only when no card was added, that is when no order with
            // Status 1 has an item for this prepID.
            if (wrapPrepScreen.Children.Count > 0) lblPrepScreenNoOrder.Visibility = Visibility.Hidden;
            else lblPrepScreenNoOrder.Visibility = Visibility.Visible;
        }

        private void PrepScreenOrderClose(object sender, RoutedEventArgs e)
        {
            Button b = (Button)sender;

            foreach (StackPanel p in FindVisualChildren<StackPanel>(wrapPrepScreen))
            {
                // Cards are found by comparing their Tag, the order ID, with the button's Tag; the
                // matching card is removed from the screen before the order's Status is set to 2.
                if (p.Tag.ToString() == b.Tag.ToString())
                {
                    wrapPrepScreen.Children.Remove(p);

                    using (SQLiteConnection connection = new SQLiteConnection(connectionString))
                    {
                        SQLiteCommand command = new SQLiteCommand(connection);
                        connection.Open();

                        string sql = "UPDATE [Orders] SET Status = '2' WHERE OrderID = @orderID";
                        command.CommandText = sql;
                        command.Parameters.AddWithValue("@orderID", b.Tag.ToString());
                        command.ExecuteNonQuery();

                        // The message overlay is shown and TimerOneSecond is started, which is
                        // expected to hide it again.
                        txtMessage.Text = Properties.Resources.removed;
                        grdMessage.Visibility = Visibility.Visible;
                        TimerOneSecond.Start();
                    }
                }
            }
        }

        private void btnMainReturnToTableLayout_Click(object sender, RoutedEventArgs e)
        {
            ReturnToTableLayout();
        }

        private void ReturnToTableLayout()
        {
            // Resets the table highlight and order list, clears the menu, closes any open dialog
            // and shows the table layout again.
            ClearTables();
            ClearMenu();
            CloseMenuDialog();
            grdTableLayout.Visibility = Visibility.Visible;
        }

        private void btnOrderDialogClose_Click(object sender, RoutedEventArgs e)
        {
            CloseMenuDialog();
        }

        /// <summary>
        /// Besides hiding the dialog and re-enabling the dimmed main grid, this clears the spec
        /// checkboxes and note and resets updateOrderItem, so the next Add creates a new row unless
        /// edit mode is set again.
        /// </summary>
        private void CloseMenuDialog()
        {
            grdMenuDialog.Visibility = Visibility.Hidden;
            grdMain.Opacity = 1;
            grdMain.IsEnabled = true;
            pnlOrderSpecs.Children.Clear();
            this.txtOrderDialogNote.Text = "";
            this.updateOrderItem = false;
        }

        /// <summary>
        /// Always opens in add mode: the delete button is hidden and the Add button reads Add, so
        /// callers that open it for editing must change these afterwards.
        /// </summary>
        private void OpenMenuDialog()
        {
            grdMenuDialog.Visibility = Visibility.Visible;
            grdMain.Opacity = 0.3;
            grdMain.IsEnabled = false;
            btnOrderDialogDelete.Visibility = Visibility.Hidden;
            btnOrderDialogAdd.Content = Properties.Resources.add;
        }

        private void btnOrderDialogAdd_Click(object sender, RoutedEventArgs e)
        {
            // AddItemToOrderList has to run before CloseMenuDialog, because it reads the checked
            // specs, the note and updateOrderItem that closing the dialog clears.
            AddItemToOrderList();
            CloseMenuDialog();
            btnSaveOrder.IsEnabled = true;
        }

        /// <summary>
        /// Appends one checkbox per spec of item id whose ItemsSpecs.Status is not Deleted; nothing
        /// is cleared here, so pnlOrderSpecs relies on CloseMenuDialog to empty it.
        /// </summary>
        private void GetSpecsFromDB(string id)
        {
            using (SQLiteConnection connection = new SQLiteConnection(connectionString))
            {
                SQLiteCommand command = new SQLiteCommand(connection);
                connection.Open();
                command.CommandText = "SELECT * FROM [ItemsSpecs] INNER JOIN [Specs] ON ItemsSpecs.SpecsID=Specs.SpecsID WHERE ItemsID=@id AND NOT ItemsSpecs.Status='Deleted'";
                command.Parameters.AddWithValue("@id", id);
                SQLiteDataAdapter adapter = new SQLiteDataAdapter(command);
                DataTable table = new DataTable("ItemsSpecs");
                adapter.Fill(table);

                for (int i = 0; i < table.Rows.Count; i++)
                {
                    CheckBox c = new CheckBox()
                    {
                        Content = table.Rows[i]["Spec"].ToString(),
                        Tag = table.Rows[i]["SpecsID"].ToString(),
                        Foreground = Brushes.White,
                        Margin = new Thickness(20, 10, 0, 0)
                    };
                    // A LayoutTransform, unlike a render transform, makes the panel lay out the
                    // checkbox at twice its size so the enlarged boxes don't overlap.
                    c.LayoutTransform = new ScaleTransform(2, 2);
                    pnlOrderSpecs.Children.Add(c);
                }
            }
        }

        private void AddItemToOrderList()
        {
            // updateOrderItem selects between appending a new row and rewriting the row in
            // stackPanelFromList chosen for editing.
            if (updateOrderItem == false)
            {
                // Each row is a StackPanel holding a 3-column grid (item, count, unit), a
                // WrapPanel of specs and a notes line, which is the layout the edit branch
                // searches.
                StackPanel s = new StackPanel() { MinHeight = 50, Margin = new Thickness(10, 10, 10, 0), Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFECEFF1") };
                s.MouseDown += new MouseButtonEventHandler(OrderItemStackPanel_MouseDown);
                this.pnlOrderItemsList.Children.Add(s);
                Grid g = new Grid();
                ColumnDefinition c0 = new ColumnDefinition();
                ColumnDefinition c1 = new ColumnDefinition();
                ColumnDefinition c2 = new ColumnDefinition();
                // The first column takes three star shares and the other two one each, so a
                // 500-pixel row gives 300, 100 and 100 pixels.
                c0.Width = new GridLength(3, GridUnitType.Star);
                g.ColumnDefinitions.Add(c0);
                g.ColumnDefinitions.Add(c1);
                g.ColumnDefinitions.Add(c2);
                s.Children.Add(g);

                TextBlock txtLeft = new TextBlock() { Margin = new Thickness(5, 0, 0, 0), TextWrapping = TextWrapping.Wrap, FontSize = 20 };
                TextBlock txtRight = new TextBlock() { Margin = new Thickness(0, 0, 5, 0), TextAlignment = TextAlignment.Right, FontSize = 20 };
                TextBlock txtUnit = new TextBlock() { Margin = new Thickness(0, 0, 5, 0), TextAlignment = TextAlignment.Left, FontSize = 20 };
                txtRight.SetValue(Grid.ColumnProperty, 1);
                txtUnit.SetValue(Grid.ColumnProperty, 2);
                g.Children.Add(txtLeft);
                g.Children.Add(txtRight);
                g.Children.Add(txtUnit);

                WrapPanel w = new WrapPanel();
                s.Children.Add(w);
                TextBlock txtNotes = new TextBlock() { Margin = new Thickness(5, 0, 5, 0), TextWrapping = TextWrapping.Wrap };
                s.Children.Add(txtNotes);
                // Only checked specs are copied, each as a label keeping the spec text and its
                // SpecsID in Tag.
                foreach (CheckBox c in FindVisualChildren<CheckBox>(pnlOrderSpecs))
                {
                    if (c.IsChecked == true)
                    {
                        TextBlock t = new TextBlock() { Margin = new Thickness(5, 0, 10, 0) };
                        t.Text = c.Content.ToString();
                        t.Tag = c.Tag.ToString();
                        w.Children.Add(t);
                    }
                }
                txtLeft.Text = this.txtOrderDialogItem.Text;
                txtLeft.Tag = this.txtOrderDialogItem.Tag;
                // These Names are what the edit branch looks for to find the count and notes
                // TextBlocks inside a row.
                txtLeft.Name = "item";
                txtRight.Text = this.txtOrderDialogDefaultValue.Text;
                txtRight.Name = "count";
                // The count cell carries the item's default value, increment, price, unit and VAT
                // in this fixed order for later use with the count.
                txtRight.Tag = new[] { unitDefaultValue, unitIncrementValue, unitPrice, itemUnit, unitVAT };
                txtUnit.Text = itemUnit;
                txtNotes.Text = this.txtOrderDialogNote.Text;
                txtNotes.Name = "notes";
            }
            else
            {
                // In edit mode only the count, the notes and the spec list are rewritten; the item
                // name and the unit data in the count's Tag stay as first added.
                foreach (Grid g in FindVisualChildren<Grid>(this.stackPanelFromList))
                {
                    foreach (TextBlock txt in FindVisualChildren<TextBlock>(g))
                    {
                        if (txt.Name == "count")
                        {
                            txt.Text = txtOrderDialogDefaultValue.Text;
                        }
                    }
                }
                foreach (TextBlock txt in FindVisualChildren<TextBlock>(this.stackPanelFromList))
                {
                    if (txt.Name == "notes") txt.Text = txtOrderDialogNote.Text;
                }

                // The spec list is cleared and rebuilt from the checked boxes, so unticked specs
                // disappear and newly ticked ones appear.
                foreach (WrapPanel w in FindVisualChildren<WrapPanel>(this.stackPanelFromList))
                {
                    w.Children.Clear();
                    foreach (CheckBox c in FindVisualChildren<CheckBox>(pnlOrderSpecs))
                    {
                        if (c.IsChecked == true)
                        {
                            TextBlock t = new TextBlock() { Margin = new Thickness(5, 0, 10, 0) };
                            t.Text = c.Content.ToString();
                            t.Tag = c.Tag.ToString();
                            w.Children.Add(t);
                        }
                    }
                }
            }
        }
    }
}
