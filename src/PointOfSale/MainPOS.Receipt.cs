/*
 * Builds a printable receipt out of the current order and prints it. FromListToPrint rebuilds
 * grdPrint from scratch on each call. It adds the logo and header, then one row per order line
 * read from the visual tree of pnlOrderItemsList, then VAT, total and optional discount rows, and
 * the footer. Totals are summed as doubles while the rows are built. The final formatted total is
 * left in LastFullTotal for other code to read. The print button rebuilds the receipt without
 * discount and sends the inner StackPanel to a PrintDialog. The receipt strings, width, logo and
 * currency used here are the fields that LoadDB fills, so LoadDB must have run first.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Globalization;

namespace PointOfSale
{
    public partial class MainPOS : Window
    {
        /// <summary>
        /// Discount rows are drawn only when isDiscount is true and discountRatio is non-zero.
        /// Otherwise the receipt ends with the plain total.
        /// </summary>
        private void FromListToPrint(bool isDiscount)
        {
            // Clearing first lets repeated calls replace the previous receipt instead of stacking
            // a second one under it.
            grdPrint.Children.Clear();
            grdPrint.Width = CmToPx(Convert.ToDouble(cboxReceiptWidth, CultureInfo.InvariantCulture) / 10 + 0.45);
            // The ScrollViewer is the only direct child of grdPrint. btnPrintReceipt_Click finds
            // it and prints its StackPanel content.
            ScrollViewer sw = new ScrollViewer(); grdPrint.Children.Add(sw);
            StackPanel spPrint = new StackPanel() { Margin = new Thickness(7, 0, 7, 0) }; sw.Content = spPrint;
            // Reuses the image source that LoadDB assigns to imgPrint from imgc/logo.png. If that
            // file was absent, the receipt shows whatever imgPrint already held.
            Image imgL1 = new Image() { Width = 62, Height = 53, Margin = new Thickness(0, 15, 0, 0), Source = imgPrint.Source }; spPrint.Children.Add(imgL1);
            TextBlock tbBR1 = new TextBlock() { FontSize = 18, TextAlignment = TextAlignment.Center, Text = txtReceiptCompany };
            TextBlock tbBR2 = new TextBlock() { TextWrapping = TextWrapping.Wrap, TextAlignment = TextAlignment.Center, Text = txtReceiptAdress };
            spPrint.Children.Add(tbBR1); spPrint.Children.Add(tbBR2);
            Line line0 = new Line() { Stretch = Stretch.Fill, Stroke = Brushes.Black, X2 = 1, Margin = new Thickness(0, 0, 0, 5) }; spPrint.Children.Add(line0);
            // Header block has five rows of caption and value pairs: captions go in column 0, the
            // matching values in column 1, on the same row index.
            Grid grdPnl1 = new Grid();
            RowDefinition grdPnl1RDef1 = new RowDefinition();
            RowDefinition grdPnl1RDef2 = new RowDefinition();
            RowDefinition grdPnl1RDef3 = new RowDefinition();
            RowDefinition grdPnl1RDef4 = new RowDefinition();
            RowDefinition grdPnl1RDef5 = new RowDefinition();
            ColumnDefinition grdPnl1CDef1 = new ColumnDefinition();
            ColumnDefinition grdPnl1CDef2 = new ColumnDefinition();
            grdPnl1.RowDefinitions.Add(grdPnl1RDef1);
            grdPnl1.RowDefinitions.Add(grdPnl1RDef2);
            grdPnl1.RowDefinitions.Add(grdPnl1RDef3);
            grdPnl1.RowDefinitions.Add(grdPnl1RDef4);
            grdPnl1.RowDefinitions.Add(grdPnl1RDef5);
            grdPnl1.ColumnDefinitions.Add(grdPnl1CDef1);
            grdPnl1.ColumnDefinitions.Add(grdPnl1CDef2);
            spPrint.Children.Add(grdPnl1);
            TextBlock tb11 = new TextBlock()
            {
                Text = txtReceiptOrderNo
            };
            TextBlock tb12 = new TextBlock() { Text = txtReceiptReceipt };
            tb12.SetValue(Grid.RowProperty, 1);
            TextBlock tb13 = new TextBlock() { Text = txtReceiptDate }; tb13.SetValue(Grid.RowProperty, 2);
            TextBlock tb14 = new TextBlock() { Text = txtReceiptWaiter }; tb14.SetValue(Grid.RowProperty, 3);
            TextBlock tb15 = new TextBlock() { Text = txtReceiptTable }; tb15.SetValue(Grid.RowProperty, 4);
            // The order number comes from GetOrderNo for the current orderID. The next row prints
            // the raw orderID itself.
            TextBlock tb21 = new TextBlock() { Text = GetOrderNo(orderID) }; tb21.SetValue(Grid.RowProperty, 0); tb21.SetValue(Grid.ColumnProperty, 1);
            TextBlock tb22 = new TextBlock() { Text = orderID }; tb22.SetValue(Grid.RowProperty, 1); tb22.SetValue(Grid.ColumnProperty, 1);
            // lastDateTime holds a Windows file-time tick count as a string. It is turned into a
            // local DateTime and printed in the current culture's default format.
            TextBlock tb23 = new TextBlock() { Text = DateTime.FromFileTime(Convert.ToInt64(lastDateTime)).ToString()}; tb23.SetValue(Grid.RowProperty, 2); tb23.SetValue(Grid.ColumnProperty, 1);
            TextBlock tb24 = new TextBlock() { Text = lastWaiter }; tb24.SetValue(Grid.RowProperty, 3); tb24.SetValue(Grid.ColumnProperty, 1);
            TextBlock tb25 = new TextBlock() { Text = lastTable }; tb25.SetValue(Grid.RowProperty, 4); tb25.SetValue(Grid.ColumnProperty, 1);
            grdPnl1.Children.Add(tb11);
            grdPnl1.Children.Add(tb12);
            grdPnl1.Children.Add(tb13);
            grdPnl1.Children.Add(tb14);
            grdPnl1.Children.Add(tb15);
            grdPnl1.Children.Add(tb21);
            grdPnl1.Children.Add(tb22);
            grdPnl1.Children.Add(tb23);
            grdPnl1.Children.Add(tb24);
            grdPnl1.Children.Add(tb25);
            Line line1 = new Line() { Stretch = Stretch.Fill, Stroke = Brushes.Black, X2 = 1, Margin = new Thickness(0, 5, 0, 5) }; spPrint.Children.Add(line1);
            // The column layout is 3*, 1*, 2*, 2*, since the second column keeps the default
            // one-star width. Each item row below repeats this layout so the item, quantity, price
            // and subtotal values line up under these headings.
            Grid grdPnl2 = new Grid();
            ColumnDefinition grdPnl2CDef1 = new ColumnDefinition();
            ColumnDefinition grdPnl2CDef2 = new ColumnDefinition();
            ColumnDefinition grdPnl2CDef3 = new ColumnDefinition();
            ColumnDefinition grdPnl2CDef4 = new ColumnDefinition();
            grdPnl2CDef1.Width = new GridLength(3, GridUnitType.Star);
            grdPnl2CDef3.Width = new GridLength(2, GridUnitType.Star);
            grdPnl2CDef4.Width = new GridLength(2, GridUnitType.Star);
            grdPnl2.ColumnDefinitions.Add(grdPnl2CDef1);
            grdPnl2.ColumnDefinitions.Add(grdPnl2CDef2);
            grdPnl2.ColumnDefinitions.Add(grdPnl2CDef3);
            grdPnl2.ColumnDefinitions.Add(grdPnl2CDef4);
            spPrint.Children.Add(grdPnl2);
            TextBlock TB1 = new TextBlock()
            {
                Text = txtReceiptItem,
                TextWrapping = TextWrapping.Wrap
            };
            TextBlock TB2 = new TextBlock()
            {
                Text = txtReceiptQty,
                TextAlignment = TextAlignment.Center
            }; TB2.SetValue(Grid.ColumnProperty, 1);
            TextBlock TB3 = new TextBlock() { Text = txtReceiptPrice, TextAlignment = TextAlignment.Right }; TB3.SetValue(Grid.ColumnProperty, 2);
            TextBlock TB4 = new TextBlock() { Text = txtReceiptSubTotal, TextAlignment = TextAlignment.Right }; TB4.SetValue(Grid.ColumnProperty, 3);
            grdPnl2.Children.Add(TB1);
            grdPnl2.Children.Add(TB2);
            grdPnl2.Children.Add(TB3);
            grdPnl2.Children.Add(TB4);
            Line line2 = new Line() { Stretch = Stretch.Fill, Stroke = Brushes.Black, X2 = 1, Margin = new Thickness(0, 5, 0, 5) }; spPrint.Children.Add(line2);
            //List items
            double FullTotal = 0, FullVAT = 0;
            // Each StackPanel found under pnlOrderItemsList becomes one receipt row. Its values
            // are taken from TextBlocks named "item" and "count" inside its grids.
            foreach (StackPanel stackpanel in FindVisualChildren<StackPanel>(pnlOrderItemsList))
            {
                Grid grd = new Grid();
                ColumnDefinition g1CDef1 = new ColumnDefinition();
                ColumnDefinition g1CDef2 = new ColumnDefinition();
                ColumnDefinition g1CDef3 = new ColumnDefinition();
                ColumnDefinition g1CDef4 = new ColumnDefinition();
                g1CDef1.Width = new GridLength(3, GridUnitType.Star);
                g1CDef3.Width = new GridLength(2, GridUnitType.Star);
                g1CDef4.Width = new GridLength(2, GridUnitType.Star);
                grd.ColumnDefinitions.Add(g1CDef1);
                grd.ColumnDefinitions.Add(g1CDef2);
                grd.ColumnDefinitions.Add(g1CDef3);
                grd.ColumnDefinitions.Add(g1CDef4);
                // Row 0 holds the item line. Row 1 stays empty unless the item carries a VAT rate,
                // in which case the VAT line is placed there.
                RowDefinition g1RDef = new RowDefinition();
                RowDefinition grdPnl2RDef2 = new RowDefinition();
                grd.RowDefinitions.Add(g1RDef);
                grd.RowDefinitions.Add(grdPnl2RDef2);
                spPrint.Children.Add(grd);
                TextBlock CL1 = new TextBlock()
                {
                    TextWrapping = TextWrapping.Wrap
                };
                TextBlock CL2 = new TextBlock()
                {
                    TextAlignment = TextAlignment.Center
                }; CL2.SetValue(Grid.ColumnProperty, 1);
                TextBlock CL3 = new TextBlock() { TextAlignment = TextAlignment.Right }; CL3.SetValue(Grid.ColumnProperty, 2);
                TextBlock CL4 = new TextBlock() { TextAlignment = TextAlignment.Right }; CL4.SetValue(Grid.ColumnProperty, 3);
                grd.Children.Add(CL1);
                grd.Children.Add(CL2);
                grd.Children.Add(CL3);
                grd.Children.Add(CL4);

                foreach (Grid grd2 in FindVisualChildren<Grid>(stackpanel))
                {
                    foreach (TextBlock TB in FindVisualChildren<TextBlock>(grd2))
                    {
                        // The item name is copied as shown; the TextBlock named "count" carries
                        // the remaining data in its Tag.
                        if (TB.Name == "item")
                            CL1.Text = TB.Text;
                        if (TB.Name == "count")
                        {
                            // The count TextBlock's Tag is a string array. Element 3 is appended
                            // to the quantity, element 2 is the price, element 0 divides the
                            // count, and element 4 is the VAT rate.
                            CL2.Text = TB.Text + " " + ((string[])TB.Tag)[3];
                            CL3.Text = ((string[])TB.Tag)[2];
                            // The displayed price keeps its original separator. Only this working
                            // copy gets ',' swapped for '.', so it parses under the invariant
                            // culture.
                            string total = CL3.Text;
                            total = total.Replace(',', '.');
                            // subtotal = count / Tag[0] * price. For example, count "500", Tag[0]
                            // "100" and price "2,50" give 500 / 100 * 2.5 = 12.5. A Tag[0] of "0"
                            // yields infinity rather than an exception, because this is double
                            // division.
                            double subtotal = Convert.ToDouble(TB.Text, CultureInfo.InvariantCulture) / Convert.ToDouble(((string[])TB.Tag)[0], CultureInfo.InvariantCulture) * Convert.ToDouble(total, CultureInfo.InvariantCulture);
                            FullTotal = FullTotal + subtotal;
                            CL4.Text = MakeArrangementForPrice(subtotal);
                            // An empty VAT string skips the VAT line, so that item adds nothing to
                            // FullVAT.
                            if (((string[])TB.Tag)[4] != "") //VAT can be empty
                            {
                                TextBlock VATAdd11 = new TextBlock() { Text = VATOnly, FontStyle = FontStyles.Italic };
                                VATAdd11.SetValue(Grid.RowProperty, 1);
                                TextBlock VATAdd12 = new TextBlock() { Text = ((string[])TB.Tag)[4] + "%", TextAlignment = TextAlignment.Right, FontStyle = FontStyles.Italic };
                                VATAdd12.SetValue(Grid.RowProperty, 1);
                                VATAdd12.SetValue(Grid.ColumnProperty, 2);
                                // VAT is the rate as a percentage of the line subtotal. A rate of
                                // "10" on 12.5 gives 1.25, which is added to FullVAT.
                                double vat = Convert.ToDouble(((string[])TB.Tag)[4].Replace(',', '.'), CultureInfo.InvariantCulture) * subtotal / 100;
                                FullVAT = FullVAT + vat;
                                TextBlock VATAdd13 = new TextBlock() { Text = MakeArrangementForPrice(vat), TextAlignment = TextAlignment.Right, FontStyle = FontStyles.Italic };
                                VATAdd13.SetValue(Grid.RowProperty, 1);
                                VATAdd13.SetValue(Grid.ColumnProperty, 3);

                                grd.Children.Add(VATAdd11);
                                grd.Children.Add(VATAdd12);
                                grd.Children.Add(VATAdd13);
                            }
                        }
                    }
                }
                // A dotted separator closes every item row. After the loop, the extra dotted line
                // makes a double separator before the totals.
                Line line5 = new Line() { Stretch = Stretch.Fill, Stroke = Brushes.Black, X2 = 1, Margin = new Thickness(0, 5, 0, 5), StrokeDashArray = new DoubleCollection { 1, 1 } };
                spPrint.Children.Add(line5);
            }
            Line line3 = new Line() { Stretch = Stretch.Fill, Stroke = Brushes.Black, X2 = 1, Margin = new Thickness(0, 5, 0, 5), StrokeDashArray = new DoubleCollection { 1, 1 } };
            spPrint.Children.Add(line3);
            // The VAT summary row appears only when at least one item produced a non-zero VAT
            // amount.
            if (FullVAT != 0)
            {
                Grid grdPnl5 = new Grid();
                ColumnDefinition grdPnl5CDef1 = new ColumnDefinition();
                ColumnDefinition grdPnl5CDef2 = new ColumnDefinition();
                RowDefinition grdPnl5RDef1 = new RowDefinition();
                grdPnl5.ColumnDefinitions.Add(grdPnl5CDef1);
                grdPnl5.ColumnDefinitions.Add(grdPnl5CDef2);
                grdPnl5.RowDefinitions.Add(grdPnl5RDef1);
                spPrint.Children.Add(grdPnl5);
                TextBlock tbVAT1 = new TextBlock() { Text = VATOnly, FontStyle = FontStyles.Italic };
                TextBlock tbVAT2 = new TextBlock()
                {
                    TextAlignment = TextAlignment.Right,
                    Text = MakeArrangementForPrice(FullVAT),
                    FontStyle = FontStyles.Italic
                }; tbVAT2.SetValue(Grid.ColumnProperty, 1);
                grdPnl5.Children.Add(tbVAT1);
                grdPnl5.Children.Add(tbVAT2);
            }
            Grid grdPnl3 = new Grid();
            ColumnDefinition grdPnl3CDef1 = new ColumnDefinition();
            ColumnDefinition grdPnl3CDef2 = new ColumnDefinition();
            RowDefinition grdPnl3RDef1 = new RowDefinition();
            grdPnl3.ColumnDefinitions.Add(grdPnl3CDef1);
            grdPnl3.ColumnDefinitions.Add(grdPnl3CDef2);
            grdPnl3.RowDefinitions.Add(grdPnl3RDef1);
            spPrint.Children.Add(grdPnl3);
            TextBlock tbTotal1 = new TextBlock() { FontWeight = FontWeights.Bold, Text = txtReceiptTotal };
            // LastFullTotal keeps the formatted total. The discount branch parses it back and
            // overwrites it with the discounted amount.
            LastFullTotal = MakeArrangementForPrice(FullTotal);
            TextBlock tbTotal2 = new TextBlock()
            {
                FontWeight = FontWeights.Bold,
                TextAlignment = TextAlignment.Right,
                Text = LastFullTotal
            }; tbTotal2.SetValue(Grid.ColumnProperty, 1);
            grdPnl3.Children.Add(tbTotal1);
            grdPnl3.Children.Add(tbTotal2);
            // The non-short-circuit & evaluates both operands. The result is the same as &&
            // because both are plain bools.
            if (isDiscount & discountRatio != 0)
            {
                Grid grdPnl6 = new Grid();
                ColumnDefinition grdPnl6CDef1 = new ColumnDefinition();
                ColumnDefinition grdPnl6CDef2 = new ColumnDefinition();
                ColumnDefinition grdPnl6CDef3 = new ColumnDefinition();
                RowDefinition grdPnl6RDef1 = new RowDefinition();
                grdPnl6.ColumnDefinitions.Add(grdPnl6CDef1);
                grdPnl6.ColumnDefinitions.Add(grdPnl6CDef2);
                grdPnl6.ColumnDefinitions.Add(grdPnl6CDef3);
                grdPnl6.RowDefinitions.Add(grdPnl6RDef1);
                spPrint.Children.Add(grdPnl6);
                TextBlock discont11 = new TextBlock() { Text = DiscountOnly };
                TextBlock discont12 = new TextBlock() { Text = discountRatio.ToString() + "%", TextAlignment = TextAlignment.Right };
                discont12.SetValue(Grid.ColumnProperty, 1);
                // The discount is computed from the formatted total rather than from FullTotal, so
                // it works on the rounded figure MakeArrangementForPrice produced. The ',' to '.'
                // swap lets it parse under the invariant culture.
                double fTotal = Convert.ToDouble(LastFullTotal.Replace(',', '.'), CultureInfo.InvariantCulture);
                // fTotal now holds the discount amount. For example, a total of 40.00 with
                // discountRatio 10 gives 4.00, shown below as "-" plus the formatted value.
                fTotal = discountRatio * fTotal / 100;
                string discont13 = MakeArrangementForPrice(fTotal);

                TextBlock discont14 = new TextBlock() { Text = "-" + discont13, TextAlignment = TextAlignment.Right };
                discont14.SetValue(Grid.ColumnProperty, 2);
                grdPnl6.Children.Add(discont11);
                grdPnl6.Children.Add(discont12);
                grdPnl6.Children.Add(discont14);
                if (FullVAT != 0)
                {
                    Line line6 = new Line() { Stretch = Stretch.Fill, Stroke = Brushes.Black, X2 = 1, Margin = new Thickness(0, 5, 0, 5) };
                    spPrint.Children.Add(line6);
                    Grid grdPnl7 = new Grid();
                    ColumnDefinition grdPnl7CDef1 = new ColumnDefinition();
                    ColumnDefinition grdPnl7CDef2 = new ColumnDefinition();
                    RowDefinition grdPnl7RDef1 = new RowDefinition();
                    grdPnl7.ColumnDefinitions.Add(grdPnl7CDef1);
                    grdPnl7.ColumnDefinitions.Add(grdPnl7CDef2);
                    grdPnl7.RowDefinitions.Add(grdPnl7RDef1);
                    spPrint.Children.Add(grdPnl7);
                    TextBlock discont31 = new TextBlock() { Text = VATOnly, FontStyle = FontStyles.Italic };

                    // VAT after discount is FullVAT reduced by the same ratio. For example, 5.00
                    // VAT at 10% becomes 5.00 - 0.50 = 4.50.
                    double dVATOnlyInReceipt = FullVAT - discountRatio * FullVAT / 100;
                    TextBlock discont32 = new TextBlock()
                    {
                        TextAlignment = TextAlignment.Right,
                        Text = MakeArrangementForPrice(dVATOnlyInReceipt),
                        FontStyle = FontStyles.Italic
                    }; discont32.SetValue(Grid.ColumnProperty, 1);
                    grdPnl7.Children.Add(discont31);
                    grdPnl7.Children.Add(discont32);
                }
                // The net total is the re-parsed total minus the discount, 40.00 - 4.00 = 36.00 in
                // the example. It replaces LastFullTotal, so later readers see the discounted
                // figure.
                fTotal = Convert.ToDouble(LastFullTotal.Replace(',', '.'), CultureInfo.InvariantCulture) - fTotal;
                LastFullTotal = MakeArrangementForPrice(fTotal);
                Grid grdPnl4 = new Grid();
                ColumnDefinition grdPnl4CDef1 = new ColumnDefinition();
                ColumnDefinition grdPnl4CDef2 = new ColumnDefinition();
                ColumnDefinition grdPnl4CDef3 = new ColumnDefinition();
                RowDefinition grdPnl4RDef1 = new RowDefinition();
                grdPnl4.ColumnDefinitions.Add(grdPnl4CDef1);
                grdPnl4.ColumnDefinitions.Add(grdPnl4CDef2);
                grdPnl4.ColumnDefinitions.Add(grdPnl4CDef3);
                grdPnl4.RowDefinitions.Add(grdPnl4RDef1);
                spPrint.Children.Add(grdPnl4);
                TextBlock tbTotal3 = new TextBlock() { FontWeight = FontWeights.Bold, Text = txtReceiptTotal };
                tbTotal3.SetValue(Grid.RowProperty, 1);
                TextBlock tbTotal4 = new TextBlock()
                {
                    FontWeight = FontWeights.Bold,
                    TextAlignment = TextAlignment.Right,
                    Text = MakeArrangementForPrice(fTotal)
                }; tbTotal4.SetValue(Grid.ColumnProperty, 2);
                tbTotal4.SetValue(Grid.RowProperty, 1);
                grdPnl4.Children.Add(tbTotal3);
                grdPnl4.Children.Add(tbTotal4);
                // The pre-discount total is un-bolded so that only the final, discounted total
                // stands out.
                tbTotal1.FontWeight = tbTotal2.FontWeight = FontWeights.Normal;
            }
            Grid grdPnl8 = new Grid();
            ColumnDefinition grdPnl8CDef1 = new ColumnDefinition();
            ColumnDefinition grdPnl8CDef2 = new ColumnDefinition();
            RowDefinition grdPnl8RDef1 = new RowDefinition();
            grdPnl8.ColumnDefinitions.Add(grdPnl8CDef1);
            grdPnl8.ColumnDefinitions.Add(grdPnl8CDef2);
            grdPnl8.RowDefinitions.Add(grdPnl8RDef1);
            spPrint.Children.Add(grdPnl8);
            // Footer row: the VAT caption on the left and the currency text on the right.
            TextBlock vat1 = new TextBlock() { Text = txtReceiptVAT }; vat1.SetValue(Grid.RowProperty, 1);
            TextBlock vat2 = new TextBlock() { Text = currency, TextAlignment = TextAlignment.Right }; vat2.SetValue(Grid.ColumnProperty, 1);
            vat2.SetValue(Grid.RowProperty, 1);
            grdPnl8.Children.Add(vat1);
            grdPnl8.Children.Add(vat2);
            Line line4 = new Line() { Stretch = Stretch.Fill, Stroke = Brushes.Black, X2 = 1, Margin = new Thickness(0, 5, 0, 5) }; spPrint.Children.Add(line4);
            // The bottom margin leaves blank space after the closing text on the printed receipt.
            TextBlock additional = new TextBlock() { TextAlignment = TextAlignment.Center, TextWrapping = TextWrapping.Wrap, Text = txtReceiptAdditional, Margin = new Thickness(0,0,0,20) };
            spPrint.Children.Add(additional);
        }

        /// <summary>
        /// Restores the main screen and hides the print message before printing. Because
        /// FromListToPrint is called with false, the printed receipt never shows the discount rows.
        /// </summary>
        private void btnPrintReceipt_Click(object sender, RoutedEventArgs e)
        {
            grdMain.Opacity = 1;
            grdMain.IsEnabled = true;
            grdPrintMessage.Visibility = Visibility.Hidden;
            // The preview area is fixed at 300 pixels high. The ScrollViewer inside scrolls any
            // longer receipt.
            grdPrint.Height = 300;
            FromListToPrint(false);
            // FromListToPrint leaves exactly one ScrollViewer in grdPrint, so this normally prints
            // once. The StackPanel inside it, not the height-limited viewer, is what goes to
            // PrintVisual.
            foreach (ScrollViewer sv in FindVisualChildren<ScrollViewer>(grdPrint))
            {
                PrintDialog printDialog = new PrintDialog();
                printDialog.PrintVisual((StackPanel)sv.Content, "Receipt Printing");
            }
        }
    }
}
