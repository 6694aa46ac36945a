using System;
using System.Windows;
using System.Windows.Interop;

namespace WpfStyleableWindow.StyleableWindow
{
    /// <summary>
    /// Manager of the Windows system menu for styled windows.
    /// </summary>
    public static class SystemMenuManager
    {
        /// <summary>
        /// Shows the system menu for window at a specified position on screen.
        /// </summary>
        /// <param name="targetWindow">The window, which context menu should be shown.</param>
        /// <param name="menuLocation">Screen position of the menu.</param>
        /// <exception cref="System.ArgumentNullException">
        /// 	<i>targetWindow</i> is null.
        /// </exception>
        public static void ShowMenu(Window targetWindow, Point menuLocation)
        {
            if (targetWindow == null)
                throw new ArgumentNullException("TargetWindow is null.");

            int menuCoordX;
            int menuCoordY;
            try
            {
                // Rounds to the nearest integer. Values outside the int range and NaN throw
                // OverflowException.
                menuCoordX = Convert.ToInt32(menuLocation.X);
                menuCoordY = Convert.ToInt32(menuLocation.Y);
            }
            catch (OverflowException)
            {
                // invalid menu location values -- show menu at the origin
                menuCoordX = 0;
                menuCoordY = 0;
            }

            const uint TpmLeftAlign = 0x0000;
            // Makes TrackPopupMenuEx return the chosen command ID instead of sending it. A return
            // of 0 means the menu was dismissed.
            const uint TpmReturnCmd = 0x0100;
            const uint WmSysCommand = 0x112;

            IntPtr targetHandle = new WindowInteropHelper(targetWindow).Handle;
            IntPtr systemMenuHandle = NativeMethods.GetSystemMenu(targetHandle, false);
            int userCommand = NativeMethods.TrackPopupMenuEx
                              (systemMenuHandle, TpmLeftAlign | TpmReturnCmd, menuCoordX, menuCoordY,
                               targetHandle, IntPtr.Zero);
            if (userCommand == 0)
                return;

            // The choice is posted as a system command, so the window handles it as it would
            // handle a pick from its own system menu.
            NativeMethods.PostMessage(targetHandle, WmSysCommand, new IntPtr(userCommand), IntPtr.Zero);
        }
    }
}
