/*
 * Manages the order-item list in the point-of-sale window. FillOrderItemsFromDB reads the current
 * order's items and specs from SQLite and builds one StackPanel per item, keeping the item ID,
 * quantity settings, cost, unit and VAT in named TextBlocks and their Tags. Clicking a row runs
 * OrderItemStackPanel_MouseDown, which reads those values back into the order dialog and remembers
 * the row in stackPanelFromList. The dialog's increase, decrease and delete handlers then act on
 * that remembered row and on unitDefaultValue and unitIncrementValue. MakeArrangementForPrice
 * formats amounts with the decimalKey separator and exactly two decimals.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.IO.Ports;
using System.Linq;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace PointOfSale
{
    /// <summary>
    /// Interaction logic for MainPOS.xaml
    /// </summary>
    public partial class MainPOS : Window
    {
        private void OrderItemStackPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A row opens only if allowPersonnel is set, the active person is the order's waiter,
            // or activePersonnelID is "1".
            if ((allowPersonnel || currentOrderWaiterID == activePersonnelID) || activePersonnelID=="1")
            {
                // The clicked row is kept so that delete and edit later act on this same panel.
                stackPanelFromList = (StackPanel)sender;

                string itemID = "";

                foreach (var grid in FindVisualChildren<Grid>(stackPanelFromList))
                {
                    foreach (var txt in FindVisualChildren<TextBlock>(grid))
                    {

                        if (txt.Name == "item")
                        {
                            txtOrderDialogItem.Text = txt.Text;
                            // The item TextBlock's Tag holds the ItemID string. GetSpecsFromDB is
                            // called here, before the loop below that ticks check boxes in
                            // pnlOrderSpecs.
                            GetSpecsFromDB(txt.Tag.ToString());
                            itemID = txt.Tag.ToString();
                        }

                        if (txt.Name == "count")
                        {
                            txtOrderDialogDefaultValue.Text = txt.Text;
                            // The count Tag is the five-element array built in
                            // FillOrderItemsFromDB: index 0 is DefaultValue and index 1 is
                            // UnitIncrement.
                            unitDefaultValue = ((string[])txt.Tag)[0];
                            unitIncrementValue = ((string[])txt.Tag)[1];

                        }

                    }
                }

                // This enumerates every TextBlock in the row, including the item, count, unit and
                // spec ones. Each pass overwrites the note, so only the last TextBlock yielded
                // remains.
                foreach (var txt in FindVisualChildren<TextBlock>(stackPanelFromList))
                {
                    txtOrderDialogNote.Text = txt.Text;
                }

                foreach (var wrapPanel in FindVisualChildren<WrapPanel>(stackPanelFromList))
                {
                    foreach (var txt in FindVisualChildren<TextBlock>(wrapPanel))
                    {

                        // A check box is ticked when its content equals a spec's text. Check boxes
                        // that don't match are left in whatever state they already had.
                        foreach (var checkBox in FindVisualChildren<CheckBox>(pnlOrderSpecs))
                        {
                            if (txt.Text == checkBox.Content.ToString()) checkBox.IsChecked = true;
                        }
                    }
                }

                // ADD IMAGE
                string localPath = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "img\\" + itemID+".png");
                // The picture is looked up as img\<itemID>.png under the application base
                // directory. OnLoad reads the file fully at EndInit, and IgnoreImageCache makes a
                // replaced file show its new contents. If any step throws, the catch shows the
                // relative "Images/Main Menu.png" instead.
                try
                {
                    Uri url = new Uri(localPath, UriKind.Absolute);
                    var image = new BitmapImage();
                    image.BeginInit();
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                    image.UriSource = url;
                    image.EndInit();
                    imgOrderDialogImage.Source = image;
                }
                catch
                {
                    var image2 = new BitmapImage();
                    image2.BeginInit();
                    image2.UriSource = new Uri(@"Images/Main Menu.png", UriKind.Relative);
                    image2.EndInit();
                    imgOrderDialogImage.Source = image2;
                }

                // The flag marks the dialog as editing an existing row. It also shows the delete
                // button and relabels the add button with the edit resource.
                updateOrderItem = true;
                OpenMenuDialog();
                btnOrderDialogDelete.Visibility = Visibility.Visible;
                btnOrderDialogAdd.Content = PointOfSale.Properties.Resources.edit;
            }

        }

        

        private void btnOrderDialogDelete_Click(object sender, RoutedEventArgs e)
        {
            // After the remembered row is removed, an empty list disables the save, save-and-print
            // and pay buttons.
            pnlOrderItemsList.Children.Remove(stackPanelFromList);
            CloseMenuDialog();
            if (pnlOrderItemsList.Children.Count < 1)
            {
                btnSaveOrder.IsEnabled = false;
                btnSaveAndPrintOrder.IsEnabled = false;
                btnPayOrder.IsEnabled = false;
            }
        }

        private void btnOrderDialogDecrease_Click(object sender, RoutedEventArgs e)
        {
            // Decreasing stops once the text equals unitDefaultValue, as a string comparison. With
            // default 1 and increment 1, the value goes 3 → 2 → 1 and then stays at 1. Text that
            // is not an integer makes Convert.ToInt32 throw.
            if (txtOrderDialogDefaultValue.Text != unitDefaultValue) txtOrderDialogDefaultValue.Text = (Convert.ToInt32(txtOrderDialogDefaultValue.Text) - Convert.ToInt32(unitIncrementValue)).ToString();
        }

        private void txtOrderDialogIncrease_Click(object sender, RoutedEventArgs e)
        {
            // There is no upper limit, and each click adds unitIncrementValue.
            txtOrderDialogDefaultValue.Text = (Convert.ToInt32(txtOrderDialogDefaultValue.Text) + Convert.ToInt32(unitIncrementValue)).ToString();
        }

        private void FillOrderItemsFromDB()
        {
            // Loads the OrdersItems rows joined to Items for orderID, with null sent as an empty
            // string. Each row is appended to pnlOrderItemsList, and existing children are not
            // removed here.
            using (SQLiteConnection conn = new SQLiteConnection(connectionString))
            {
                SQLiteCommand cmd = new SQLiteCommand(conn);
                conn.Open();

                cmd.CommandText = "SELECT * FROM [OrdersItems] INNER JOIN [Items] ON OrdersItems.ItemID=Items.ItemID WHERE OrdersItems.OrderID=@orderID";
                cmd.Parameters.AddWithValue("@orderID", orderID ?? "");

                SQLiteDataAdapter da = new SQLiteDataAdapter(cmd);

                DataTable dt = new DataTable("OrdersItems");
                da.Fill(dt);

                for (var i = 0; i < dt.Rows.Count; i++)
                {

                    StackPanel oitem = new StackPanel()
                    {
                        MinHeight = 50,
                        Margin = new Thickness(10, 10, 10, 0),
                        Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFECEFF1")
                    };// CREATE ITEM //
               
                    // Every built row gets the MouseDown handler, so any loaded item can be
                    // reopened in the dialog.
                    oitem.MouseDown += OrderItemStackPanel_MouseDown;
                    pnlOrderItemsList.Children.Add(oitem);
                    Grid grid = new Grid();
                    ColumnDefinition colDef1 = new ColumnDefinition();
                    ColumnDefinition colDef2 = new ColumnDefinition();
                    ColumnDefinition colDef3 = new ColumnDefinition();
                    // The name column is three stars wide, and the count and unit columns take one
                    // star each.
                    colDef1.Width = new GridLength(3, GridUnitType.Star);
                    grid.ColumnDefinitions.Add(colDef1);
                    grid.ColumnDefinitions.Add(colDef2);
                    grid.ColumnDefinitions.Add(colDef3);
                    oitem.Children.Add(grid);

                    TextBlock TxtBlockItem = new TextBlock()
                    {
                        Margin = new Thickness(5, 0, 0, 0),
                        TextWrapping = TextWrapping.Wrap,
                        FontSize = 20,
                    };
                    TextBlock TxtBlockCount = new TextBlock()
                    {
                        Margin = new Thickness(0, 0, 5, 0),
                        TextAlignment = TextAlignment.Right,
                        FontSize = 20,
                    };
                    TextBlock TxtBlockUnit = new TextBlock()
                    {
                        Margin = new Thickness(0, 0, 5, 0),
                        TextAlignment = TextAlignment.Left,
                        FontSize = 20,
                    };

                    TxtBlockCount.SetValue(Grid.ColumnProperty, 1);
                    TxtBlockUnit.SetValue(Grid.ColumnProperty, 2);

                    grid.Children.Add(TxtBlockItem);
                    grid.Children.Add(TxtBlockCount);
                    grid.Children.Add(TxtBlockUnit);

                    WrapPanel wrappanel = new WrapPanel();


                    oitem.Children.Add(wrappanel);

                    TextBlock notesTextBlock = new TextBlock()
                    {
                        Margin = new Thickness(5, 0, 5, 0),
                        TextWrapping = TextWrapping.Wrap,
                    };
                    oitem.Children.Add(notesTextBlock);

                    // The same command and open connection are reused for each item's specs.
                    // Clearing the parameters first stops @orderID from staying attached.
                    cmd.CommandText = "SELECT * FROM [OrdersItemsSpecs] INNER JOIN [Specs] ON OrdersItemsSpecs.SpecsID=Specs.SpecsID WHERE OrdersItemsSpecs.OrdersItemsID=@ordersItemsID";
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@ordersItemsID", dt.Rows[i]["OrdersItemsID"].ToString());

                    SQLiteDataAdapter da2 = new SQLiteDataAdapter(cmd);

                    DataTable dt2 = new DataTable("OrdersItemsSpecs");
                    da2.Fill(dt2);

                    for (var a = 0; a < dt2.Rows.Count; a++)
                    {

                        TextBlock specsTextBlock = new TextBlock()
                        {
                            Margin = new Thickness(5, 0, 10, 0)
                        };
                        specsTextBlock.Text = dt2.Rows[a]["Spec"].ToString();
                        // Each spec TextBlock shows the spec text and keeps SpecsID in its Tag.
                        // The click handler matches check boxes by the text only.
                        specsTextBlock.Tag = dt2.Rows[a]["SpecsID"].ToString();
                        wrappanel.Children.Add(specsTextBlock);
                    }


                    TxtBlockItem.Text = dt.Rows[i]["ItemName"].ToString();
                    TxtBlockItem.Tag = dt.Rows[i]["ItemID"].ToString();
                    // The names "item", "count" and "notes" are what the click handler searches
                    // for when reading a row back.
                    TxtBlockItem.Name = "item";
                    TxtBlockCount.Text = dt.Rows[i]["HowMany"].ToString();
                    TxtBlockCount.Name = "count";
                    // The Tag layout is [0] DefaultValue, [1] UnitIncrement, [2] Cost, [3] Unit
                    // and [4] Vat.
                    string[] tags = new string[5];
                    tags[0] = dt.Rows[i]["DefaultValue"].ToString();
                    tags[1] = dt.Rows[i]["UnitIncrement"].ToString();
                    var cost = dt.Rows[i]["Cost"].ToString();

                    // The cost is stored with the decimalKey separator, so "12.5" becomes "12,5"
                    // when decimalKey is ",".
                    if (decimalKey == ",") cost = cost.Replace('.', ',');
                    else cost = cost.Replace(',', '.');

                    tags[2] = cost;
                    tags[3] = dt.Rows[i]["Unit"].ToString();
                    tags[4] = dt.Rows[i]["Vat"].ToString();
                    TxtBlockCount.Tag = tags;
                    TxtBlockUnit.Text = dt.Rows[i]["Unit"].ToString();
                    notesTextBlock.Text = dt.Rows[i]["Notes"].ToString();
                    notesTextBlock.Name = "notes";


                }
            }
        }

        private void btnSaveOrder_Click(object sender, RoutedEventArgs e)
        {
            // An empty orderID means a new order, which is saved and then followed by a reload of
            // the table's orders. Any other value, null included, takes the update branch.
            if (orderID == "")
            {
                SaveOrder(false);
                GetOrdersOnTable();
            }
            else
            {
                UpdateOrder();
            }
        }



        string MakeArrangementForPrice(double incoming)
        {
           

            // Rounds half away from zero to two places, so 2.345 becomes 2.35. The separator is
            // then swapped to decimalKey.
            string output = Math.Round(incoming, 2, MidpointRounding.AwayFromZero).ToString();



            if (decimalKey == ",") output = output.Replace('.', ',');
            else output = output.Replace(',', '.');


            if (output.Contains(decimalKey))
            {
                // This counts the digits after the separator. For "12,345" the result is 6 - 2 - 1
                // = 3, and the Substring keeps 5 characters, giving "12,34".
                int indexOfDec = output.Length - output.IndexOf(decimalKey) - 1;

                if (indexOfDec > 2) output = output.Substring(0, output.Length - indexOfDec + 2);
                // With one decimal, "3,5" is padded to "3,50". A separator in last position gets
                // "00" appended.
                if (indexOfDec == 1) output = output + "0";
                if (indexOfDec == 0) output = output + "00";
            }
            else
            {
                // A whole number such as 4 becomes "4,00" when decimalKey is ",".
                output = output + decimalKey + "00";
            }

            return output;
        }
    }
}
