/*
 * Builds the tool's single window in code and edits the shared DataStorage singleton through it.
 * Each button calls a DataStorage method, and RefreshLists then refills the lists from storage so
 * the controls mirror it. Selecting a server shows its cameras and transaction sources, and
 * choosing a connection's server fills that connection's camera and source choices. The Test
 * button builds a connection's tests on the UI thread and runs them on a worker thread, with a
 * TestDirector filling the test and error lists. Closing asks to save while storage is marked
 * Updated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using VideoOS.SDK;
using ZalnoLor.AppControls;
using ZalnoLor.Configuration;
using ZalnoLor.Configuration.Properties;

namespace ZalnoLor
{
    /// <summary>
    /// Main window of the configuration tool: video servers, analytics systems, connections and
    /// licence codes kept in DataStorage, saving the settings file, and testing a connection.
    /// </summary>
    public class MainForm : Form
    {
        public delegate void InitializedHandler();

        /// <summary>
        /// Raised once, when the window is first shown.
        /// </summary>
        public static event InitializedHandler InitializedEvent;

        /// <summary>
        /// Created lazily by GetInstance without a lock, so GetInstance belongs on the UI thread
        /// that owns the window.
        /// </summary>
        private static MainForm _instance;

        private ListBox _serverList = new ListBox();
        private TextBox _serverHost = new TextBox();
        private TextBox _serverUser = new TextBox();
        private TextBox _serverPassword = new TextBox { UseSystemPasswordChar = true };
        /// <summary>
        /// DropDownList allows only listed items, and InitializeComponent selects the first one, so
        /// AddServer's cast of SelectedItem has an AuthenticationType to unbox.
        /// </summary>
        private ComboBox _serverAuthentication = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private ListBox _cameraList = new ListBox();
        private ListBox _transactSourceList = new ListBox();
        /// <summary>
        /// Shows the TransactSourceException message when the selected server's transaction sources
        /// can't be read.
        /// </summary>
        private Label _transactSourceError = new Label { AutoSize = true };

        private ListBox _pelnoNixList = new ListBox();
        private TextBox _pelnoNixHost = new TextBox();
        private TextBox _pelnoNixPort = new TextBox();
        private TextBox _pelnoNixUser = new TextBox();
        private TextBox _pelnoNixPassword = new TextBox { UseSystemPasswordChar = true };

        /// <summary>
        /// Items are ConnectionInfo objects; the list shows their Name property.
        /// </summary>
        private ListBox _connectionList = new ListBox { DisplayMember = "Name" };
        private TextBox _connectionName = new TextBox();
        private TextBox _connectionLocation = new TextBox();
        private CheckBox _connectionActive = new CheckBox { Checked = true };
        private CheckBox _connectionAlertImage = new CheckBox();
        /// <summary>
        /// These four combo boxes get an empty first item from Fill, so SelectedItem cast with "as"
        /// to an info type yields null when that item is picked.
        /// </summary>
        private ComboBox _connectionPelnoNix = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private ComboBox _connectionServer = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private ComboBox _connectionCamera = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private ComboBox _connectionTransactSource = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private TextBox _sensorId = new TextBox();
        private TextBox _sensorName = new TextBox();
        private Button _testButton;
        private TestListView _testList = new TestListView { View = View.Details, FullRowSelect = true };
        private ErrorListBox _errorList = new ErrorListBox { DrawMode = DrawMode.OwnerDrawVariable };
        private Label _testResult = new Label { AutoSize = true };
        /// <summary>
        /// Holds the tests of a run in progress and is cleared on the UI thread when the run ends;
        /// OnFormClosing finalizes them if the window closes mid-run.
        /// </summary>
        private List<ConnectionTest> _runningTests;

        private TextBox _softwareLicenseCode = new TextBox();
        private TextBox _connectionLicenseKey = new TextBox();

        public static MainForm GetInstance()
        {
            if (_instance == null)
            {
                _instance = new MainForm();
            }
            return _instance;
        }

        protected MainForm()
        {
            // UpdateTitlebar(true) reloads the installation type, and it must run before the
            // switch below reads InstType.
            InitializeComponent();
            UpdateTitlebar(true);

            DataStorage storage = DataStorage.GetInstance();
            // InstType 0 takes the trial limit and 1 the demo limit; any other value sets
            // int.MaxValue, so ConnectionLimitReached only trips at that many active connections.
            switch (InstallationType.InstType)
            {
                case 0:
                    storage.AllowedConnections = InstallationType.AllowedConnectionsTrial;
                    break;
                case 1:
                    storage.AllowedConnections = InstallationType.AllowedConnectionsDemo;
                    break;
                default:
                    storage.AllowedConnections = int.MaxValue;
                    break;
            }
            storage.SoftwareLicenseCode = InstallationType.GetSoftwareLicenseCode();
            storage.ConnectionLicenseKey = InstallationType.GetConnectionLicenseKey();
            _softwareLicenseCode.Text = storage.SoftwareLicenseCode;
            _connectionLicenseKey.Text = storage.ConnectionLicenseKey;
            // Reading the stored codes is no change to save.
            storage.Updated = false;
        }

        /// <summary>
        /// Selecting the first authentication type up front gives AddServer a value to cast. The
        /// Test button is kept in a field so RunTests can disable it during a run. Switching tabs
        /// refills all storage-backed lists.
        /// </summary>
        private void InitializeComponent()
        {
            ClientSize = new System.Drawing.Size(900, 600);
            StartPosition = FormStartPosition.CenterScreen;

            _serverAuthentication.Items.AddRange(new object[] { AuthenticationType.Basic, AuthenticationType.Windows, AuthenticationType.WindowsDefault });
            _serverAuthentication.SelectedIndex = 0;
            _serverList.SelectedIndexChanged += delegate { ShowServerDetails(); };
            _connectionServer.SelectedIndexChanged += delegate { ShowServerChoices(); };
            _testList.Columns.Add(Resources.Test, 280);
            _testList.Columns.Add(Resources.Status, 150);
            _testButton = NewButton(Resources.Test, delegate { RunTests(); });

            TabControl tabs = new TabControl { Dock = DockStyle.Fill };
            tabs.TabPages.Add(Page(Resources.VideoServers,
                Stack(_serverList, new Label { Text = Resources.Cameras, AutoSize = true }, _cameraList,
                      new Label { Text = Resources.TransactSources, AutoSize = true }, _transactSourceList, _transactSourceError),
                Fields(Resources.Host, _serverHost, Resources.User, _serverUser, Resources.Password, _serverPassword,
                       Resources.Authentication, _serverAuthentication),
                Buttons(NewButton(Resources.Add, delegate { AddServer(); }),
                        NewButton(Resources.Connect, delegate { ConnectServer(_serverList.SelectedItem as DataStorage.ServerInfo); }),
                        NewButton(Resources.Remove, delegate { RemoveServer(); }))));
            tabs.TabPages.Add(Page(Resources.PelnoNixSystems, _pelnoNixList,
                Fields(Resources.Host, _pelnoNixHost, Resources.Port, _pelnoNixPort, Resources.User, _pelnoNixUser,
                       Resources.Password, _pelnoNixPassword),
                Buttons(NewButton(Resources.Add, delegate { AddPelnoNix(); }),
                        NewButton(Resources.Remove, delegate { RemovePelnoNix(); }))));
            tabs.TabPages.Add(Page(Resources.Connections, Stack(_connectionList, _testList, _errorList, _testResult),
                Fields(Resources.Name, _connectionName, Resources.Location, _connectionLocation, Resources.Active, _connectionActive,
                       Resources.IncludeAlertImage, _connectionAlertImage, Resources.PelnoNixSystem, _connectionPelnoNix,
                       Resources.Server, _connectionServer, Resources.Camera, _connectionCamera,
                       Resources.TransactSource, _connectionTransactSource, Resources.SensorId, _sensorId,
                       Resources.SensorName, _sensorName),
                Buttons(NewButton(Resources.Add, delegate { AddConnection(); }),
                        NewButton(Resources.Remove, delegate { RemoveConnection(); }),
                        _testButton)));
            tabs.TabPages.Add(Page(Resources.Licenses, new Panel(),
                Fields(Resources.SoftwareLicenseCode, _softwareLicenseCode),
                Buttons(NewButton(Resources.Apply, delegate { ApplySoftwareLicenseCode(); })),
                Fields(Resources.ConnectionLicenseKey, _connectionLicenseKey),
                Buttons(NewButton(Resources.Apply, delegate { ApplyConnectionLicenseKey(); }))));
            tabs.SelectedIndexChanged += delegate { RefreshLists(); };

            Button save = NewButton(Resources.Save, delegate { Save(); });
            save.Dock = DockStyle.Bottom;
            Controls.Add(tabs);
            Controls.Add(save);
        }

        private static Button NewButton(string text, EventHandler click)
        {
            Button button = new Button { Text = text, AutoSize = true };
            button.Click += click;
            return button;
        }

        /// <summary>
        /// A tab with the given control filling its left half and the others stacked on its right.
        /// </summary>
        private static TabPage Page(string text, Control left, params Control[] right)
        {
            TableLayoutPanel layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2 };
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            left.Dock = DockStyle.Fill;
            layout.Controls.Add(left, 0, 0);
            // The right column flows top-down without wrapping and scrolls when its tables and
            // buttons don't fit.
            FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
            panel.Controls.AddRange(right);
            layout.Controls.Add(panel, 1, 0);
            TabPage page = new TabPage(text);
            page.Controls.Add(layout);
            return page;
        }

        /// <summary>
        /// One column of controls; labels keep their height and the others share the rest.
        /// </summary>
        private static Control Stack(params Control[] controls)
        {
            // With one column, each control takes its own row in the order given.
            TableLayoutPanel stack = new TableLayoutPanel { ColumnCount = 1 };
            foreach (Control control in controls)
            {
                bool label = control is Label;
                // Every non-label row gets Percent 1, so n such rows share the height left after
                // the labels equally. On the server tab the three lists each take a third.
                stack.RowStyles.Add(label ? new RowStyle(SizeType.AutoSize) : new RowStyle(SizeType.Percent, 1));
                control.Dock = label ? DockStyle.None : DockStyle.Fill;
                stack.Controls.Add(control);
            }
            return stack;
        }

        /// <summary>
        /// A two-column table of labels and their controls, given as text, control, text, control...
        /// </summary>
        private static Control Fields(params object[] labelsAndControls)
        {
            TableLayoutPanel table = new TableLayoutPanel { ColumnCount = 2, AutoSize = true };
            // Arguments must come in pairs, a string and then a Control; a wrong type fails at the
            // casts below.
            for (int i = 0; i < labelsAndControls.Length; i += 2)
            {
                // The table has two columns and fills row by row, so each label lands in column 0
                // and its control in column 1.
                table.Controls.Add(new Label { Text = (string)labelsAndControls[i], AutoSize = true, Anchor = AnchorStyles.Left });
                Control control = (Control)labelsAndControls[i + 1];
                // Every field control, check boxes included, is made 250 wide.
                control.Width = 250;
                table.Controls.Add(control);
            }
            return table;
        }

        private static Control Buttons(params Control[] buttons)
        {
            FlowLayoutPanel panel = new FlowLayoutPanel { AutoSize = true };
            panel.Controls.AddRange(buttons);
            return panel;
        }

        /// <summary>
        /// Refills a list or combo box, keeping the selected item while it is still there; with
        /// withNone an empty first item stands for no choice.
        /// </summary>
        private static void Fill(ListControl list, IList target, IEnumerable items, bool withNone)
        {
            // The selected object is read before Clear so it can be found again. For example, with
            // [A, B, C] and B selected, refilling with [A, C] makes IndexOf(B) -1 and clears the
            // selection. A selected empty item is a string, not null, so IndexOf finds it again at
            // 0.
            object selected = list.SelectedIndex >= 0 ? target[list.SelectedIndex] : null;
            target.Clear();
            if (withNone)
            {
                target.Add("");
            }
            if (items != null)
            {
                foreach (object item in items)
                {
                    target.Add(item);
                }
            }
            // Setting SelectedIndex raises SelectedIndexChanged when the index changes, so
            // refilling _connectionServer can also refill the camera and source choices through
            // ShowServerChoices.
            list.SelectedIndex = selected == null ? -1 : target.IndexOf(selected);
        }

        /// <summary>
        /// Camera and transaction-source controls aren't refilled here; they follow the server
        /// selections through ShowServerDetails and ShowServerChoices.
        /// </summary>
        private void RefreshLists()
        {
            DataStorage storage = DataStorage.GetInstance();
            Fill(_serverList, _serverList.Items, storage.Servers, false);
            Fill(_pelnoNixList, _pelnoNixList.Items, storage.PelnoNixs, false);
            Fill(_connectionList, _connectionList.Items, storage.Connections, false);
            Fill(_connectionPelnoNix, _connectionPelnoNix.Items, storage.PelnoNixs, true);
            Fill(_connectionServer, _connectionServer.Items, storage.Servers, true);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // The event is null when no one has subscribed, and raising it then would throw.
            if (InitializedEvent != null)
            {
                InitializedEvent();
            }
        }

        /// <summary>
        /// Sets the title to the product title and the installation type's suffix; with reload the
        /// installation type is read again first.
        /// </summary>
        public void UpdateTitlebar(bool reload)
        {
            if (reload)
            {
                InstallationType.RefreshInstallationType();
            }
            string title = Resources.ApplicationTitle + InstallationType.GetTitleText();
            // Assigning only on change skips a needless title update.
            if (Text != title)
            {
                Text = title;
            }
        }

        // Video servers ..............................................
        private void AddServer()
        {
            DataStorage.ServerInfo serverInfo = DataStorage.GetInstance().AddServer(_serverHost.Text, _serverUser.Text,
                _serverPassword.Text, (AuthenticationType)_serverAuthentication.SelectedItem);
            // A null result means storage did not add the server; it is reported with the
            // ServerExists message and nothing is connected.
            if (serverInfo == null)
            {
                MessageBox.Show(string.Format(Resources.ServerExists, _serverHost.Text.Trim()));
                return;
            }
            // A new server is connected at once so its cameras and transaction sources can be
            // listed.
            ConnectServer(serverInfo);
        }

        private void ConnectServer(DataStorage.ServerInfo serverInfo)
        {
            if (serverInfo == null)
            {
                return;
            }
            // ConnectAndUpdate runs on the UI thread, so the window doesn't respond until it
            // returns; the wait cursor shows that.
            Cursor = Cursors.WaitCursor;
            serverInfo.ConnectAndUpdate();
            Cursor = Cursors.Default;
            RefreshLists();
            _serverList.SelectedItem = serverInfo;
            // Called directly because reselecting the same item raises no SelectedIndexChanged,
            // and the server's cameras and sources may have changed.
            ShowServerDetails();
        }

        private void RemoveServer()
        {
            DataStorage.ServerInfo serverInfo = _serverList.SelectedItem as DataStorage.ServerInfo;
            if (serverInfo != null)
            {
                DataStorage.GetInstance().RemoveServer(serverInfo.Host);
                RefreshLists();
                // After removal the selection is gone, so this empties the camera and source
                // lists.
                ShowServerDetails();
            }
        }

        /// <summary>
        /// Shows the selected server's cameras and transaction sources; when it has none, they are
        /// read again to show why.
        /// </summary>
        private void ShowServerDetails()
        {
            DataStorage.ServerInfo serverInfo = _serverList.SelectedItem as DataStorage.ServerInfo;
            _transactSourceError.Text = "";
            // Sources are read again only when the list is empty, so the reason can be shown.
            // Exceptions other than TransactSourceException pass up to the caller.
            if (serverInfo != null && serverInfo.TransactSources.Count == 0)
            {
                try
                {
                    serverInfo.UpdateTransactSources();
                }
                catch (DataStorage.TransactSourceException e)
                {
                    _transactSourceError.Text = e.Message;
                }
            }
            // A null items argument makes Fill clear the list, so having no server selected
            // empties both lists.
            Fill(_cameraList, _cameraList.Items, serverInfo == null ? null : serverInfo.CameraInfos, false);
            Fill(_transactSourceList, _transactSourceList.Items, serverInfo == null ? null : serverInfo.TransactSources, false);
        }

        // Analytics systems ..............................................
        private void AddPelnoNix()
        {
            if (DataStorage.GetInstance().AddPelnoNix(_pelnoNixHost.Text, _pelnoNixPort.Text, _pelnoNixUser.Text, _pelnoNixPassword.Text) == null)
            {
                MessageBox.Show(string.Format(Resources.PelnoNixExists, _pelnoNixHost.Text));
            }
            // Runs even when the add failed; the lists are then unchanged.
            RefreshLists();
        }

        private void RemovePelnoNix()
        {
            DataStorage.PelnoNixInfo pelnoNixInfo = _pelnoNixList.SelectedItem as DataStorage.PelnoNixInfo;
            if (pelnoNixInfo != null)
            {
                DataStorage.GetInstance().RemovePelnoNix(pelnoNixInfo.Host);
                RefreshLists();
            }
        }

        // Connections ..............................................
        private void ShowServerChoices()
        {
            // Picking the empty item gives a string here, so the cast yields null and both choice
            // lists hold only their empty item.
            DataStorage.ServerInfo serverInfo = _connectionServer.SelectedItem as DataStorage.ServerInfo;
            Fill(_connectionCamera, _connectionCamera.Items, serverInfo == null ? null : serverInfo.CameraInfos, true);
            Fill(_connectionTransactSource, _connectionTransactSource.Items, serverInfo == null ? null : serverInfo.TransactSources, true);
        }

        /// <summary>
        /// True when one more active connection would pass the number the installation allows.
        /// </summary>
        internal static bool ConnectionLimitReached(bool active)
        {
            DataStorage storage = DataStorage.GetInstance();
            // Inactive connections always pass this check. With AllowedConnections 5 and 5 active
            // connections, 5 >= 5 refuses a sixth active one.
            return active && storage.GetActiveConnectionCount() >= storage.AllowedConnections;
        }

        private void AddConnection()
        {
            DataStorage storage = DataStorage.GetInstance();
            DataStorage.SensorInfo sensorInfo = null;
            // The sensor is optional; a non-empty id must parse as a uint, so text like "-1" or
            // "12a" is refused before anything is added.
            if (_sensorId.Text.Trim() != "")
            {
                uint sensorId;
                if (!uint.TryParse(_sensorId.Text.Trim(), out sensorId))
                {
                    MessageBox.Show(Resources.InvalidSensorId);
                    return;
                }
                sensorInfo = new DataStorage.SensorInfo(_sensorName.Text, sensorId, false);
            }
            // The limit is checked only after the sensor id has passed, so an invalid id is
            // reported first.
            if (ConnectionLimitReached(_connectionActive.Checked))
            {
                MessageBox.Show(string.Format(Resources.ConnectionLimitReached, storage.AllowedConnections));
                return;
            }
            // Combo boxes left on their empty item pass null. A null result is reported with the
            // ConnectionExists message.
            if (storage.AddConnection(_connectionName.Text, _connectionActive.Checked, _connectionLocation.Text, _connectionAlertImage.Checked,
                    _connectionPelnoNix.SelectedItem as DataStorage.PelnoNixInfo, _connectionServer.SelectedItem as DataStorage.ServerInfo,
                    _connectionCamera.SelectedItem as DataStorage.CameraInfo, sensorInfo,
                    _connectionTransactSource.SelectedItem as DataStorage.TransactSourceInfo) == null)
            {
                MessageBox.Show(string.Format(Resources.ConnectionExists, _connectionName.Text));
            }
            RefreshLists();
        }

        private void RemoveConnection()
        {
            DataStorage.ConnectionInfo connectionInfo = _connectionList.SelectedItem as DataStorage.ConnectionInfo;
            if (connectionInfo != null)
            {
                DataStorage.GetInstance().RemoveConnection(connectionInfo.Name);
                RefreshLists();
            }
        }

        /// <summary>
        /// The tests of a connection in the order they run; each adds its row to the director's
        /// list.
        /// </summary>
        internal static List<ConnectionTest> CreateTests(DataStorage.ConnectionInfo connectionInfo, TestDirector testDirector)
        {
            // Tests run in the order they are added here. Creating each one registers its row with
            // the director, so the rows appear in this order too.
            List<ConnectionTest> tests = new List<ConnectionTest>();
            tests.Add(new TestPelnoNixConnection(connectionInfo, testDirector));
            tests.Add(new TestStartStopService(connectionInfo, testDirector));
            // TransactTests is added only when the connection has a transaction source.
            if (connectionInfo.TransactSource != null)
            {
                tests.Add(new TransactTests(connectionInfo, testDirector));
            }
            return tests;
        }

        /// <summary>
        /// Creates the selected connection's tests here, on the UI thread, so their rows are added
        /// here, and runs them in order on a worker thread.
        /// </summary>
        private void RunTests()
        {
            DataStorage.ConnectionInfo connectionInfo = _connectionList.SelectedItem as DataStorage.ConnectionInfo;
            if (connectionInfo == null)
            {
                return;
            }
            _testList.Items.Clear();
            _errorList.Items.Clear();
            _testResult.Text = "";
            TestDirector testDirector = new TestDirector(_testList, _errorList);
            // The director's TestStatus starts at Succeeded and is read when the run ends; only
            // Failed there gives the failed message.
            testDirector.TestStatus = TestStatus.Succeeded;
            List<ConnectionTest> tests = CreateTests(connectionInfo, testDirector);
            _runningTests = tests;
            // Disabling the button keeps a second run from starting until the worker re-enables
            // it.
            _testButton.Enabled = false;

            Thread worker = new Thread(delegate()
            {
                try
                {
                    TestStatus result = TestStatus.Succeeded;
                    foreach (ConnectionTest test in tests)
                    {
                        // Each test gets the previous test's result, the same chaining
                        // ConnectionTestComposite uses.
                        result = test.ExecuteTest(result);
                    }
                    // Invoke moves the UI updates to the UI thread and blocks the worker until
                    // they are done.
                    Invoke((MethodInvoker)delegate
                    {
                        _runningTests = null;
                        _testButton.Enabled = true;
                        _testResult.Text = string.Format(Resources.TestResult,
                            testDirector.TestStatus == TestStatus.Failed ? Resources.TestStatusFailed : Resources.TestStatusCompleted);
                    });
                }
                catch (InvalidOperationException)
                {
                    // The window was closed during the run.
                }
            });
            // A background thread doesn't keep the process alive once the window has closed.
            worker.IsBackground = true;
            worker.Start();
        }

        // Licence codes and saving ..............................................
        private void ApplySoftwareLicenseCode()
        {
            string slc = _softwareLicenseCode.Text.Trim();
            // An invalid code is rejected before it reaches InstallationType or storage.
            if (!InstallationType.CheckSoftwareLicenseCode(slc))
            {
                MessageBox.Show(Resources.SoftwareLicenseCodeInvalid);
                return;
            }
            InstallationType.SetSoftwareLicenseCode(slc);
            DataStorage.GetInstance().SoftwareLicenseCode = slc;
            // The title is reloaded because a new code can change the installation type and its
            // title suffix.
            UpdateTitlebar(true);
        }

        private void ApplyConnectionLicenseKey()
        {
            string clk = _connectionLicenseKey.Text.Trim();
            // Unlike the software code, the key is trimmed and stored here without a validity
            // check.
            InstallationType.SetConnectionLicenseKey(clk);
            DataStorage.GetInstance().ConnectionLicenseKey = clk;
        }

        private void Save()
        {
            DataStorage.GetInstance().SaveXMLFile();
            // Updated is cleared only after SaveXMLFile returns, so a throwing save leaves the
            // changes marked unsaved.
            DataStorage.GetInstance().Updated = false;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (DataStorage.GetInstance().Updated)
            {
                // Yes saves and closes, No closes without saving, and Cancel keeps the window open
                // and skips finalizing the tests.
                switch (MessageBox.Show(Resources.SaveChanges, Text, MessageBoxButtons.YesNoCancel))
                {
                    case DialogResult.Yes:
                        Save();
                        break;
                    case DialogResult.Cancel:
                        e.Cancel = true;
                        return;
                }
            }
            // The worker may still be running; finalizing lets its tests free what they hold, and
            // the worker's later Invoke fails with the InvalidOperationException it catches.
            if (_runningTests != null)
            {
                foreach (ConnectionTest test in _runningTests)
                {
                    test.FinalizeTest();
                }
            }
            base.OnFormClosing(e);
        }
    }
}
