using System;
using Windows.ApplicationModel.AppService;
using Windows.Foundation.Collections;

namespace HPEliteBudsSystemtray
{
    partial class SystrayApp
    {
        /// <summary>
        /// A message from the packaged app: the host is on, and the earbuds' state it carries
        /// replaces what is known. The layout switches only when the connection status changes.
        /// </summary>
        private void Connection_RequestReceived(AppServiceConnection sender, AppServiceRequestReceivedEventArgs args)
        {
            try
            {
                hostStatus = "on";
                ValueSet message = args.Request.Message;
                if (message.ContainsKey("connectionStatus"))
                {
                    connectionStatus = message["connectionStatus"];
                }
                if (message.ContainsKey("leftBattery"))
                {
                    leftBattery = message["leftBattery"];
                }
                if (message.ContainsKey("rightBattery"))
                {
                    rightBattery = message["rightBattery"];
                }
                if (message.ContainsKey("appStatus"))
                {
                    appStatus = message["appStatus"];
                }
                leftBatteryStrings = leftBattery.ToString();
                rightBatteryStrings = rightBattery.ToString();

                if (connectionStatus.ToString() != previousStatus)
                {
                    if (connectionStatus.ToString() == "Connected")
                    {
                        UpdateConnectedUI();
                    }
                    else
                    {
                        UpdateDisconnectedUI();
                    }
                    previousStatus = connectionStatus.ToString();
                }

                if (connectionStatus.ToString() == "Connected")
                {
                    UpdateLeftBatteryUI();
                    UpdateRightBatteryUI();
                    UpdateTooltip();
                }
            }
            catch (Exception ex)
            {
                ShouldShowMessageBox("Error: Connection_RequestReceived" + ex.Message);
            }
        }

        /// <summary>
        /// The packaged app went away: the disconnected layout comes back, and a new connection
        /// polls for the status until the host answers again.
        /// </summary>
        private void Connection_ServiceClosed(AppServiceConnection sender, AppServiceClosedEventArgs args)
        {
            try
            {
                hostStatus = "off";
                connectionStatus = "Disconnected";
                previousStatus = "Disconnected";
                UpdateDisconnectedUI();
                ReinitializeConnection();
            }
            catch (Exception ex)
            {
                ShouldShowMessageBox("Error: Connection_ServiceClosed" + ex.Message);
            }
        }
    }
}
