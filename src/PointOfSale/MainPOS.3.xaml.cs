using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Printing;
using System.IO.Ports;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using System.Xml.XPath;
using PointOfSale.Main;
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
        private static Random randomNumber = new Random();

        private struct PixelUnitFactor
        {
            public const double Px = 1.0d;
            public const double Inch = 96.0;
            public const double Cm = 37.7952755905512;
            public const double Pt = 1.33333333333333;
        }
    }
}
