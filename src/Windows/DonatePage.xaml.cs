/*
 * Hosts the donation page. Its button opens the donation address through the shell and then calls
 * DatabaseServices.UpdateDonate.
 */
using System.Diagnostics;
using System.Windows;
using MahApps.Metro.Controls;
using YAWD.BL.Services;

namespace YAWD.Windows
{
    public partial class DonatePage
    {
        public DonatePage()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("https://www.paypal.com/cgi-bin/webscr?cmd=_donations&business=PAYPAL_BUSINESS_ID&lc=FR&item_name=myCollections&item_number=Main&currency_code=EUR&bn=PP%2dDonationsBF%3abtn_donate_SM%2egif%3aNonHosted");
            // This runs after the launch, so if Process.Start throws, this update is never
            // reached.
            DatabaseServices.UpdateDonate();
        }
    }
}
