/*
 * User control with no behaviour beyond loading its XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace ScoutSender
{
    public partial class DataControl : UserControl
    {
        public DataControl()
        {
            InitializeComponent();
        }
    }
}
