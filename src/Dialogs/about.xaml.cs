/*
 * Shows the About dialog and fills uiVersion with "Version " followed by the file version stored
 * in the executing assembly's file on disk.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Reflection;

namespace Pelvoto.AzureUtility.Dialogs
{
    public partial class About : Window
    {
        public About()
        {
            InitializeComponent();
            uiVersion.Text = "Version " + FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
        }
    }
}
