/*
 * Drives an install manager from a WPF test window: buttons call manager methods or read its
 * properties, and the window shows the returned status, the data, or the text of any exception.
 * Prepare to install, install, uninstall, PnP listening and network discovery run as operations
 * that report back through events. For these, the click subscribes this window's two handlers to
 * the manager's StatusEvent and to the operation's completion event, sometimes starts a 250 ms
 * polling timer, and then starts the operation. The handlers count events and marshal display
 * updates onto the UI thread with Dispatcher.Invoke. On completion they unsubscribe, stop the
 * timer and reset the data-copied displays, then re-enable the button that started the operation.
 * Features read from the manager are split into a recommended list and a minimum list; a radio
 * button copies one of them into the list that Set Features hands to the manager.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Text;
using IXVEVO.CommonTools.CSI;
using IXVEVO.InstallManager.CSI;

namespace UserInterface_Test_WPF
{
    /// <summary>
    /// Interaction logic for Window1.xaml
    /// </summary>
    public partial class Window1 : Window
    {
        // members
        private ILogger m_logger;
        /// <summary>
        /// Every button and event handler acts through this manager, and it is the only source of
        /// the status and completion events handled here.
        /// </summary>
        private IInstallManager m_installManager;
        /// <summary>
        /// Both event handlers raise this before they queue their display update, and both updates
        /// write it to TextBox_NumEvents. ResetAllObjects sets it back to zero, but the manager is
        /// not asked to reset.
        /// </summary>
        private int m_eventCount;

        // objects
        List<CustomerVisibleFeature> m_recommendedFeatureList;
        /// <summary>
        /// Holds only the features whose IsCritical is true, while the recommended list holds every
        /// feature the manager reported. Both lists are rebuilt on each successful Get Features
        /// Supported.
        /// </summary>
        List<CustomerVisibleFeature> m_minimumFeatureList;
        /// <summary>
        /// Rebuilt by the Recommended and Minimum radio handlers and handed to the manager by Set
        /// Features. It stays null until Initialize returns FinishedNoError or Reset runs, and the
        /// radio handlers call Clear on it without a null check, so one of those two must come
        /// first.
        /// </summary>
        List<CustomerVisibleFeature> m_featuresToInstallList;

        // flags
        bool m_isInitialized = false;
        /// <summary>
        /// These flags, together with m_isInitialized above, hold the values last read by
        /// Button_Read_Flags_Click and are used only to build its display text. ResetAllObjects
        /// sets all five to false.
        /// </summary>
        bool m_isRebootNeeded = false;
        bool m_isRelaunch = false;
        bool m_isUninstall = false;
        bool m_isUpgrade = false;
        /// <summary>
        /// These four are filled by Button_ReadNetworkFlags_Click, and ResetAllObjects leaves them
        /// untouched.
        /// </summary>
        bool m_isFireWallEnabled = false;
        bool m_isIPv4Available = false;
        bool m_isIPv6Available = false;
        bool m_isNetworkDeviceDiscoveryDone = false;

        // discovery
        private List<Installer_NetworkPrinter> m_discoveredDevices;
        /// <summary>
        /// Set by the five discovery radio buttons and passed to StartNetworkDeviceDiscovery. It
        /// starts as All, so discovery uses All until a radio button is checked.
        /// </summary>
        private DeviceDiscoveryType m_discoveryType = DeviceDiscoveryType.All;

        // timer
        System.Threading.Timer m_updateTimer;

        /// <summary>
        /// StartupUri can only create the window through a parameterless constructor. The log goes
        /// to the temp folder; the settings file lies beside the program.
        /// </summary>
        public Window1()
            : this(new Logger(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "selmeTec.log")),
                   new InstallManager(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InstallManager.xml")))
        {
        }

        /// <summary>
        /// Takes the logger and manager from the caller; the parameterless constructor above
        /// supplies default ones. No manager events are subscribed here, because each operation's
        /// click handler subscribes only the events it needs.
        /// </summary>
        public Window1(ILogger logger,
                       IInstallManager installManager)
        {
            // Creates the named controls from the XAML. Every handler below depends on them.
            InitializeComponent();

            m_logger = logger;
            m_installManager = installManager;
            m_eventCount = 0;
        }

        #region Misc

        /// <summary>
        /// Shows which control was clicked by cutting the control's ToString text after "Button:"
        /// and writing the rest to the last-clicked box and the log.
        /// </summary>
        private void UpdateLastClicked(object sender)
        {
            string token = sender.ToString();

            // The offset 8 skips "Button:" and the space that follows it. For example, with
            // "System.Windows.Controls.Button: Exit", "Button:" is found at index 24, 24 + 8 = 32,
            // and the substring from 32 is "Exit".
            TextBox_LastClicked.Text = token.Substring(token.IndexOf("Button:") + 8);
            m_logger.LogVerbose("Button click:  " + TextBox_LastClicked.Text, LogCat.UserInterface_Test_WPF, LogVerb.Verbose);
        }

        /// <summary>
        /// Empties every output text box. It also unchecks and disables both connection radio
        /// buttons, so they stay disabled until Get Connections Supported re-enables the ones the
        /// manager reports. Progress bars, the feature radio buttons and all member state are left
        /// as they are.
        /// </summary>
        private void ClearAllControls()
        {
            TextBox_NumEvents.Clear();
            TextBox_ReturnStatus.Clear();
            TextBox_StatusEvents.Clear();
            TextBox_FlagData.Clear();
            TextBox_FeaturesSupported.Clear();
            TextBox_FeaturesSelected.Clear();
            TextBox_FeaturesToInstall.Clear();
            TextBox_ConnectionsSupported.Clear();
            TextBox_ConnectionSelected.Clear();

            // A disabled radio button cannot be checked by the user. Until re-enabled, this keeps
            // Set Connection from seeing a selection the manager has not offered.
            RadioButton_SelectUSB.IsChecked = false;
            RadioButton_SelectUSB.IsEnabled = false;
            RadioButton_SelectNetwork.IsChecked = false;
            RadioButton_SelectNetwork.IsEnabled = false;
        }

        /// <summary>
        /// Puts this window's cached state back to its starting values without touching the
        /// manager, its event subscriptions or the running timer.
        /// </summary>
        private void ResetAllObjects()
        {
            m_isInitialized = false;
            m_isRebootNeeded = false;
            m_isRelaunch = false;
            m_isUninstall= false;
            m_isUpgrade = false;
            m_eventCount = 0;

            // The lists are replaced with new empty ones, not set to null. After a reset the radio
            // handlers can call Clear on them safely and simply select nothing.
            m_recommendedFeatureList = new List<CustomerVisibleFeature>();
            m_minimumFeatureList = new List<CustomerVisibleFeature>();
            m_featuresToInstallList = new List<CustomerVisibleFeature>();
        }

        #endregion


        #region Event Notification

        /// <summary>
        /// Every Subscribe method pairs StatusEvent with one completion event; the matching
        /// UnSubscribe removes both. If two operations are started before either completes,
        /// StatusEvent gets this handler twice, and each status event is counted and shown twice
        /// until one unsubscribe runs.
        /// </summary>
        private void SubscribeToInstMgrPrepareToInstallEvents()
        {
            m_logger.LogVerbose("SubscribeToInstMgrPrepareToInstallEvents", LogCat.UserInterface_Test_WPF, LogVerb.Verbose);

            // Each "+=" adds another handler. Clicking the same operation twice before it
            // completes therefore delivers each event twice.
            m_installManager.StatusEvent +=
                new EventHandler(this.OnInstMgr_StatusEvent);
            m_installManager.PrepareToInstallComplete +=
                new EventHandler(this.OnInstMgr_CompleteEvent);
        }

        /// <summary>
        /// Removing a newly created delegate works because delegates compare equal when their
        /// target and method match, so the instance added in the Subscribe method is the one taken
        /// off.
        /// </summary>
        private void UnSubscribeToInstMgrPrepareToInstallEvents()
        {
            m_logger.LogVerbose("UnSubscribeToInstMgrPrepareToInstallEvents", LogCat.UserInterface_Test_WPF, LogVerb.Verbose);

            m_installManager.StatusEvent -=
                new EventHandler(this.OnInstMgr_StatusEvent);
            m_installManager.PrepareToInstallComplete -=
                new EventHandler(this.OnInstMgr_CompleteEvent);
        }

        /// <summary>
        /// Install uses the same handler pair as prepare to install, but waits for InstallComplete
        /// instead of PrepareToInstallComplete.
        /// </summary>
        private void SubscribeToInstMgrInstallEvents()
        {
            m_logger.LogVerbose("SubscribeToInstMgrInstallEvents", LogCat.UserInterface_Test_WPF, LogVerb.Verbose);

            m_installManager.StatusEvent +=
                new EventHandler(this.OnInstMgr_StatusEvent);
            m_installManager.InstallComplete +=
                new EventHandler(this.OnInstMgr_CompleteEvent);
        }

        private void UnSubscribeToInstMgrInstallEvents()
        {
            m_logger.LogVerbose("UnSubscribeToInstMgrInstallEvents", LogCat.UserInterface_Test_WPF, LogVerb.Verbose);

            m_installManager.StatusEvent -=
                new EventHandler(this.OnInstMgr_StatusEvent);
            m_installManager.InstallComplete -=
                new EventHandler(this.OnInstMgr_CompleteEvent);
        }

        /// <summary>
        /// Uninstall subscribes like the other operations, but its click starts no polling timer.
        /// </summary>
        private void SubscribeToInstMgrUninstallEvents()
        {
            m_logger.LogVerbose("SubscribeToInstMgrUninstallEvents", LogCat.UserInterface_Test_WPF, LogVerb.Verbose);

            m_installManager.StatusEvent +=
                new EventHandler(this.OnInstMgr_StatusEvent);
            m_installManager.UninstallComplete +=
                new EventHandler(this.OnInstMgr_CompleteEvent);
        }
        private void UnSubscribeToInstMgrUninstallEvents()
        {
            m_logger.LogVerbose("UnSubscribeToInstMgrUninstallEvents", LogCat.UserInterface_Test_WPF, LogVerb.Verbose);

            m_installManager.StatusEvent -=
                new EventHandler(this.OnInstMgr_StatusEvent);
            m_installManager.UninstallComplete -=
                new EventHandler(this.OnInstMgr_CompleteEvent);
        }

        /// <summary>
        /// Three PnP events go to the completion handler. PnPConnectStart starts the PnP polling
        /// timer and leaves the subscriptions in place, and PnPConnectComplete or PnPDisconnect
        /// ends them. Listening therefore stays subscribed across a start until one of those two
        /// arrives.
        /// </summary>
        private void SubscribeToPnPConnectEvents()
        {
            m_logger.LogVerbose("SubscribeToPnPConnectEvents", LogCat.UserInterface_Test_WPF, LogVerb.Verbose);

            m_installManager.StatusEvent +=
                new EventHandler(this.OnInstMgr_StatusEvent);
            m_installManager.PnPConnectStart +=
                new EventHandler(this.OnInstMgr_CompleteEvent);
            m_installManager.PnPConnectComplete +=
                new EventHandler(this.OnInstMgr_CompleteEvent);
            m_installManager.PnPDisconnect +=
                new EventHandler(this.OnInstMgr_CompleteEvent);
        }

        /// <summary>
        /// Called from the completion handler on PnPConnectComplete and on PnPDisconnect. Whichever
        /// arrives first removes all four handlers, so the other is no longer received.
        /// </summary>
        private void UnSubscribeToPnPConnectEvents()
        {
            m_logger.LogVerbose("UnSubscribeToPnPConnectEvents", LogCat.UserInterface_Test_WPF, LogVerb.Verbose);

            m_installManager.StatusEvent -=
                new EventHandler(this.OnInstMgr_StatusEvent);
            m_installManager.PnPConnectStart -=
                new EventHandler(this.OnInstMgr_CompleteEvent);
            m_installManager.PnPConnectComplete -=
                new EventHandler(this.OnInstMgr_CompleteEvent);
            m_installManager.PnPDisconnect -=
                new EventHandler(this.OnInstMgr_CompleteEvent);
        }

        /// <summary>
        /// Discovery subscribes only the status and completion events. No timer is started for it,
        /// so progress reaches the window through StatusEvent or the Get Progress button.
        /// </summary>
        private void SubscribeToNetworkConnectEvents()
        {
            m_logger.LogVerbose("SubscribeToNetworkConnectEvents", LogCat.UserInterface_Test_WPF, LogVerb.Verbose);

            m_installManager.StatusEvent +=
                new EventHandler(this.OnInstMgr_StatusEvent);
            m_installManager.NetworkDeviceDiscoveryComplete +=
                new EventHandler(this.OnInstMgr_CompleteEvent);
        }

        private void UnSubscribeToNetworkConnectEvents()
        {
            m_logger.LogVerbose("UnSubscribeToNetworkConnectEvents", LogCat.UserInterface_Test_WPF, LogVerb.Verbose);

            m_installManager.StatusEvent -=
                new EventHandler(this.OnInstMgr_StatusEvent);
            m_installManager.NetworkDeviceDiscoveryComplete -=
                new EventHandler(this.OnInstMgr_CompleteEvent);
        }

        #endregion

        #region Event Data

        /// <summary>
        /// Precondition: the manager raises StatusEvent with StatusEventData. This cast runs
        /// outside the try block of UpdateStatusEventInfo, so any other argument type throws from
        /// the event call itself.
        /// </summary>
        private void OnInstMgr_StatusEvent(object sender, EventArgs eArgs)
        {
            StatusEventData eventData = (StatusEventData)eArgs;
            // Counted before the Dispatcher call, so the number shown is the count at the time the
            // queued update runs.
            m_eventCount++;

            UpdateStatusEventInfo(eventData, /*invoked=*/false);
        }


        /// <summary>
        /// Handles every completion-type event from every operation. It first undoes that
        /// operation's subscriptions and timer, then posts the display update, so events raised
        /// after the unsubscribe no longer reach this window.
        /// </summary>
        private void OnInstMgr_CompleteEvent(object sender, EventArgs eArgs)
        {
            // As in the status handler, the cast assumes the manager raises these events with
            // CompletionEventData.
            CompletionEventData eventData = (CompletionEventData)eArgs;
            m_eventCount++;

            switch (eventData.EventType)
            {
                case StatusEventType.PrepareToInstallComplete:
                    // The order is unsubscribe, then stop the timer, then reset the counters, so
                    // no later tick can overwrite the reset labels with a stale transfer figure.
                    UnSubscribeToInstMgrPrepareToInstallEvents();
                    StopUpdateTimer();
                    // Clear_DataCopied resets all three data-copied labels and the discovery bar,
                    // not only the ones for the operation that finished.
                    Clear_DataCopied();
                    break;
                case StatusEventType.PnPConnectStart:
                    // The PnP timer starts on the manager's start event, not on the Listen click.
                    // Because it replaces m_updateTimer, a later StopUpdateTimer stops this one.
                    StartPnPUpdateTimer();
                    Clear_DataCopied();
                    break;
                case StatusEventType.PnPConnectComplete:
                    UnSubscribeToPnPConnectEvents();
                    StopUpdateTimer();
                    Clear_DataCopied();
                    break;
                case StatusEventType.PnPDisconnect:
                    // A disconnect is handled like a completed connect: listening ends, the timer
                    // stops and the counters reset. Here the timer may never have started, which
                    // is why StopUpdateTimer checks for null.
                    UnSubscribeToPnPConnectEvents();
                    StopUpdateTimer();
                    Clear_DataCopied();
                    break;
                case StatusEventType.NetworkDeviceDiscoveryComplete:
                    // Discovery started no timer and used no data-copied label, so this case only
                    // unsubscribes.
                    UnSubscribeToNetworkConnectEvents();
                    break;
                case StatusEventType.InstallComplete:
                    UnSubscribeToInstMgrInstallEvents();
                    StopUpdateTimer();
                    Clear_DataCopied();
                    break;
                case StatusEventType.UninstallComplete:
                    // Uninstall started no timer, so this case only drops the subscriptions.
                    UnSubscribeToInstMgrUninstallEvents();
                    break;
                default:
                    break;
            }

            UpdateCompletionEventInfo(eventData, /*invoked=*/true);
        }

        /// <summary>
        /// Dispatcher.Invoke runs the delegate on the UI thread and blocks the calling thread until
        /// it finishes. An exception thrown inside the delegate comes back to this caller and is
        /// logged here, not raised.
        /// </summary>
        private void UpdateStatusEventInfo(StatusEventData eventData, bool invoked)
        {
            try
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(delegate()
                {
                    // The event text is appended, so the box accumulates a running log of every
                    // status and completion event until Clear or Reset empties it.
                    TextBox_StatusEvents.Text += eventData.ToString(true);
                    TextBox_NumEvents.Text = m_eventCount.ToString();

                    // The case labels are the completion event types, but the percentages shown
                    // come from the manager's percent properties read now, not from the event
                    // data.
                    switch (eventData.EventType)
                    {
                        case StatusEventType.PrepareToInstallComplete:
                            TextBox_PrepareToInstall_PercentComplete.Text =
                                m_installManager.PrepareToInstallPercentComplete.ToString();
                            ProgressBar_PrepareToInstall.Value =
                                m_installManager.PrepareToInstallPercentComplete;
                            m_logger.LogVerbose("PrepareToInstall Percent Complete : " + ProgressBar_PrepareToInstall.Value, LogCat.UserInterface_Test_WPF, LogVerb.Verbose);
                            break;

                        case StatusEventType.PnPConnectComplete:
                            TextBox_PnP_PercentComplete.Text =
                                m_installManager.PnPPercentComplete.ToString();
                            ProgressBar_PnP.Value =
                                m_installManager.PnPPercentComplete;
                            m_logger.LogVerbose("Plug and Play Percent Complete : " + ProgressBar_PnP.Value, LogCat.UserInterface_Test_WPF, LogVerb.Verbose);
                            break;

                        case StatusEventType.InstallComplete:
                            TextBox_Install_PercentComplete.Text =
                                m_installManager.InstallPercentComplete.ToString();
                            ProgressBar_Install.Value =
                                m_installManager.InstallPercentComplete;
                            m_logger.LogVerbose("Install Percent Complete : " + ProgressBar_Install.Value, LogCat.UserInterface_Test_WPF, LogVerb.Verbose);
                            break;

                        // Discovery has no percent text box, so only its progress bar and the log
                        // are updated.
                        case StatusEventType.NetworkDeviceDiscoveryComplete:
                            ProgressBar_NetworkDiscovery.Value = 
                                m_installManager.NetworkDeviceDiscoveryPercentComplete;
                            m_logger.LogVerbose("Network Dicovery Percent Complete : " + ProgressBar_NetworkDiscovery.Value, LogCat.UserInterface_Test_WPF, LogVerb.Verbose);
                            break;

                        case StatusEventType.UninstallComplete:
                            TextBox_Uninstall_PercentComplete.Text =
                                m_installManager.UninstallPercentComplete.ToString();
                            ProgressBar_Uninstall.Value =
                                m_installManager.UninstallPercentComplete;
                            m_logger.LogVerbose("UniInstall Percent Complete : " + ProgressBar_Uninstall.Value, LogCat.UserInterface_Test_WPF, LogVerb.Verbose);
                            break;

                        default:
                            break;
                    }
                }));
            }
            catch (Exception e)
            {
                m_logger.LogVerbose("Test U/I UpdateStatusEventInfo Exception: " + e.Message, LogCat.UserInterface_Test_WPF, LogVerb.Verbose);
            }
        }

        /// <summary>
        /// Timer callbacks run on a thread-pool thread, so each one reads the manager's
        /// DataTransfered and writes it through the Dispatcher. The state argument is not used.
        /// </summary>
        private void UpdatePrepareToInstall_DataCopied(Object p_state)
        {
            try
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(delegate()
                {
                    TextBox_PrepareToInstall_DataCopiedValue.Content = m_installManager.DataTransfered;
                }));
            }
            catch (Exception e)
            {
                m_logger.LogVerbose("Test U/I UpdatePrepareToInstall_DataCopied Exception: " + e.Message, LogCat.UserInterface_Test_WPF, LogVerb.Verbose);
            }
        }
        /// <summary>
        /// Same as the prepare-to-install callback, but it writes the install label. All three
        /// data-copied callbacks read the same DataTransfered property.
        /// </summary>
        private void UpdateInstall_DataCopied(Object p_state)
        {
            try
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(delegate()
                {
                    TextBox_Install_DataCopiedValue.Content = m_installManager.DataTransfered;
                }));
            }
            catch (Exception e)
            {
                m_logger.LogVerbose("Test U/I UpdateInstall_DataCopied Exception: " + e.Message, LogCat.UserInterface_Test_WPF, LogVerb.Verbose);
            }
        }
        /// <summary>
        /// Runs every 250 ms from PnPConnectStart until PnPConnectComplete or PnPDisconnect stops
        /// the timer.
        /// </summary>
        private void UpdatePnP_DataCopied(Object p_state)
        {
            try
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(delegate()
                {
                    TextBox_PnP_DataCopiedValue.Content = m_installManager.DataTransfered;
                }));
            }
            catch (Exception e)
            {
                m_logger.LogVerbose("Test U/I UpdatePnP_DataCopied Exception: " + e.Message, LogCat.UserInterface_Test_WPF, LogVerb.Verbose);
            }
        }
        /// <summary>
        /// Polls the discovery percentage onto the progress bar. No code shown here starts a timer
        /// with this callback.
        /// </summary>
        private void UpdateNetwork_DiscoveryProgress(Object p_state)
        {
            try
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(delegate()
                {
                    ProgressBar_NetworkDiscovery.Value = m_installManager.NetworkDeviceDiscoveryPercentComplete;
                }));
            }
            catch (Exception e)
            {
                m_logger.LogVerbose("Test U/I UpdateNetwork_DiscoveryProgress Exception: " + e.Message, LogCat.UserInterface_Test_WPF, LogVerb.Verbose);
            }
        }

        /// <summary>
        /// Resets every data-copied label to "0" and the discovery bar to 0 in one Dispatcher call,
        /// whichever operation finished.
        /// </summary>
        private void Clear_DataCopied()
        {
            try
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(delegate()
                {
                    TextBox_PrepareToInstall_DataCopiedValue.Content = "0";
                    TextBox_PnP_DataCopiedValue.Content = "0";
                    TextBox_Install_DataCopiedValue.Content = "0";
                    ProgressBar_NetworkDiscovery.Value = 0;
                }));
            }
            catch (Exception e)
            {
                m_logger.LogVerbose("Test U/I Clear_DataCopied Exception: " + e.Message, LogCat.UserInterface_Test_WPF, LogVerb.Verbose);
            }
        }

        /// <summary>
        /// A Timer built with only a callback does not fire until Change is called. Change(250,
        /// 250) makes the first tick come after 250 ms and then every 250 ms.
        /// </summary>
        private void StartPrepareToInstallUpdateTimer()
        {
            m_logger.LogVerbose("Timer Started:  PrepareToInstall...", LogCat.UserInterface_Test_WPF, LogVerb.Verbose);
            // Assigning a new timer replaces the field. StopUpdateTimer can reach only the timer
            // most recently started here.
            m_updateTimer = new System.Threading.Timer(new System.Threading.TimerCallback(UpdatePrepareToInstall_DataCopied));
            m_updateTimer.Change(250, 250);
        }
        /// <summary>
        /// Same polling as prepare to install, but the callback writes the install data-copied
        /// label.
        /// </summary>
        private void StartInstallUpdateTimer()
        {
            m_logger.LogVerbose("Timer Started:  Install...", LogCat.UserInterface_Test_WPF, LogVerb.Verbose);
            m_updateTimer = new System.Threading.Timer(new System.Threading.TimerCallback(UpdateInstall_DataCopied));
            m_updateTimer.Change(250, 250);
        }
        /// <summary>
        /// Called from the completion handler when PnPConnectStart arrives, not from a button.
        /// </summary>
        private void StartPnPUpdateTimer()
        {
            m_logger.LogVerbose("Timer Started:  Install...", LogCat.UserInterface_Test_WPF, LogVerb.Verbose);
            m_updateTimer = new System.Threading.Timer(new System.Threading.TimerCallback(UpdatePnP_DataCopied));
            m_updateTimer.Change(250, 250);
        }
        private void StartNetworkUpdateTimer()
        {
            m_logger.LogVerbose("Timer Started:  Install...", LogCat.UserInterface_Test_WPF, LogVerb.Verbose);
            m_updateTimer = new System.Threading.Timer(new System.Threading.TimerCallback(UpdateNetwork_DiscoveryProgress));
            m_updateTimer.Change(250, 250);
        }

        /// <summary>
        /// Does nothing to the timer when none has been started yet, as on a PnP disconnect
        /// that comes before any connect.
        /// </summary>
        private void StopUpdateTimer()
        {
            m_logger.LogVerbose("Timer Stopped...", LogCat.UserInterface_Test_WPF, LogVerb.Verbose);
            // Dispose stops further ticks from being scheduled. A callback already queued may
            // still run once and write one more value.
            if (m_updateTimer != null)
            {
                m_updateTimer.Dispose();
            }
        }

        /// <summary>
        /// Fills the percentage display to 100 and re-enables the button that its click handler
        /// disabled. The completion event is the only place these buttons become usable again.
        /// </summary>
        private void UpdateCompletionEventInfo(CompletionEventData eventData, bool invoked)
        {
            try
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(delegate()
                {
                    // Uses the parameterless ToString of the completion data, while the status
                    // handler calls ToString(true). Both append to the same running event text.
                    TextBox_StatusEvents.Text += eventData.ToString();
                    TextBox_NumEvents.Text = m_eventCount.ToString();

                    switch (eventData.EventType)
                    {
                        case StatusEventType.PrepareToInstallComplete:
                            TextBox_PrepareToInstall_PercentComplete.Text = "100";
                            ProgressBar_PrepareToInstall.Value = 100;
                            // Lets Prepare to Install be clicked again, since its click handler
                            // disabled it.
                            Button_PrepareToInstall.IsEnabled = true;
                            break;

                        case StatusEventType.PnPConnectComplete:
                            TextBox_PnP_PercentComplete.Text = "100";
                            ProgressBar_PnP.Value = 100;
                            // The Listen button was disabled when listening began, and completion
                            // restores it.
                            Button_ListenForPnPEvents.IsEnabled = true;
                            Button_StopListeningForPnPEvents.IsEnabled = true;
                            break;

                        case StatusEventType.PnPDisconnect:
                            // A disconnect re-enables only Listen and leaves the PnP percentage
                            // and progress bar as they were.
                            Button_ListenForPnPEvents.IsEnabled = true;
                            break;

                        case StatusEventType.InstallComplete:
                            TextBox_Install_PercentComplete.Text = "100";
                            ProgressBar_Install.Value = 100;
                            Button_Install.IsEnabled = true;
                            break;

                        // The NetworkDeviceDiscoveryComplete event has no case here, so for it
                        // only the event text and count change.
                        case StatusEventType.UninstallComplete:
                            TextBox_Uninstall_PercentComplete.Text = "100";
                            ProgressBar_Uninstall.Value = 100;
                            Button_Uninstall.IsEnabled = true;
                            break;

                        default:
                            break;
                    }
                }));
            }
            catch (Exception e)
            {
                m_logger.LogVerbose("Test U/I UpdateCompletionEventInfo Exception: " + e.Message, LogCat.UserInterface_Test_WPF, LogVerb.Verbose);
            }
        }

        #endregion

        #region U/I Event Handlers

        /// <summary>
        /// Close ends this window. Subscriptions and any running timer are not released first.
        /// </summary>
        private void Button_Exit_Click(object sender, RoutedEventArgs e)
        {
            UpdateLastClicked(sender);

            Close();
        }

        /// <summary>
        /// Calls Initialize and shows its status. Only a FinishedNoError result replaces the
        /// features-to-install list with a new empty one. On any other status the old list,
        /// possibly null, is kept.
        /// </summary>
        private void Button_Initialize_Click(object sender, RoutedEventArgs e)
        {
            UpdateLastClicked(sender);

            // initialize
            ReturnStatusType result = m_installManager.Initialize();

            // Equals compares the enum values, so every status other than FinishedNoError keeps
            // the old selection list.
            if (result.Equals(ReturnStatusType.FinishedNoError))
            {
                m_featuresToInstallList = new List<CustomerVisibleFeature>();
            }

            TextBox_ReturnStatus.Text = result.ToString();
        }

        private void Button_Clear_Click(object sender, RoutedEventArgs e)
        {
            UpdateLastClicked(sender);

            ClearAllControls();
        }

        /// <summary>
        /// Clear only empties the display, while Reset also drops cached flags, the event count and
        /// all three feature lists.
        /// </summary>
        private void Button_Reset_Click(object sender, RoutedEventArgs e)
        {
            UpdateLastClicked(sender);

            ClearAllControls();
            ResetAllObjects();
        }

        /// <summary>
        /// Reads the five manager flags into the cached fields and shows them one per line, each
        /// line ending in CRLF.
        /// </summary>
        private void Button_Read_Flags_Click(object sender, RoutedEventArgs e)
        {
            UpdateLastClicked(sender);
            TextBox_ReturnStatus.Clear();

            // The builder starts with the first label, so the chain below appends the
            // IsInitialized value directly after it.
            StringBuilder sbFlagData = new StringBuilder("IsInitialized = ");
            try
            {
                // If any getter throws, the fields read before it keep their new values, the flag
                // box keeps its old text, and only the exception message is shown.
                m_isInitialized = m_installManager.IsInitialized;
                m_isRebootNeeded = m_installManager.IsRebootNeeded;
                m_isRelaunch = m_installManager.IsReLaunch;
                m_isUninstall = m_installManager.IsUninstall;
                m_isUpgrade = m_installManager.IsUpgrade;
                sbFlagData.Append(m_isInitialized.ToString()).Append("\r\n")
                    .Append("IsRebootNeeded = ").Append(m_isRebootNeeded.ToString()).Append("\r\n")
                    .Append("IsRelaunch = ").Append(m_isRelaunch.ToString()).Append("\r\n")
                    .Append("IsUninstall = ").Append(m_isUninstall.ToString()).Append("\r\n")
                    .Append("IsUpgrade = ").Append(m_isUpgrade.ToString()).Append("\r\n");
                TextBox_FlagData.Text = sbFlagData.ToString();
            }
            catch (Exception exc)
            {
                TextBox_ReturnStatus.Text = exc.Message;
            }
        }

        private void Button_GetProductInfo_Click(object sender, RoutedEventArgs e)
        {
            UpdateLastClicked(sender);

            try
            {
                // If ProductInfo is null, reading Title throws a NullReferenceException. The catch
                // block shows that message as the status.
                TextBox_ReturnStatus.Text = m_installManager.ProductInfo.Title;
            }
            catch (Exception exc)
            {
                TextBox_ReturnStatus.Text = exc.Message;
            }
        }

        /// <summary>
        /// Shows how many navigation pages the manager returns, or a separate message when the list
        /// is null, so an empty list ("0 Nav pages returned.") can be told apart from none.
        /// </summary>
        private void Button_GetNavigationPages_Click(object sender, RoutedEventArgs e)
        {
            UpdateLastClicked(sender);

            try
            {
                List<NavigationPageItem> navPages = m_installManager.NavigationPages;
                if (navPages != null)
                {
                    TextBox_ReturnStatus.Text = navPages.Count + " Nav pages returned.";
                }
                else
                {
                    TextBox_ReturnStatus.Text = "Null Nav page list.";
                }
            }
            catch (Exception exc)
            {
                TextBox_ReturnStatus.Text = exc.Message;
            }
        }

        /// <summary>
        /// The list is read and then left unused, so this button shows only an empty status, or the
        /// message if the getter throws.
        /// </summary>
        private void Button_GetSystemChecks_Click(object sender, RoutedEventArgs e)
        {
            UpdateLastClicked(sender);

            try
            {
                List<SystemCheckClassificationType> scList = m_installManager.SystemChecks;
                TextBox_ReturnStatus.Text = "";
            }
            catch (Exception exc)
            {
                TextBox_ReturnStatus.Text = exc.Message;
            }
        }

        private void Button_RunSystemChecks_Click(object sender, RoutedEventArgs e)
        {
            UpdateLastClicked(sender);

            try
            {
                // The meaning of the false argument is defined by the manager; it is passed
                // unchanged.
                ReturnStatusType result = m_installManager.RunSystemChecks(false);
                TextBox_ReturnStatus.Text = result.ToString();
            }
            catch (Exception exc)
            {
                TextBox_ReturnStatus.Text = exc.Message;
            }
        }

        /// <summary>
        /// Asks the manager which features it can install. Every feature goes into the recommended
        /// list, and critical ones also go into the minimum list.
        /// </summary>
        private void Button_GetFeaturesSupported_Click(object sender, RoutedEventArgs e)
        {
            UpdateLastClicked(sender);
            TextBox_ReturnStatus.Clear();

            try
            {
                List<CustomerVisibleFeature> featuresSupported = m_installManager.InstallFeaturesAvailable;
                // A null list throws on Count and its message lands in the status box. An empty
                // list shows a message and leaves both stored lists as they were.
                if (featuresSupported.Count > 0)
                {
                    StringBuilder sb = new StringBuilder();
                    m_recommendedFeatureList = new List<CustomerVisibleFeature>();
                    m_minimumFeatureList = new List<CustomerVisibleFeature>();

                    // Enabled whenever at least one feature exists. No code in this window
                    // disables it again, apart from state kept by the control itself.
                    RadioButton_SelectRecommended.IsEnabled = true;
                    foreach (CustomerVisibleFeature item in featuresSupported)
                    {
                        m_recommendedFeatureList.Add(item);

                        if (item.IsCritical)
                        {
                            m_minimumFeatureList.Add(item);
                        }

                        sb.Append(item.Name).Append("\r\n");
                    }

                    // Minimum is offered only if it would differ from Recommended. For example,
                    // with 5 features of which 2 are critical, the counts are 5 and 2 and Minimum
                    // is enabled. With all 5 critical, the counts are equal and Minimum keeps its
                    // previous state.
                    if (!m_recommendedFeatureList.Count.Equals(m_minimumFeatureList.Count))
                    {
                        RadioButton_SelectMinimum.IsEnabled = true;
                    }

                    TextBox_FeaturesSupported.Text = sb.ToString();
                }
                else
                {
                    TextBox_FeaturesSupported.Text = "No Features available to install.";
                }
            }
            catch (Exception exc)
            {
                TextBox_ReturnStatus.Text = exc.Message;
            }
        }

        /// <summary>
        /// Copies every recommended feature into the features-to-install list and lists their
        /// names. Nothing reaches the manager until Set Features to Install is clicked.
        /// </summary>
        private void RadioButton_SelectRecommended_Checked(object sender, RoutedEventArgs e)
        {
            UpdateLastClicked(sender);

            TextBox_FeaturesSelected.Clear();
            // clear the list and build a new one
            m_featuresToInstallList.Clear();
            // A null or empty recommended list leaves the selection empty, because the Clear above
            // has already run.
            if (m_recommendedFeatureList != null)
            {
                if (m_recommendedFeatureList.Count > 0)
                {
                    StringBuilder sb = new StringBuilder();

                    foreach (CustomerVisibleFeature item in m_recommendedFeatureList)
                    {
                        sb.Append(item.Name).Append("\r\n");
                        m_featuresToInstallList.Add(item);
                    }
                    TextBox_FeaturesSelected.Text = sb.ToString();
                }
            }
        }

        /// <summary>
        /// Same as the Recommended handler but with the critical-only list. Checking either radio
        /// button replaces whatever the other one put in the shared list.
        /// </summary>
        private void RadioButton_SelectMinimum_Checked(object sender, RoutedEventArgs e)
        {
            UpdateLastClicked(sender);

            TextBox_FeaturesSelected.Clear();
            // clear the list and build a new one
            m_featuresToInstallList.Clear();
            if (m_minimumFeatureList != null)
            {
                if (m_minimumFeatureList.Count > 0)
                {
                    StringBuilder sb = new StringBuilder();

                    foreach (CustomerVisibleFeature item in m_minimumFeatureList)
                    {
                        sb.Append(item.Name).Append("\r\n");
                        m_featuresToInstallList.Add(item);
                    }

                    TextBox_FeaturesSelected.Text = sb.ToString();
                }
            }
        }

        /// <summary>
        /// Hands the current selection list to the manager. If neither Initialize succeeded nor
        /// Reset ran, the value passed is null. Any rejection by the setter appears only as its
        /// exception message.
        /// </summary>
        private void Button_SetFeaturesToInstall_Click(object sender, RoutedEventArgs e)
        {
            UpdateLastClicked(sender);
            TextBox_ReturnStatus.Clear();

            try
            {
                m_installManager.InstallFeaturesSelected = m_featuresToInstallList;
            }
            catch (Exception exc)
            {
                TextBox_ReturnStatus.Text = exc.Message;
            }
        }

        /// <summary>
        /// Reads the selection back from the manager and lists one name per line.
        /// </summary>
        private void Button_GetFeaturesToInstall_Click(object sender, RoutedEventArgs e)
        {
            UpdateLastClicked(sender);
            TextBox_ReturnStatus.Clear();

            try
            {
                // Null and empty results are shown as "<null>" and "<empty>".
                List<CustomerVisibleFeature> featuresToIns = m_installManager.InstallFeaturesSelected;
                StringBuilder sb = new StringBuilder();
                if (featuresToIns != null)
                {
                    if (featuresToIns.Count > 0)
                    {
                        foreach (CustomerVisibleFeature item in featuresToIns)
                        {
                            sb.Append(item.Name).Append("\r\n");
                        }
                    }
                    else
                    {
                        sb.Append("<empty>");
                    }
                }
                else
                {
                    sb.Append("<null>");
                }


                TextBox_FeaturesToInstall.Text = sb.ToString();
            }
            catch (Exception exc)
            {
                TextBox_ReturnStatus.Text = exc.Message;
            }
        }

        /// <summary>
        /// Prepare to install: the button is disabled until PrepareToInstallComplete re-enables it.
        /// Subscribing and starting the timer come before the call, so events and transfer progress
        /// raised while the call runs are already handled.
        /// </summary>
        private void Button_PrepareToInstall_Click(object sender, RoutedEventArgs e)
        {
            UpdateLastClicked(sender);
            TextBox_ReturnStatus.Clear();

            Button_PrepareToInstall.IsEnabled = false;

            try
            {
                SubscribeToInstMgrPrepareToInstallEvents();
                StartPrepareToInstallUpdateTimer();

                // The status shown is the immediate return of the call. Later progress and
                // completion arrive through the subscribed events.
                ReturnStatusType result = m_installManager.PrepareToInstall(true);
                TextBox_ReturnStatus.Text = result.ToString();
            }
            catch (Exception exc)
            {
                TextBox_ReturnStatus.Text = exc.Message;
            }
        }

        /// <summary>
        /// Lists every connection type the manager supports and enables the radio button for each
        /// USB or NWK entry. Other types are listed but get no radio button.
        /// </summary>
        private void Button_GetConnectionsSupported_Click(object sender, RoutedEventArgs e)
        {
            UpdateLastClicked(sender);
            TextBox_ReturnStatus.Clear();

            try
            {
                List<DeviceConnectionType> connSupported = m_installManager.ConnectionsSupported;
                StringBuilder sb = new StringBuilder();
                if (connSupported != null)
                {
                    // Only enabling happens here. A type the manager no longer reports keeps its
                    // radio button enabled until ClearAllControls disables it.
                    foreach (DeviceConnectionType item in connSupported)
                    {
                        sb.Append(item.ToString()).Append("\r\n");

                        switch (item)
                        {
                            case DeviceConnectionType.USB:
                                RadioButton_SelectUSB.IsEnabled = true;
                                break;
                            case DeviceConnectionType.NWK:
                                RadioButton_SelectNetwork.IsEnabled = true;
                                break;
                            default:
                                break;
                        }
                    }
                }
                else
                {
                    sb.Append("<null>");
                }

                TextBox_ConnectionsSupported.Text = sb.ToString();
            }
            catch (Exception exc)
            {
                TextBox_ReturnStatus.Text = exc.Message;
            }
        }

        /// <summary>
        /// Sends the checked connection type to the manager. USB is tested first, and with neither
        /// checked the manager is left unchanged and a message is shown.
        /// </summary>
        private void Button_SetConnectionsSelected_Click(object sender, RoutedEventArgs e)
        {
            UpdateLastClicked(sender);
            TextBox_ReturnStatus.Clear();

            try
            {
                // IsChecked is a nullable bool. Value throws if it is null, and that message ends
                // up in the status box through the catch.
                if (RadioButton_SelectUSB.IsChecked.Value)
                {
                    m_installManager.ConnectionSelection = DeviceConnectionType.USB;
                }
                else if (RadioButton_SelectNetwork.IsChecked.Value)
                {
                    m_installManager.ConnectionSelection = DeviceConnectionType.NWK;
                }
                else
                {
                    TextBox_ReturnStatus.Text = "No connection selected.";
                }
            }
            catch (Exception exc)
            {
                TextBox_ReturnStatus.Text = exc.Message;
            }

        }

        /// <summary>
        /// Shows the manager's current connection selection as text, even if it was never set from
        /// this window.
        /// </summary>
        private void Button_GetConnectionsSelected_Click(object sender, RoutedEventArgs e)
        {
            UpdateLastClicked(sender);
            TextBox_ReturnStatus.Clear();

            try
            {
                DeviceConnectionType connSelected = m_installManager.ConnectionSelection;
                TextBox_ConnectionSelected.Text = connSelected.ToString();
            }
            catch (Exception exc)
            {
                TextBox_ReturnStatus.Text = exc.Message;
            }
        }

        /// <summary>
        /// Shows the status returned by SuppressPnPEvents. Unsuppress, below, is its counterpart.
        /// </summary>
        private void Button_SuppressPnP_Click(object sender, RoutedEventArgs e)
        {
            UpdateLastClicked(sender);
            TextBox_ReturnStatus.Clear();

            try
            {
                ReturnStatusType result = m_installManager.SuppressPnPEvents();
                TextBox_ReturnStatus.Text = result.ToString();
            }
            catch (Exception exc)
            {
                TextBox_ReturnStatus.Text = exc.Message;
            }
        }

        private void Button_UnsuppressPnP_Click(object sender, RoutedEventArgs e)
        {
            UpdateLastClicked(sender);
            TextBox_ReturnStatus.Clear();

            try
            {
                ReturnStatusType result = m_installManager.UnSuppressPnPEvents();
                TextBox_ReturnStatus.Text = result.ToString();
            }
            catch (Exception exc)
            {
                TextBox_ReturnStatus.Text = exc.Message;
            }
        }

        /// <summary>
        /// The Listen button stays disabled until PnPConnectComplete or PnPDisconnect re-enables
        /// it. Stop Listening stays enabled, so listening can be stopped.
        /// </summary>
        private void Button_ListenForPnPEvents_Click(object sender, RoutedEventArgs e)
        {
            // Listen stays disabled until PnPConnectComplete or PnPDisconnect re-enables it
            // through UpdateCompletionEventInfo.
            UpdateLastClicked(sender);
            TextBox_ReturnStatus.Clear();

            Button_ListenForPnPEvents.IsEnabled = false;
            Button_StopListeningForPnPEvents.IsEnabled = true;

            try
            {
                // Subscribing before ListenForPnPEvents means a PnPConnectStart raised during the
                // call still starts the PnP timer.
                SubscribeToPnPConnectEvents();
                ReturnStatusType result = m_installManager.ListenForPnPEvents();
                TextBox_ReturnStatus.Text = result.ToString();
            }
            catch (Exception exc)
            {
                TextBox_ReturnStatus.Text = exc.Message;
            }
        }
        /// <summary>
        /// Only asks the manager to stop. Unsubscribing, stopping the timer and re-enabling Listen
        /// happen here only when the manager raises PnPConnectComplete or PnPDisconnect.
        /// </summary>
        private void Button_StopListeningForPnPEvents_Click(object sender, RoutedEventArgs e)
        {
            UpdateLastClicked(sender);
            TextBox_ReturnStatus.Clear();

            try
            {
                ReturnStatusType result = m_installManager.StopListeningForPnPEvents();
                TextBox_ReturnStatus.Text = result.ToString();
            }
            catch (Exception exc)
            {
                TextBox_ReturnStatus.Text = exc.Message;
            }
        }

        /// <summary>
        /// Install follows the same order as prepare to install: disable the button, subscribe,
        /// start the install timer, then call. InstallComplete undoes each of these steps.
        /// </summary>
        private void Button_Install_Click(object sender, RoutedEventArgs e)
        {
            UpdateLastClicked(sender);
            TextBox_ReturnStatus.Clear();

            Button_Install.IsEnabled = false;

            try
            {
                SubscribeToInstMgrInstallEvents();
                StartInstallUpdateTimer();

                // No network printer is passed.
                ReturnStatusType result = m_installManager.Install(true, null);
                TextBox_ReturnStatus.Text = result.ToString();
            }
            catch (Exception exc)
            {
                TextBox_ReturnStatus.Text = exc.Message;
            }
        }

        /// <summary>
        /// Makes no manager call and only empties the status box.
        /// </summary>
        private void Button_FinishInstall_Click(object sender, RoutedEventArgs e)
        {
            UpdateLastClicked(sender);
            TextBox_ReturnStatus.Clear();

            try
            {
                TextBox_ReturnStatus.Text = String.Empty;
            }
            catch (Exception exc)
            {
                TextBox_ReturnStatus.Text = exc.Message;
            }
        }

        private void Button_GetFeaturesInstalled_Click(object sender, RoutedEventArgs e)
        {
            UpdateLastClicked(sender);
            TextBox_ReturnStatus.Clear();

            try
            {
                List<CustomerVisibleFeature> testList = new List<CustomerVisibleFeature>();
            }
            catch (Exception exc)
            {
                TextBox_ReturnStatus.Text = exc.Message;
            }
        }

        /// <summary>
        /// Reads the four network flags into their cached fields and shows them one per line, in
        /// the same way as Read Flags.
        /// </summary>
        private void Button_ReadNetworkFlags_Click(object sender, RoutedEventArgs e)
        {
            UpdateLastClicked(sender);
            TextBox_ReturnStatus.Clear();

            StringBuilder sbFlagData = new StringBuilder("IsFireWallEnabled = ");
            try
            {
                // As in Read Flags, a throwing getter leaves earlier fields updated and the
                // network flag box unchanged.
                m_isFireWallEnabled = m_installManager.IsFireWallEnabled;
                m_isIPv4Available = m_installManager.IsIPv4Available;
                m_isIPv6Available = m_installManager.IsIPv6Available;
                m_isNetworkDeviceDiscoveryDone = m_installManager.IsNetworkDeviceDiscoveryDone;
                sbFlagData.Append(m_isFireWallEnabled.ToString()).Append("\r\n")
                    .Append("IsIPv4Available = ").Append(m_isIPv4Available.ToString()).Append("\r\n")
                    .Append("IsIPv6Available = ").Append(m_isIPv6Available.ToString()).Append("\r\n")
                    .Append("IsNetworkDeviceDiscoveryDone = ").Append(m_isNetworkDeviceDiscoveryDone.ToString()).Append("\r\n");
                TextBox_NetworkFlagData.Text = sbFlagData.ToString();
            }
            catch (Exception exc)
            {
                TextBox_ReturnStatus.Text = exc.Message;
            }

        }

        /// <summary>
        /// The discovery radio handlers only set the type used by the next Start Discovery. They do
        /// not call UpdateLastClicked, so the last-clicked box does not change.
        /// </summary>
        private void RadioButton_IPv4Address_Checked(object sender, RoutedEventArgs e)
        {
            m_discoveryType = DeviceDiscoveryType.IPv4Address;
        }
        private void RadioButton_IPv6Address_Checked(object sender, RoutedEventArgs e)
        {
            m_discoveryType = DeviceDiscoveryType.IPv6Address;
        }
        private void RadioButton_Hostname_Checked(object sender, RoutedEventArgs e)
        {
            m_discoveryType = DeviceDiscoveryType.Hostname;
        }
        private void RadioButton_HardwareAddress_Checked(object sender, RoutedEventArgs e)
        {
            m_discoveryType = DeviceDiscoveryType.HardwareAddress;
        }
        private void RadioButton_All_Checked(object sender, RoutedEventArgs e)
        {
            m_discoveryType = DeviceDiscoveryType.All;
        }

        /// <summary>
        /// Starts network discovery with the two text boxes and the chosen discovery type. The
        /// progress bar, found count and printer list are reset first, so results from an earlier
        /// run do not mix with the new one.
        /// </summary>
        private void Button_StartDiscovery_Click(object sender, RoutedEventArgs e)
        {
            UpdateLastClicked(sender);
            TextBox_ReturnStatus.Clear();

            ProgressBar_NetworkDiscovery.Value = 0;
            TextBox_PrintersFound.Text = string.Empty;

            try
            {
                // Only NetworkDeviceDiscoveryComplete ends this subscription. Stopping discovery
                // through the Stop button unsubscribes only if the manager raises that event.
                SubscribeToNetworkConnectEvents();
                ListBox_NetworkPrinters.Items.Clear();
                ReturnStatusType result = m_installManager.StartNetworkDeviceDiscovery(
                    TextBox_SearchString.Text,
                    TextBox_InputString.Text,
                    m_discoveryType);

                TextBox_ReturnStatus.Text = result.ToString();
            }
            catch (Exception exc)
            {
                TextBox_ReturnStatus.Text = exc.Message;
            }
        }

        /// <summary>
        /// Asks the manager to stop discovery and then shows its current percentage.
        /// </summary>
        private void Button_StopDiscovery_Click(object sender, RoutedEventArgs e)
        {
            UpdateLastClicked(sender);
            TextBox_ReturnStatus.Clear();

            try
            {
                ReturnStatusType result = m_installManager.StopNetworkDeviceDiscovery();
                TextBox_ReturnStatus.Text = result.ToString();
            }
            catch (Exception exc)
            {
                TextBox_ReturnStatus.Text = exc.Message;
            }

            // This read is outside the try block, so the bar is updated whether the stop call
            // succeeded or threw.
            ProgressBar_NetworkDiscovery.Value = m_installManager.NetworkDeviceDiscoveryPercentComplete;
        }

        /// <summary>
        /// Fetches the discovered devices, shows their count and wraps each one in a DeviceData for
        /// the list box. The list box is emptied first, so a failed fetch leaves it empty.
        /// </summary>
        private void Button_GetDiscoveredDevices_Click(object sender, RoutedEventArgs e)
        {
            UpdateLastClicked(sender);
            TextBox_ReturnStatus.Clear();

            try
            {
                ListBox_NetworkPrinters.Items.Clear();
                m_discoveredDevices = m_installManager.GetDiscoveredNetworkDevices();
                // A null result throws here. The catch block shows the message and the cleared
                // list box stays empty.
                TextBox_PrintersFound.Text = m_discoveredDevices.Count.ToString();
                foreach (Installer_NetworkPrinter device in m_discoveredDevices)
                {
                    ListBox_NetworkPrinters.Items.Add(new DeviceData(device));
                }
                // A fixed text written after every device has been added, not a status returned by
                // the manager.
                TextBox_ReturnStatus.Text = "FinishedSuccess";
            }
            catch (Exception exc)
            {
                TextBox_ReturnStatus.Text = exc.Message;
            }
        }

        /// <summary>
        /// Asks the manager to build a print path for the selected discovered printer.
        /// </summary>
        private void Button_BuildIPPrintPath_Click(object sender, RoutedEventArgs e)
        {
            UpdateLastClicked(sender);
            TextBox_ReturnStatus.Clear();

            try
            {
                // CurrentPosition is the position of the list box's items view. A negative value
                // means there is no current item, so the prompt is shown instead of calling the
                // manager.
                if (ListBox_NetworkPrinters.Items.CurrentPosition >= 0)
                {
                    // The cast assumes the list box holds only DeviceData items, which
                    // Button_GetDiscoveredDevices_Click is the one to add. A null SelectedItem
                    // makes the next line throw, and the catch shows the message.
                    DeviceData myDevice = (DeviceData)ListBox_NetworkPrinters.SelectedItem;
                    Installer_NetworkPrinter printer = myDevice.device;
                    ReturnStatusType result = m_installManager.BuildNetworkPrintPath(printer);
                    TextBox_ReturnStatus.Text = result.ToString();
                }
                else
                {
                    TextBox_ReturnStatus.Text = "It might help if you select something...";
                }
            }
            catch (Exception exc)
            {
                TextBox_ReturnStatus.Text = exc.Message;
            }
        }

        /// <summary>
        /// Reads the discovery percentage on demand, for when no timer is polling it, and reports a
        /// fixed success text.
        /// </summary>
        private void Button_GetProgress_Click(object sender, RoutedEventArgs e)
        {
            UpdateLastClicked(sender);
            TextBox_ReturnStatus.Clear();

            try
            {
                ProgressBar_NetworkDiscovery.Value = m_installManager.NetworkDeviceDiscoveryPercentComplete;
                TextBox_ReturnStatus.Text = "FinishedSuccess";
            }
            catch (Exception exc)
            {
                TextBox_ReturnStatus.Text = exc.Message;
            }
        }

        private void Button_GetPrinterPort_Click(object sender, RoutedEventArgs e)
        {
            UpdateLastClicked(sender);
            TextBox_ReturnStatus.Clear();
            try
            {
                // If no current port exists, the property chain throws and the message goes to the
                // status box while the port box keeps its old text.
                TextBox_GetPrinterPort.Text = m_installManager.CurrentNetworkPrinterPort.PortName.ToString();
            }
            catch (Exception exc)
            {
                TextBox_ReturnStatus.Text = exc.Message;
            }            
        }


        /// <summary>
        /// Uninstall disables its button until UninstallComplete re-enables it. Unlike install, it
        /// starts no timer, so no transfer figures are shown while it runs.
        /// </summary>
        private void Button_Uninstall_Click(object sender, RoutedEventArgs e)
        {
            UpdateLastClicked(sender);
            TextBox_ReturnStatus.Clear();
            Button_Uninstall.IsEnabled = false;

            try
            {
                SubscribeToInstMgrUninstallEvents();
                // The status shown is the immediate return of the call. The completion event later
                // sets the percentage to 100 and restores the button.
                ReturnStatusType result = m_installManager.Uninstall(true);

                TextBox_ReturnStatus.Text = result.ToString();
            }
            catch (Exception exc)
            {
                TextBox_ReturnStatus.Text = exc.Message;
            }
        }

        #endregion
    }
}
