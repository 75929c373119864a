using System;
using System.Windows;

namespace Rando.Services
{
    public static class PreviewManager
    {
        // Preview build configuration
        // Set this to 'false' when regenerating stable builds for the store
        private const bool IS_PREVIEW_BUILD = true;
        private static readonly DateTime PREVIEW_EXPIRATION_DATE = new DateTime(2025, 9, 30);
        
        // Store and download URLs
        private const string DOWNLOAD_URL = "http://app-downloads.example/download.html";
        private const string STORE_URL = "ms-windows-store://pdp/?productid=PENDING";

        private static DateTime _lastWarningShown = DateTime.MinValue;
        private static bool _bannerDismissedThisSession = false;

        /// <summary>
        /// Check if the current build is a preview build
        /// </summary>
        public static bool IsPreviewBuild => IS_PREVIEW_BUILD;

        /// <summary>
        /// Get the expiration date for the preview build
        /// </summary>
        public static DateTime ExpirationDate => PREVIEW_EXPIRATION_DATE;

        /// <summary>
        /// Get the number of days until expiration
        /// </summary>
        public static int DaysUntilExpiration
        {
            get
            {
                // Today is compared with the date at midnight, so the expiry day itself gives 0
                // days and IsExpired turns true only the next day.
                var daysRemaining = (PREVIEW_EXPIRATION_DATE - DateTime.Today).Days;
                // Clamped so callers never see a negative count after expiry.
                return Math.Max(0, daysRemaining);
            }
        }

        /// <summary>
        /// Check if the preview build has expired
        /// </summary>
        public static bool IsExpired => DateTime.Today > PREVIEW_EXPIRATION_DATE;

        /// <summary>
        /// The warning window is the final 30 days, including the expiry day itself.
        /// </summary>
        public static bool ShouldShowWarning => IsPreviewBuild && !IsExpired && DaysUntilExpiration <= 30;

        /// <summary>
        /// The banner shows for the whole preview period, not just the warning window, until
        /// dismissed for this session.
        /// </summary>
        public static bool ShouldShowBanner => IsPreviewBuild && !IsExpired && !_bannerDismissedThisSession;

        /// <summary>
        /// Get the expiration warning message
        /// </summary>
        public static string GetExpirationMessage()
        {
            // Checked first because DaysUntilExpiration is clamped to 0 after expiry and would
            // otherwise read as "expires today".
            if (IsExpired)
            {
                return "This preview version of Rando has expired. Please download the latest version to continue using Rando.";
            }
            else if (DaysUntilExpiration == 0)
            {
                return "This preview version expires today! Please download the latest version to continue using Rando.";
            }
            else if (DaysUntilExpiration == 1)
            {
                return "This preview version expires tomorrow. Please download the latest version soon.";
            }
            else if (DaysUntilExpiration <= 7)
            {
                return $"This preview version expires in {DaysUntilExpiration} days. Please download the latest version soon.";
            }
            else if (DaysUntilExpiration <= 30)
            {
                return $"This preview version expires in {DaysUntilExpiration} days (on {PREVIEW_EXPIRATION_DATE:MMMM d, yyyy}).";
            }
            else
            {
                return $"Preview version - expires {PREVIEW_EXPIRATION_DATE:MMMM d, yyyy}";
            }
        }

        /// <summary>
        /// Check for preview build expiration and show warning if needed
        /// </summary>
        public static void CheckExpiration()
        {
            if (!IsPreviewBuild)
                return;

            // An expired preview always shuts down after the dialog, whichever button is chosen.
            if (IsExpired)
            {
                // App has expired - show message and close on dismissal
                var result = MessageBox.Show(
                    "This preview version of Rando has expired.\n\n" +
                    "Thank you for testing the preview! The final version is now available with:\n" +
                    "• All your favorite features\n" +
                    "• Automatic updates\n" +
                    "• Premium features and support\n\n" +
                    "Would you like to download the latest version now?",
                    "Preview Version Expired",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Information);

                if (result == MessageBoxResult.Yes)
                {
                    OpenDownloadPage();
                }

                // Close the application after user interaction
                Application.Current.Shutdown();
            }
            else if (ShouldShowWarning && !HasShownTodaysWarning())
            {
                // Show detailed warning with download option
                ShowExpirationWarning();

                // Mark that we've shown the warning today
                MarkWarningShownToday();
            }
        }

        /// <summary>
        /// Check if we've already shown the warning today (to avoid spamming)
        /// </summary>
        private static bool HasShownTodaysWarning()
        {
            // Only the date parts are compared, so any time earlier on the same day counts as
            // shown.
            return _lastWarningShown.Date == DateTime.Today;
        }

        /// <summary>
        /// Mark that we've shown the warning today
        /// </summary>
        private static void MarkWarningShownToday()
        {
            _lastWarningShown = DateTime.Today;
        }

        /// <summary>
        /// Show the expiration warning message
        /// </summary>
        public static void ShowExpirationWarning()
        {
            var result = MessageBox.Show(
                GetExpirationMessage() + "\n\n" +
                "Would you like to download the latest version now?",
                "Preview Version Expiring Soon",
                MessageBoxButton.YesNo,
                MessageBoxImage.Information);

            if (result == MessageBoxResult.Yes)
            {
                OpenDownloadPage();
            }
        }

        /// <summary>
        /// Open the official download page
        /// </summary>
        public static void OpenDownloadPage()
        {
            try
            {
                // UseShellExecute is required to open a URL; without it Process.Start treats the
                // URL as an executable.
                var process = new System.Diagnostics.ProcessStartInfo
                {
                    FileName = DOWNLOAD_URL,
                    UseShellExecute = true
                };
                System.Diagnostics.Process.Start(process);
            }
            catch (Exception ex)
            {
                // If opening fails, show manual instruction
                MessageBox.Show(
                    "Unable to open download page. Please visit:\n" +
                    "http://app-downloads.example/download.html\n\n" +
                    $"Error: {ex.Message}",
                    "Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Dismiss the preview banner for this session
        /// </summary>
        public static void DismissPreviewBanner()
        {
            _bannerDismissedThisSession = true;
        }

        /// <summary>
        /// Check if banner has been dismissed this session
        /// </summary>
        public static bool IsPreviewBannerDismissed()
        {
            return _bannerDismissedThisSession;
        }
    }
}
