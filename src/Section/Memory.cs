/*
 * A canvas whose content comes wholly from markup, which the constructor only loads.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Camel.Section
{
    public partial class Memory : System.Windows.Controls.Canvas
    {
        public Memory()
        {
            this.InitializeComponent();
        }
    }
}
