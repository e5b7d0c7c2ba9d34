/*
 * Runs a tray icon with a borderless flyout that shows the pairing state and the battery level of
 * each earbud, and talks to a packaged service over an AppServiceConnection. The constructor loads
 * localized strings from an embedded JSON resource, builds the tray menu and the flyout, draws the
 * disconnected layout, opens the connection and starts a 10-second status poll. Every outgoing
 * message in this class passes through SendToUWP(ValueSet), which builds a new connection when the
 * field is null. The layout and battery methods share one set of controls that are added to and
 * removed from the form, and each moves onto the form's thread through Invoke when it is called
 * from another thread. Errors are caught in each method and appear only as auto-closing boxes when
 * showErrorMessages is set.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Drawing;
using System.Diagnostics;
using Windows.ApplicationModel.AppService;
using Windows.Foundation.Collections;
using Windows.ApplicationModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Text;
using System.Security.Policy;
using Windows.System.UserProfile;
using System.Diagnostics.Eventing.Reader;

namespace HPEliteBudsSystemtray
{
    partial class SystrayApp : ApplicationContext
    {
        /// <summary>
        /// The one live connection that every send uses. InitializeConnection,
        /// InitializeConnectionStartup and ReinitializeConnection replace it, and SendToUWP
        /// rebuilds it whenever it is null.
        /// </summary>
        private AppServiceConnection connection;
        private NotifyIcon notifyIcon;
        private object connectionStatus = "Disconnected";
        /// <summary>
        /// RefreshData compares this with "off", and its polling continues only while the field
        /// holds exactly that value.
        /// </summary>
        private string hostStatus = "on";
        /// <summary>
        /// A single form lives for the whole run. Minimize and the launch handlers only hide it, so
        /// its controls keep their state between openings.
        /// </summary>
        private CustomForm form = new CustomForm();
        private Label title = new Label();
        private Label batteryLabel = new Label();
        private Label batteryLabel2 = new Label();
        private Label link = new Label();
        private PictureBox battery1 = new PictureBox();
        private PictureBox battery2 = new PictureBox();
        private PictureBox earbud1 = new PictureBox();
        private PictureBox earbud2 = new PictureBox();
        private PictureBox arrow = new PictureBox();
        private Label body = new Label();
        private Label body2 = new Label();
        private Button dismissButton = new Button();
        private Button helpButton = new Button();
        private ProgressBar progress = new ProgressBar();
        private object leftBattery = 0;
        private object rightBattery = 0;
        private object appStatus = "off";
        /// <summary>
        /// Text forms of the two earbud levels, read by ConnectedUI and by the battery update
        /// methods. They are parsed with Int32.TryParse, so "0" or text that is not a number
        /// changes only the label text and not the battery image.
        /// </summary>
        private string leftBatteryStrings = "0";
        private string rightBatteryStrings = "0";
        private string previousStatus = "Disconnected";

        private bool showErrorMessages;

        /// <summary>
        /// The first entry of the user's language preference list. The regex in the constructor
        /// shortens it before it is used as a key into the translation JSON.
        /// </summary>
        private string languageCode = GlobalizationPreferences.Languages[0];
        /// <summary>
        /// The "systray" object for the chosen language. The flyout, the tray tooltip and the
        /// buttons read their strings from it by key, so a missing key makes the following ToString
        /// call throw.
        /// </summary>
        private JToken translatedStrings;

        /// <summary>
        /// Order matters here. translatedStrings must be loaded before the menu, the tooltip and
        /// DisconnectedUI read it, and the flyout is drawn in its disconnected state before any
        /// connection exists. InitializeConnection and ConnectionLoop are async void, so the
        /// constructor returns as soon as each reaches its first pending await.
        /// </summary>
        public SystrayApp()
        {
            try
            {
                // The resource is a byte array holding JSON whose top-level keys are language
                // codes, each with a "systray" object beneath it.
                string jsonString = new StreamReader(new MemoryStream(Properties.Resources.systray)).ReadToEnd();
                // Define a regular expression pattern to match a string between two dashes
                string pattern = $"{Regex.Escape("-")}(.*?){Regex.Escape("-")}";

                // Create a regex object with the pattern
                Regex regex = new Regex(pattern, RegexOptions.RightToLeft);

                // Match the pattern in the text
                languageCode = regex.Replace(languageCode, "-");

                // At this point a middle segment has been cut out of a three-part tag:
                // "zh-Hans-CN" has the match "-Hans-" replaced by "-" and becomes "zh-CN". A
                // two-part tag such as "en-US" has only one dash, so it does not match and stays
                // as it is.
                var parsedJson = JObject.Parse(jsonString);
                // If the shortened code is not a key in the JSON, the first indexer returns null
                // and indexing that null throws, which sends control to the catch below.
                translatedStrings = parsedJson[languageCode]["systray"];
            }
            catch (Exception ex)
            {
                // EN-US default strings
                string jsonString = new StreamReader(new MemoryStream(Properties.Resources.systray)).ReadToEnd();
                var parsedJson = JObject.Parse(jsonString);
                // The fallback parses the resource a second time and always takes the en-US entry.
                // If this lookup also fails, the exception leaves the constructor.
                translatedStrings = parsedJson["en-US"]["systray"];
            }
            // The menu entries reuse LaunchUrlAsync and Exit as their click handlers, so choosing
            // an entry runs the same code as the flyout's link and the exit path.
            MenuItem launch = new MenuItem("Open IXVEVO EliteBuds Application", LaunchUrlAsync);
            MenuItem exit = new MenuItem("Exit", Exit);

            launch.DefaultItem = true;

            // The tray icon starts with the offline image. ConnectedUI, DisconnectedUI and the
            // low-battery bands swap it later.
            notifyIcon = new NotifyIcon();
            notifyIcon.Icon = Properties.Resources.offline;
            notifyIcon.ContextMenu = new ContextMenu(new MenuItem[] { launch, exit });
            notifyIcon.Text = translatedStrings["subtitle"].ToString();
            notifyIcon.Visible = true;

            form.Text = translatedStrings["subtitle"].ToString();
            // The form has a fixed size of 372 by 220. NotifyIcon_Click and the layout code both
            // work out positions from these two numbers.
            form.Width = 372;
            form.Height = 220;
            form.BackColor = Color.FromArgb(0, 0, 0);
            form.Icon = Properties.Resources.offline;
            // TopMost with no border keeps the flyout above other windows and gives it no title
            // bar to close it by. It is hidden only through Minimize or the launch handlers.
            form.TopMost = true;
            form.FormBorderStyle = FormBorderStyle.None;

            // Only the mouse click is handled here. The right-click menu comes from the
            // ContextMenu assigned above.
            notifyIcon.MouseClick += NotifyIcon_Click;

            DisconnectedUI();
            InitializeConnection();
            ConnectionLoop();
        }

        /// <summary>
        /// Polls without end. Each turn waits 10 seconds, then the continuation calls
        /// RequestStatus. Because RequestStatus is async void, the continuation finishes as soon as
        /// the send starts, so a slow or stalled send does not delay the next request and several
        /// sends can overlap.
        /// </summary>
        private async void ConnectionLoop()
        {
            while (true)
            {
                // Request the status every 10 seconds
                await Task.Delay(10000).ContinueWith(t => RequestStatus());
            }
        }
        /// <summary>
        /// showErrorMessages defaults to false, so errors are silent unless it is set.
        /// </summary>
        private void ShouldShowMessageBox(string message)
        {
            if (showErrorMessages) {
                AutoClosingMessageBox.Show(message, "", 2000);
            }
        }
        /// <summary>
        /// Builds the first connection and, when it opens, sends a "detectPairing" message.
        /// Exceptions end here and are shown only when showErrorMessages is set. This includes
        /// Package.Current throwing when the process runs without package identity.
        /// </summary>
        private async void InitializeConnection()
        {
            try
            {

                connection = new AppServiceConnection();
                // The two ends find each other by package family name and app service name, so
                // both values must match the service that the package declares.
                connection.PackageFamilyName = Package.Current.Id.FamilyName;
                connection.AppServiceName = "HPElite";
                // Both handlers are attached before OpenAsync, so they are in place from the
                // moment the connection opens.
                connection.RequestReceived += Connection_RequestReceived;
                connection.ServiceClosed += Connection_ServiceClosed;

                AppServiceConnectionStatus status = await connection.OpenAsync();

                if (status == AppServiceConnectionStatus.Success)
                {

                    // The key carries the request and the value stays empty. "status" and "exit"
                    // use the same shape.
                    ValueSet message = new ValueSet();
                    message.Add("detectPairing", "");
                    await SendToUWP(message);
                }
                else
                {
                    
                    // A single retry with the same setup. If it also fails, the field is cleared,
                    // so the next send recreates the connection.
                    InitializeConnectionStartup();
                }

            }
            catch (Exception ex)
            {
               ShouldShowMessageBox("Error: InitializeConnection" + ex.Message);
            }
        }

        /// <summary>
        /// Same setup as InitializeConnection, and in the shown code it is called only as that
        /// method's one retry. On success it sends the same "detectPairing" message.
        /// </summary>
        private async void InitializeConnectionStartup()
        {
            try
            {

                connection = new AppServiceConnection();
                connection.PackageFamilyName = Package.Current.Id.FamilyName;
                connection.AppServiceName = "HPElite";
                connection.RequestReceived += Connection_RequestReceived;
                connection.ServiceClosed += Connection_ServiceClosed;

                AppServiceConnectionStatus status = await connection.OpenAsync();

                if (status == AppServiceConnectionStatus.Success)
                {

                    ValueSet message = new ValueSet();
                    message.Add("detectPairing", "");
                    await SendToUWP(message);
                } else
                {
                    connection = null;
                }
            }
            catch (Exception ex)
            {
                ShouldShowMessageBox("Error: InitializeConnection" + ex.Message);
            }
        }

        /// <summary>
        /// Called from SendToUWP when a connection it created fails to open. Builds yet another
        /// connection with the same name and handlers, then starts the 7-second RefreshData loop.
        /// </summary>
        private async void ReinitializeConnection()
        {
            try
            {
                connection = new AppServiceConnection();
                connection.PackageFamilyName = Package.Current.Id.FamilyName;
                connection.AppServiceName = "HPElite";
                connection.RequestReceived += Connection_RequestReceived;
                connection.ServiceClosed += Connection_ServiceClosed;

                // The status returned by OpenAsync is thrown away, so RefreshData starts whether
                // or not this open succeeded.
                await connection.OpenAsync();

                RefreshData();
            }
            catch (Exception ex)
            {
                ShouldShowMessageBox("Error: ReinitializeConnection" + ex.Message);
            }
        }

        /// <summary>
        /// Switches the flyout to the connected layout: online tray icon, title, two percentage
        /// labels, battery and earbud images, and the blue launch link with its arrow. Both
        /// branches set up these controls. When UpdateConnectedUI calls this from inside its own
        /// Invoke, InvokeRequired is already false and the direct branch runs.
        /// </summary>
        private void ConnectedUI()
        {
            try
            {
                if (form.InvokeRequired)
                {
                    // Invoke blocks the calling thread until the UI thread has run this block, so
                    // the controls are in place by the time the caller continues.
                    form.Invoke(new Action(() =>
                    {

                        notifyIcon.Icon = Properties.Resources.online;
                        title.Text = translatedStrings["subtitle"].ToString();
                        title.Font = new Font("IXVEVO Simplified", 18F);
                        title.Top = 28;
                        title.Width = 280;
                        title.Height = 30;
                        // Centres the 280-pixel title and shifts it right by 12: (372 - 280) / 2 +
                        // 12 = 58.
                        title.Left = (form.Width - title.Width) / 2 + 12;
                        title.ForeColor = Color.FromArgb(255, 255, 255);

                        // In this branch the labels take the current level strings. The direct
                        // branch below leaves them empty instead.
                        batteryLabel.Text = leftBatteryStrings + "%";
                        batteryLabel.Width = 30;
                        batteryLabel.Height = 20;
                        batteryLabel.Left = 75;
                        batteryLabel.Top = 90;
                        batteryLabel.Font = new Font("IXVEVO Simplified", 8F);
                        batteryLabel.ForeColor = Color.White;

                        batteryLabel2.Text = rightBatteryStrings + "%";
                        batteryLabel2.Width = 30;
                        batteryLabel2.Height = 20;
                        batteryLabel2.Left = 271;
                        batteryLabel2.Top = 90;
                        batteryLabel2.Font = new Font("IXVEVO Simplified", 8F);
                        batteryLabel2.ForeColor = Color.White;

                        // Both battery slots start as bluetoothoff. The battery update methods
                        // replace them when a level in one of their bands arrives.
                        battery1.Image = Properties.Resources.bluetoothoff;
                        battery1.Width = 27;
                        battery1.Height = 23;
                        battery1.Top = 114;
                        battery1.Left = 75;

                        battery2.Image = Properties.Resources.bluetoothoff;
                        battery2.Width = 27;
                        battery2.Height = 23;
                        battery2.Top = 114;
                        battery2.Left = 271;

                        earbud1.Image = Properties.Resources.leftearbud;
                        earbud1.Width = 61;
                        earbud1.Height = 52;
                        earbud1.Top = 92;
                        earbud1.Left = 115;

                        earbud2.Image = Properties.Resources.rightearbud;
                        earbud2.Width = 61;
                        earbud2.Height = 52;
                        earbud2.Top = 92;
                        earbud2.Left = 195;

                        link.Text = translatedStrings["openDesktop"].ToString();

                        link.AutoSize = true;
                        link.Height = 18;
                        link.Left = 121;
                        link.Font = new Font("IXVEVO Simplified", 10F);
                        link.Top = 174;
                        link.ForeColor = Color.FromArgb(0, 150, 214);
                        // These handlers are added with += only. UpdateDisconnectedUI unsubscribes
                        // both before it leaves this layout, so a connect, disconnect, connect
                        // cycle ends with one handler on each control.
                        link.Click += LaunchUrlAsync;

                        arrow.Image = Properties.Resources.arrow;
                        arrow.Width = 15;
                        arrow.Height = 15;
                        arrow.Left = 274;
                        arrow.Top = 177;
                        arrow.Click += LaunchUrlAsync;
                        form.Controls.Add(title);
                        form.Controls.Add(batteryLabel);
                        form.Controls.Add(batteryLabel2);
                        form.Controls.Add(battery1);
                        form.Controls.Add(battery2);
                        form.Controls.Add(earbud1);
                        form.Controls.Add(earbud2);
                        form.Controls.Add(link);
                        form.Controls.Add(arrow);




                    }
                    ));
                }
                else
                {
                    notifyIcon.Icon = Properties.Resources.online;
                    title.Text = translatedStrings["subtitle"].ToString();
                    title.Font = new Font("IXVEVO Simplified", 18F);
                    title.Top = 32;
                    title.Width = 280;
                    title.Height = 30;
                    title.Left = (form.Width - title.Width) / 2 + 12;
                    title.ForeColor = Color.FromArgb(255, 255, 255);

                    // With both labels empty, UpdateTooltip adds no battery line until a battery
                    // update writes a percentage into them.
                    batteryLabel.Text = "";
                    batteryLabel.Width = 30;
                    batteryLabel.Height = 20;
                    batteryLabel.Left = 75;
                    batteryLabel.Top = 90;
                    batteryLabel.Font = new Font("IXVEVO Simplified", 8F);
                    batteryLabel.ForeColor = Color.White;

                    batteryLabel2.Text = "";
                    batteryLabel2.Width = 30;
                    batteryLabel2.Height = 20;
                    batteryLabel2.Left = 271;
                    batteryLabel2.Top = 90;
                    batteryLabel2.Font = new Font("IXVEVO Simplified", 8F);
                    batteryLabel2.ForeColor = Color.White;

                    battery1.Image = Properties.Resources.bluetoothoff;
                    battery1.Width = 27;
                    battery1.Height = 23;
                    battery1.Top = 114;
                    battery1.Left = 75;

                    battery2.Image = Properties.Resources.bluetoothoff;
                    battery2.Width = 27;
                    battery2.Height = 23;
                    battery2.Top = 114;
                    battery2.Left = 271;

                    earbud1.Image = Properties.Resources.leftearbud;
                    earbud1.Width = 61;
                    earbud1.Height = 52;
                    earbud1.Top = 92;
                    earbud1.Left = 115;

                    earbud2.Image = Properties.Resources.rightearbud;
                    earbud2.Width = 61;
                    earbud2.Height = 52;
                    earbud2.Top = 92;
                    earbud2.Left = 195;

                    link.Text = translatedStrings["openDesktop"].ToString();
                    link.AutoSize = true;
                    link.Height = 18;
                    link.Left = 121;
                    link.Font = new Font("IXVEVO Simplified", 10F);
                    link.Top = 174;
                    link.ForeColor = Color.FromArgb(0, 150, 214);
                    // The same += rule as in the marshalled branch applies: only
                    // UpdateDisconnectedUI takes these handlers off again.
                    link.Click += LaunchUrlAsync;

                    arrow.Image = Properties.Resources.arrow;
                    arrow.Width = 15;
                    arrow.Height = 15;
                    arrow.Left = 274;
                    arrow.Top = 177;
                    arrow.Click += LaunchUrlAsync;

                    form.Controls.Add(title);
                    form.Controls.Add(batteryLabel);
                    form.Controls.Add(batteryLabel2);
                    form.Controls.Add(battery1);
                    form.Controls.Add(battery2);
                    form.Controls.Add(earbud1);
                    form.Controls.Add(earbud2);
                    form.Controls.Add(link);
                    form.Controls.Add(arrow);
                }

            } catch (Exception ex)
            {
                ShouldShowMessageBox("Error: ConnectedUI" + ex.Message); }
        }

        /// <summary>
        /// Draws the not-connected layout: offline tray icon, heading, two body lines, and the
        /// dismiss and troubleshoot buttons. The constructor calls it before the form has a handle,
        /// and UpdateDisconnectedUI calls it from inside its Invoke, so in both cases
        /// InvokeRequired is false and the direct branch runs. The marshalled branch puts the
        /// buttons at Top 133 instead of 163.
        /// </summary>
        private void DisconnectedUI()
        {
            try
            {
                if (form.InvokeRequired)
                {
                    form.Invoke(new Action(() =>
                    {

                        notifyIcon.Icon = Properties.Resources.offline;
                        title.Text = translatedStrings["heading"].ToString();
                        title.Font = new Font("IXVEVO Simplified", 16F);
                        title.Top = 28;
                        title.AutoSize = true;
                        title.Height = 30;
                        title.Left = 100;
                        title.ForeColor = Color.FromArgb(255, 255, 255);

                        body.Text = translatedStrings["body1"].ToString();
                        body.Font = new Font("IXVEVO Simplified", 10F);
                        body.Top = 76;
                        body.Width = 372;
                        body.Height = 22;
                        body.Left = 24;
                        body.ForeColor = Color.FromArgb(255, 255, 255);

                        body2.Text = translatedStrings["body2"].ToString();
                        body2.Font = new Font("IXVEVO Simplified", 11F);
                        body2.Top = 94;
                        body2.Width = 250;
                        body2.Height = 22;
                        body2.Left = 24;
                        body2.ForeColor = Color.FromArgb(255, 255, 255);

                        dismissButton.Width = 120;
                        dismissButton.Height = 32;
                        dismissButton.Text = translatedStrings["dismiss"].ToString();
                        dismissButton.Font = new Font("IXVEVO Simplified", 10F);
                        dismissButton.BackColor = Color.FromArgb(45, 45, 45);
                        dismissButton.ForeColor = Color.FromArgb(255, 255, 255);
                        dismissButton.Left = 116;
                        dismissButton.Top = 133;
                        dismissButton.FlatStyle = FlatStyle.Flat;
                        dismissButton.FlatAppearance.BorderColor = Color.FromArgb(45, 45, 45);
                        // Removing before adding leaves exactly one Minimize handler however many
                        // times this layout is rebuilt. Removing a handler that is not attached
                        // does nothing.
                        dismissButton.Click -= Minimize;
                        dismissButton.Click += Minimize;

                        helpButton.Width = 108;
                        helpButton.Height = 32;
                        helpButton.Text = translatedStrings["troubleshoot"].ToString();
                        helpButton.BackColor = Color.FromArgb(0, 150, 214);
                        helpButton.ForeColor = Color.FromArgb(33, 33, 33);
                        helpButton.Left = 240;
                        helpButton.Top = 133;
                        helpButton.FlatStyle = FlatStyle.Flat;
                        helpButton.FlatAppearance.BorderColor = Color.FromArgb(0, 150, 214);
                        // The same remove-then-add step keeps a single launch handler on the
                        // troubleshoot button.
                        helpButton.Click -= LaunchUrlAsync;
                        helpButton.Click += LaunchUrlAsync;
                        helpButton.Font = new Font("IXVEVO Simplified", 10F);


                        form.Controls.Add(title);
                        form.Controls.Add(body);
                        form.Controls.Add(body2);
                        form.Controls.Add(dismissButton);
                        form.Controls.Add(helpButton);


                    }
                    ));
                }
                else
                {
                    notifyIcon.Icon = Properties.Resources.offline;
                    title.Text = translatedStrings["heading"].ToString();
                    title.Font = new Font("IXVEVO Simplified", 16F);
                    title.Top = 28;
                    title.AutoSize = true;
                    title.Height = 30;
                    title.Left = 100;
                    title.ForeColor = Color.FromArgb(255, 255, 255);

                    body.Text = translatedStrings["body1"].ToString();
                    body.Font = new Font("IXVEVO Simplified", 10F);
                    body.Top = 76;
                    body.Width = 372;
                    body.Height = 22;
                    body.Left = 24;
                    body.ForeColor = Color.FromArgb(255, 255, 255);

                    body2.Text = translatedStrings["body2"].ToString();
                    body2.Font = new Font("IXVEVO Simplified", 11F);
                    body2.Top = 94;
                    body2.Width = 250;
                    body2.Height = 22;
                    body2.Left = 24;
                    body2.ForeColor = Color.FromArgb(255, 255, 255);

                    dismissButton.Width = 120;
                    dismissButton.Height = 32;
                    dismissButton.Text = translatedStrings["dismiss"].ToString();
                    dismissButton.BackColor = Color.FromArgb(45, 45, 45);
                    dismissButton.ForeColor = Color.FromArgb(255, 255, 255);
                    dismissButton.Left = 116;
                    // In this branch both buttons sit at Top 163.
                    dismissButton.Top = 163;
                    dismissButton.Font = new Font("IXVEVO Simplified", 10F);
                    dismissButton.FlatStyle = FlatStyle.Flat;
                    dismissButton.FlatAppearance.BorderColor = Color.FromArgb(45, 45, 45);
                    // Same single-handler rule as in the marshalled branch.
                    dismissButton.Click -= Minimize;
                    dismissButton.Click += Minimize;

                    helpButton.Width = 108;
                    helpButton.Height = 32;
                    helpButton.Text = translatedStrings["troubleshoot"].ToString();
                    helpButton.BackColor = Color.FromArgb(0, 150, 214);
                    helpButton.ForeColor = Color.FromArgb(33, 33, 33);
                    helpButton.Left = 240;
                    helpButton.Top = 163;
                    helpButton.FlatStyle = FlatStyle.Flat;
                    helpButton.FlatAppearance.BorderColor = Color.FromArgb(0, 150, 214);
                    helpButton.Click -= LaunchUrlAsync;
                    helpButton.Click += LaunchUrlAsync;
                    helpButton.Font = new Font("IXVEVO Simplified", 10F);

                    form.Controls.Add(title);
                    form.Controls.Add(body);
                    form.Controls.Add(body2);
                    form.Controls.Add(dismissButton);
                    form.Controls.Add(helpButton);
                }
            } catch (Exception ex)
            {
                ShouldShowMessageBox("Error: DisconnectedUI" + ex.Message); }
        }

        /// <summary>
        /// Redraws the left earbud from leftBatteryStrings. Bands for non-zero values: below 8
        /// gives battery1 plus the low-battery tray icon, 8-25 battery25, 26-55 battery50, 56-75
        /// battery75, 76-100 battery100 with a wider label, and 255 the disabled look. For example,
        /// "42" fails &lt; 8 and &lt; 26 and takes battery50. Zero, text that does not parse,
        /// 101-254 and values above 255 match no band, so the previous battery image stays.
        /// </summary>
        private void UpdateLeftBatteryUI()
        {
            try
            {
                // The normal earbud image is restored before every update, so a bud that was
                // disabled at 255 reappears when a real level arrives.
                if (form.InvokeRequired)
                {
                    form.Invoke(new Action(() =>
                    {
                        earbud1.Image = Properties.Resources.leftearbud;
                        batteryLabel.Text = leftBatteryStrings + "%";
                        // Width 30 and Left 77 are restored on every call. After the 76-100 band
                        // has widened the label, a later reading of 60 narrows it again.
                        batteryLabel.Width = 30;
                        batteryLabel.Height = 20;
                        batteryLabel.Left = 77;
                        batteryLabel.Top = 90;
                        batteryLabel.Font = new Font("IXVEVO Simplified", 8F);
                        batteryLabel.ForeColor = Color.White;

                        int number;
                        if (Int32.TryParse(leftBatteryStrings, out number) && number != 0)
                        {

                            if (number < 8)
                            {
                                battery1.Image = Properties.Resources.battery1;
                                battery1.Width = 27;
                                battery1.Height = 23;
                                battery1.Top = 114;
                                battery1.Left = 75;
                                // Only this band changes the tray icon. The higher bands leave
                                // whatever icon is showing.
                                notifyIcon.Icon = Properties.Resources.lowbattery;
                            }
                            else if (number < 26)
                            {
                                battery1.Image = Properties.Resources.battery25;
                                battery1.Width = 27;
                                battery1.Height = 23;
                                battery1.Top = 114;
                                battery1.Left = 75;
                            }
                            else if (number < 56)
                            {
                                battery1.Image = Properties.Resources.battery50;
                                battery1.Width = 27;
                                battery1.Height = 23;
                                battery1.Top = 114;
                                battery1.Left = 75;
                            }
                            else if (number < 76)
                            {
                                battery1.Image = Properties.Resources.battery75;
                                battery1.Width = 27;
                                battery1.Height = 23;
                                battery1.Top = 114;
                                battery1.Left = 75;
                            }
                            else if (number <= 100)
                            {
                                battery1.Image = Properties.Resources.battery100;
                                battery1.Width = 27;
                                battery1.Height = 23;
                                battery1.Top = 114;
                                battery1.Left = 75;
                                // For this band only, the label grows from 30 to 37 pixels and
                                // moves from Left 77 to Left 72.
                                batteryLabel.Width = 37;
                                batteryLabel.Left = 72;
                            }
                            else if (number == 255)
                            {
                                // For 255 the earbud switches to its disabled image, and the
                                // battery slot shows bluetoothoff at 25 by 24 with Top 109. The
                                // label reads a grey "N/A", which UpdateTooltip leaves out of the
                                // tooltip.
                                earbud1.Image = Properties.Resources.leftearbudDisabled;
                                battery1.Image = Properties.Resources.bluetoothoff;
                                battery1.Width = 25;
                                battery1.Height = 24;
                                battery1.Top = 109;
                                battery1.Left = 75;
                                batteryLabel.Text = "N/A";
                                batteryLabel.ForeColor = Color.Gray;
                            }
                        }
                    }));
                }
                else
                {
                    // The direct branch repeats the same steps for callers that are already on the
                    // form's thread.
                    earbud1.Image = Properties.Resources.leftearbud;
                    batteryLabel.Text = leftBatteryStrings + "%";
                    batteryLabel.Width = 30;
                    batteryLabel.Height = 20;
                    batteryLabel.Left = 77;
                    batteryLabel.Top = 90;
                    batteryLabel.Font = new Font("IXVEVO Simplified", 8F);
                    batteryLabel.ForeColor = Color.White;

                    int number;
                    if (Int32.TryParse(leftBatteryStrings, out number) && number != 0)
                    {
                        if (number < 8)
                        {
                            battery1.Image = Properties.Resources.battery1;
                            battery1.Width = 27;
                            battery1.Height = 23;
                            battery1.Top = 114;
                            battery1.Left = 75;
                            notifyIcon.Icon = Properties.Resources.lowbattery;
                        }
                        else if (number < 26)
                        {
                            battery1.Image = Properties.Resources.battery25;
                            battery1.Width = 27;
                            battery1.Height = 23;
                            battery1.Top = 114;
                            battery1.Left = 75;
                        }
                        else if (number < 56)
                        {
                            battery1.Image = Properties.Resources.battery50;
                            battery1.Width = 27;
                            battery1.Height = 23;
                            battery1.Top = 114;
                            battery1.Left = 75;
                        }
                        else if (number < 76)
                        {
                            battery1.Image = Properties.Resources.battery75;
                            battery1.Width = 27;
                            battery1.Height = 23;
                            battery1.Top = 114;
                            battery1.Left = 75;
                        }
                        else if (number <= 100)
                        {
                            battery1.Image = Properties.Resources.battery100;
                            battery1.Width = 27;
                            battery1.Height = 23;
                            battery1.Top = 114;
                            battery1.Left = 75;
                            batteryLabel.Width = 37;
                            batteryLabel.Left = 72;
                        }
                        else if (number == 255)
                        {
                            earbud1.Image = Properties.Resources.leftearbudDisabled;
                            battery1.Image = Properties.Resources.bluetoothoff;
                            battery1.Width = 25;
                            battery1.Height = 24;
                            battery1.Top = 109;
                            battery1.Left = 75;
                            batteryLabel.Text = "N/A";
                            batteryLabel.ForeColor = Color.Gray;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ShouldShowMessageBox("Error: UpdateLeftBatteryUI" + ex.Message);
            }

        }

        /// <summary>
        /// Mirror of UpdateLeftBatteryUI for the right earbud. It reads rightBatteryStrings and
        /// uses the same bands. Positions are on the right side: the label at Left 273, or 268 when
        /// widened, and the images at Left 271.
        /// </summary>
        private void UpdateRightBatteryUI()
        {
            try
            {
                if (form.InvokeRequired)
                {
                    form.Invoke(new Action(() =>
                    {
                        earbud2.Image = Properties.Resources.rightearbud;
                        batteryLabel2.Text = rightBatteryStrings + "%";
                        batteryLabel2.Width = 30;
                        batteryLabel2.Height = 20;
                        batteryLabel2.Left = 273;
                        batteryLabel2.Top = 90;
                        batteryLabel2.Font = new Font("IXVEVO Simplified", 8F);
                        batteryLabel2.ForeColor = Color.White;

                        int number;
                        if (Int32.TryParse(rightBatteryStrings, out number) && number != 0)
                        {
                            if (number < 8)
                            {
                                battery2.Image = Properties.Resources.battery1;
                                battery2.Width = 27;
                                battery2.Height = 23;
                                battery2.Top = 114;
                                battery2.Left = 271;
                                // As on the left side, a level below 8 on this earbud alone is
                                // enough to set the low-battery tray icon.
                                notifyIcon.Icon = Properties.Resources.lowbattery;
                            }
                            else if (number < 26)
                            {
                                battery2.Image = Properties.Resources.battery25;
                                battery2.Width = 27;
                                battery2.Height = 23;
                                battery2.Top = 114;
                                battery2.Left = 271;
                            }
                            else if (number < 56)
                            {
                                battery2.Image = Properties.Resources.battery50;
                                battery2.Width = 27;
                                battery2.Height = 23;
                                battery2.Top = 114;
                                battery2.Left = 271;
                            }
                            else if (number < 76)
                            {
                                battery2.Image = Properties.Resources.battery75;
                                battery2.Width = 27;
                                battery2.Height = 23;
                                battery2.Top = 114;
                                battery2.Left = 271;
                            }
                            else if (number <= 100)
                            {
                                battery2.Image = Properties.Resources.battery100;
                                battery2.Width = 27;
                                battery2.Height = 23;
                                battery2.Top = 114;
                                battery2.Left = 271;
                                batteryLabel2.Width = 37;
                                batteryLabel2.Left = 268;
                            }
                            else if (number == 255)
                            {
                                // Handling of 255 matches the left side, using the right earbud's
                                // disabled image.
                                earbud2.Image = Properties.Resources.rightearbudDisabled;
                                battery2.Image = Properties.Resources.bluetoothoff;
                                battery2.Width = 25;
                                battery2.Height = 24;
                                battery2.Top = 109;
                                battery2.Left = 271;
                                batteryLabel2.Text = "N/A";
                                batteryLabel2.ForeColor = Color.Gray;
                            }
                        }
                    }));
                }
                else
                {
                    // Same steps as the marshalled branch, for callers already on the form's
                    // thread.
                    earbud2.Image = Properties.Resources.rightearbud;
                    batteryLabel2.Text = rightBatteryStrings + "%";
                    batteryLabel2.Width = 30;
                    batteryLabel2.Height = 20;
                    batteryLabel2.Left = 273;
                    batteryLabel2.Top = 90;
                    batteryLabel2.Font = new Font("IXVEVO Simplified", 8F);
                    batteryLabel2.ForeColor = Color.White;


                    int number;
                    if (Int32.TryParse(rightBatteryStrings, out number) && number != 0)
                    {
                        if (number < 8)
                        {
                            battery2.Image = Properties.Resources.battery1;
                            battery2.Width = 27;
                            battery2.Height = 23;
                            battery2.Top = 114;
                            battery2.Left = 271;
                            notifyIcon.Icon = Properties.Resources.lowbattery;
                        }
                        else if (number < 26)
                        {
                            battery2.Image = Properties.Resources.battery25;
                            battery2.Width = 27;
                            battery2.Height = 23;
                            battery2.Top = 114;
                            battery2.Left = 271;
                        }
                        else if (number < 56)
                        {
                            battery2.Image = Properties.Resources.battery50;
                            battery2.Width = 27;
                            battery2.Height = 23;
                            battery2.Top = 114;
                            battery2.Left = 271;
                        }
                        else if (number < 76)
                        {
                            battery2.Image = Properties.Resources.battery75;
                            battery2.Width = 27;
                            battery2.Height = 23;
                            battery2.Top = 114;
                            battery2.Left = 271;
                        }
                        else if (number <= 100)
                        {
                            battery2.Image = Properties.Resources.battery100;
                            battery2.Width = 27;
                            battery2.Height = 23;
                            battery2.Top = 114;
                            battery2.Left = 271;
                            batteryLabel2.Width = 37;
                            batteryLabel2.Left = 268;
                        }
                        else if (number == 255)
                        {
                            earbud2.Image = Properties.Resources.rightearbudDisabled;
                            battery2.Image = Properties.Resources.bluetoothoff;
                            battery2.Width = 25;
                            battery2.Height = 24;
                            battery2.Top = 109;
                            battery2.Left = 271;
                            batteryLabel2.Text = "N/A";
                            batteryLabel2.ForeColor = Color.Gray;
                        }
                    }
                }
            } catch (Exception ex)
            {
                ShouldShowMessageBox("Error: UpdateRightBatteryUI" + ex.Message);
            }
        }

        /// <summary>
        /// Leaves the connected layout. It unsubscribes the link and arrow handlers that
        /// ConnectedUI added, removes every control used only in the connected layout, then calls
        /// DisconnectedUI. title stays on the form because both layouts reuse it. Inside the
        /// Invoke, DisconnectedUI sees InvokeRequired as false and runs its direct branch.
        /// </summary>
        private void UpdateDisconnectedUI()
        {
            try
            {
                if (form.InvokeRequired)
                {
                    form.Invoke(new Action(() =>
                    {
                        // Unsubscribing here is what lets ConnectedUI use plain += without piling
                        // up handlers across reconnects.
                        link.Click -= LaunchUrlAsync;
                        arrow.Click -= LaunchUrlAsync;
                        form.Controls.Remove(link);
                        form.Controls.Remove(arrow);
                        form.Controls.Remove(battery1);
                        form.Controls.Remove(battery2);
                        form.Controls.Remove(batteryLabel);
                        form.Controls.Remove(batteryLabel2);
                        form.Controls.Remove(earbud1);
                        form.Controls.Remove(earbud2);
                        DisconnectedUI();
                    }));
                }
                else
                {
                    link.Click -= LaunchUrlAsync;
                    arrow.Click -= LaunchUrlAsync;
                    form.Controls.Remove(link);
                    form.Controls.Remove(arrow);
                    form.Controls.Remove(battery1);
                    form.Controls.Remove(battery2);
                    form.Controls.Remove(batteryLabel);
                    form.Controls.Remove(batteryLabel2);
                    form.Controls.Remove(earbud1);
                    form.Controls.Remove(earbud2);
                    DisconnectedUI();
                }

            } catch (Exception ex)
            {
                ShouldShowMessageBox("Error: UpdateDisconnectedUI" + ex.Message); }
        }

        /// <summary>
        /// Leaves the disconnected layout by removing the body text and both buttons, then builds
        /// the connected one. The nested ConnectedUI call runs its direct branch because it is
        /// already on the form's thread, so the percentage labels start empty until a battery
        /// update fills them.
        /// </summary>
        private void UpdateConnectedUI()
        {
            try
            {
                if (form.InvokeRequired)
                {
                    form.Invoke(new Action(() =>
                    {
                        form.Controls.Remove(body);
                        form.Controls.Remove(body2);
                        form.Controls.Remove(dismissButton);
                        form.Controls.Remove(helpButton);

                        ConnectedUI();
                    }));
                }
                else
                {

                    form.Controls.Remove(body);
                    form.Controls.Remove(body2);
                    form.Controls.Remove(dismissButton);
                    form.Controls.Remove(helpButton);
                    ConnectedUI();

                }
            }
            catch (Exception ex)
            {
                ShouldShowMessageBox("Error: UpdateConnectedUI" + ex.Message);
            }
        }

        /// <summary>
        /// A second polling loop with a 7-second period, started by ReinitializeConnection. Both
        /// conditions are checked before every wait, so a null connection, or any hostStatus other
        /// than "off", ends it after at most one more request. It runs alongside ConnectionLoop
        /// rather than replacing it.
        /// </summary>
        private async void RefreshData()
        {
            try
            {
                while (connection != null && hostStatus == "off")
                {
                    await Task.Delay(7000).ContinueWith(t => RequestStatus());
                }
            }
            catch (Exception ex)
            {
                ShouldShowMessageBox("Error: RefreshData" + ex.Message);
            }
        }

        /// <summary>
        /// Sends a "status" message with an empty value. Being async void, it cannot be awaited by
        /// the loops that call it, and failures appear only through ShouldShowMessageBox.
        /// </summary>
        private async void RequestStatus()
        {
            try
            {
                ValueSet message = new ValueSet();
                message.Add("status", "");
                await SendToUWP(message);
            }
            catch (Exception ex)
            {
                ShouldShowMessageBox("Error: RequestStatus" + ex.Message);
            }
        }

        /// <summary>
        /// Only the left button is handled. It shows and activates the form, then moves it to the
        /// bottom-right corner of the primary screen's working area, whichever screen holds the
        /// tray.
        /// </summary>
        private void NotifyIcon_Click(object sender, MouseEventArgs e)
        {
            try
            {
                if (e.Button == MouseButtons.Left)
                {
                    form.Show();
                    form.Activate();
                    // Example: a 1920 by 1040 working area places the form at (1920 - 372, 1040 -
                    // 220) = (1548, 820).
                    Rectangle screenBounds = Screen.PrimaryScreen.WorkingArea;
                    int x = screenBounds.Right - form.Width;
                    int y = screenBounds.Bottom - form.Height;
                    form.Location = new Point(x, y);

                }
            }
            catch (Exception ex)
            {
                ShouldShowMessageBox("Error: NotifyIcon_Click" + ex.Message);
            }
        }

        /// <summary>
        /// Hides rather than closes, so the form and its controls survive and the next left click
        /// can show them again. The dismiss button uses this handler.
        /// </summary>
        private void Minimize(object sender, EventArgs e)
        {
            try
            {
                form.Hide();
            }
            catch (Exception ex)
            {
                ShouldShowMessageBox("Error: Minimize" + ex.Message);
            }
        }

        /// <summary>
        /// Event-handler overload that sends a fixed "content" entry through the ValueSet overload.
        /// The two overloads are told apart by their parameter lists.
        /// </summary>
        private async void SendToUWP(object sender, EventArgs e)
        {
            try
            {
                ValueSet message = new ValueSet();
                string content = "Systray data";
                message.Add("content", content);

                await SendToUWP(message);
            }
            catch (Exception ex)
            {
                ShouldShowMessageBox("Error: SendToUWP" + ex.Message);
            }
        }

        /// <summary>
        /// Opens the custom URI scheme through the shell and hides the flyout. It takes the same
        /// steps as LaunchUrlAsync but has no event-handler parameters.
        /// </summary>
        private void LaunchUrlAsyncStatic()
        {
            try
            {
                Process process = new Process();
                ProcessStartInfo startInfo = new ProcessStartInfo();
                // UseShellExecute must be true for a URI to start the program registered for its
                // scheme. With it false, Process.Start would try to run the string as an
                // executable file.
                startInfo.UseShellExecute = true;
                startInfo.FileName = "hpelitebuds://";
                process.StartInfo = startInfo;
                process.Start();
                form.Hide();
            }
            catch (Exception ex)
            {
                // Errors here carry no method-name prefix, unlike the other handlers.
                ShouldShowMessageBox(ex.Message);
            }
        }
        /// <summary>
        /// Click handler for the tray menu entry, the link, the arrow and the troubleshoot button.
        /// The flyout hides only after Process.Start returns, so a failed start leaves it open and
        /// goes to the catch.
        /// </summary>
        private void LaunchUrlAsync(object sender, EventArgs e)
        {
            try
            {
                Process process = new Process();
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.UseShellExecute = true;
                startInfo.FileName = "hpelitebuds://";
                process.StartInfo = startInfo;
                process.Start();
                form.Hide();
            }
            catch (Exception ex)
            {
                ShouldShowMessageBox(ex.Message);
            }
        }

        /// <summary>
        /// Tells the service to exit before the tray is torn down. SendToUWP catches its own
        /// errors, so ExitSystray runs even when the message cannot be delivered.
        /// </summary>
        private async void Exit(object sender, EventArgs e)
        {
            ValueSet message = new ValueSet();
            message.Add("exit", "");
            await SendToUWP(message);
            ExitSystray();
        }

        private void ExitSystray()
        {
            // Disposing the icon and the NotifyIcon takes the icon out of the notification area
            // before the process ends.
            notifyIcon.Icon.Dispose();
            notifyIcon.Dispose();
            Application.Exit();
            // Environment.Exit ends the process with exit code 1 even while ConnectionLoop and
            // other async loops still have pending work.
            Environment.Exit(1);
        }

        /// <summary>
        /// Rebuilds the tooltip from the percentage labels, not from the level strings. It first
        /// sets the heading line alone, then adds a battery line when either label has text,
        /// skipping any label that reads "N/A". For labels "42%" and "N/A" the second line is "L:
        /// 42%  " with two trailing spaces. For "42%" and "80%" it is "L: 42%  R: 80%".
        /// </summary>
        private void UpdateTooltip()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("IXVEVO Elite Earbuds");
            notifyIcon.Text = sb.ToString();

            if (!string.IsNullOrEmpty(batteryLabel.Text) || !string.IsNullOrEmpty(batteryLabel2.Text))
            {
                string leftBatteryString = (batteryLabel.Text != "N/A") ? $"L: {batteryLabel.Text}  " : "";
                string rightBatteryString = (batteryLabel2.Text != "N/A") ? $"R: {batteryLabel2.Text}" : "";
                string batteryInfo = $"{leftBatteryString}{rightBatteryString}";

                // AppendLine ends every line with Environment.NewLine, so the final tooltip text
                // also ends in a line break.
                sb.AppendLine(batteryInfo);
            }

            notifyIcon.Text = sb.ToString();
        }

        /// <summary>
        /// The one path for every outgoing message. When connection is null it builds and opens a
        /// new one first. If that open fails, it starts ReinitializeConnection without awaiting it,
        /// so the field can be swapped while the send below is under way. The reply from
        /// SendMessageAsync is not read, and every exception is caught here, so awaiting callers
        /// never see a failure.
        /// </summary>
        private async Task SendToUWP(ValueSet message)
        {
            try
            {
                if (connection == null)
                {
                    connection = new AppServiceConnection();
                    connection.PackageFamilyName = Package.Current.Id.FamilyName;
                    connection.AppServiceName = "HPElite";
                    connection.ServiceClosed += Connection_ServiceClosed;
                    connection.RequestReceived += Connection_RequestReceived;
                    AppServiceConnectionStatus status = await connection.OpenAsync();

                    if (status != AppServiceConnectionStatus.Success)
                    {
                        ReinitializeConnection();
                    }
                }
                // Sends on whatever the field holds at this moment: the object created above, an
                // older one, or one that ReinitializeConnection has just put in its place.
                await connection.SendMessageAsync(message);
            }
            catch (Exception ex)
            {
                ShouldShowMessageBox("Error: SendToUWP" + ex.Message);
            }
        }
    }
}
