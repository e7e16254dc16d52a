/*
 * Hosts a camera live view in a WinForms user control and reports COM interface-safety flags so a
 * scripting host can drive it. The constructor wires SDKHandler events to the control and fills
 * the camera list, OpenSession opens the camera selected in that list, and LiveViewButton,
 * TakePhotoButton and dispose drive the handler through live view, capture and release. The live
 * view is drawn in picture, a draggable frame (imageBack) sits on top of it, and dragging passes
 * the frame's area, scaled, to the handler. TakePhotoButton and dispose stop live view and then
 * block the caller until the output-device setting reads zero before going on.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;
using EDSDKLib;
using CanonSDKTutorial.Properties;

namespace CanonSDKTutorial
{
    /// <summary>
    /// The fixed Guid gives the control a stable COM class identity, and IObjectSafety lets a host
    /// ask which safety options it reports for each interface group.
    /// </summary>
    [SecuritySafeCritical]
    [Guid("8d7d8518-ca58-4863-b94d-3c616fda7b35")]
    public class CanonSDKUserControl : UserControl, IObjectSafety
    {
        #region IObjectSafety members
        #region Constants

        /// <summary>
        /// The caller may script the control.
        /// </summary>
        private const int INTERFACESAFE_FOR_UNTRUSTED_CALLER = 0x00000001;

        /// <summary>
        /// The control may be initialized with data from the page.
        /// </summary>
        private const int INTERFACESAFE_FOR_UNTRUSTED_DATA = 0x00000002;

        /// <summary>
        /// S_OK error code.
        /// </summary>
        private const int S_OK = 0;

        /// <summary>
        /// E_NOINTERFACE error code.
        /// </summary>
        private const int E_NOINTERFACE = unchecked((int)0x80004002);

        /// <summary>
        /// E_FAIL error code.
        /// </summary>
        private const int E_FAIL = unchecked((int)0x80004005);

        /// <summary>
        /// Interfaces whose safety is governed by the scripting flag.
        /// </summary>
        private const string SCRIPTING_IID_1 = "{00020400-0000-0000-c000-000000000046}";
        private const string SCRIPTING_IID_2 = "{a6ef9860-c720-11d0-9337-00a0c90dcaa9}";

        /// <summary>
        /// Interfaces whose safety is governed by the initializing flag.
        /// </summary>
        private const string INITIALIZING_IID_1 = "{0000010a-0000-0000-c000-000000000046}";
        private const string INITIALIZING_IID_2 = "{00000109-0000-0000-c000-000000000046}";
        private const string INITIALIZING_IID_3 = "{37d84f60-42cb-11ce-8135-00aa004bb851}";
        #endregion

        #region Custom Members

        /// <summary>
        /// All safety options supported by this control.
        /// </summary>
        private const int MY_OBJ_SAFETY_SUPPORT = INTERFACESAFE_FOR_UNTRUSTED_CALLER | INTERFACESAFE_FOR_UNTRUSTED_DATA;
        #endregion

        #region IObjectSafety
        public int GetInterfaceSafetyOptions(ref Guid riid, ref int pdwSupportedOptions, ref int pdwEnabledOptions)
        {
            // Every branch below overwrites this E_FAIL, so this method returns only S_OK or
            // E_NOINTERFACE.
            int result = E_FAIL;
            // Format "B" yields lowercase hex inside braces, and == is an ordinal comparison, so
            // the IID constants must stay lowercase in that same form or they will never match.
            string interfaceId = riid.ToString("B");
            // The supported mask holds both flags for any riid, including unknown ones; only the
            // enabled mask depends on the interface group and the two fields.
            pdwSupportedOptions = MY_OBJ_SAFETY_SUPPORT;

            if (interfaceId == SCRIPTING_IID_1 || interfaceId == SCRIPTING_IID_2)
            {
                result = S_OK;
                pdwEnabledOptions = 0;
                // scripting is allowed when the control is marked safe for it
                if (safeForScripting)
                {
                    pdwEnabledOptions = INTERFACESAFE_FOR_UNTRUSTED_CALLER;
                }
            }
            else if (interfaceId == INITIALIZING_IID_1 || interfaceId == INITIALIZING_IID_2 || interfaceId == INITIALIZING_IID_3)
            {
                result = S_OK;
                pdwEnabledOptions = 0;
                // initializing is allowed when the control is marked safe for it
                if (safeForInitializing)
                {
                    pdwEnabledOptions = INTERFACESAFE_FOR_UNTRUSTED_DATA;
                }
            }
            else
            {
                result = E_NOINTERFACE;
            }
            return result;
        }

        /// <summary>
        /// Sets the caller's safety options and returns whether they can be applied.
        /// </summary>
        /// <param name="riid">The requested interface.</param>
        /// <param name="dwOptionSetMask">The options to change.</param>
        /// <param name="dwEnabledOptions">The requested option values.</param>
        /// <returns>
        /// <see cref="S_OK"/>, if the options are supported.<br/>
        /// <see cref="E_FAIL"/>, if the options are not supported.<br/>
        /// <see cref="E_NOINTERFACE"/>, if the interface is unknown.
        /// </returns>
        public int SetInterfaceSafetyOptions(ref Guid riid, int dwOptionSetMask, int dwEnabledOptions)
        {
            int result = E_FAIL;
            string interfaceId = riid.ToString("B");

            if (interfaceId == SCRIPTING_IID_1 || interfaceId == SCRIPTING_IID_2)
            {
                // Only the masked bits are compared, and they must equal the single scripting
                // flag: mask 1 with enabled 3 gives 1 and returns S_OK, while mask 3 with enabled
                // 3 gives 3 and returns E_FAIL.
                if ((dwEnabledOptions & dwOptionSetMask) == INTERFACESAFE_FOR_UNTRUSTED_CALLER && safeForScripting)
                {
                    result = S_OK;
                }
            }
            else if (interfaceId == INITIALIZING_IID_1 || interfaceId == INITIALIZING_IID_2 || interfaceId == INITIALIZING_IID_3)
            {
                // Same rule for the initializing group: after masking, the request must be exactly
                // the data flag (2) and safeForInitializing must be true.
                if ((dwEnabledOptions & dwOptionSetMask) == INTERFACESAFE_FOR_UNTRUSTED_DATA && safeForInitializing)
                {
                    result = S_OK;
                }
            }
            else
            {
                result = E_NOINTERFACE;
            }
            return result;
        }
        #endregion
        #endregion

        /// <summary>
        /// Public, so a host can reach the handler directly; it is created once in the constructor
        /// and released only through dispose().
        /// </summary>
        public SDKHandler CameraHandler;
        private List<int> ErrorList;
        private List<int> down;
        private List<int> Kp;
        /// <summary>
        /// Filled by RefreshCamera in the same order as CamListBox items, so OpenSession can index
        /// it with the list box's SelectedIndex.
        /// </summary>
        private List<Camera> CamList;
        private string HighResDir;
        /// <summary>
        /// Read by both IObjectSafety methods; both start true and nothing in this class changes
        /// them.
        /// </summary>
        private bool safeForScripting = true;
        private bool safeForInitializing = true;
        /// <summary>
        /// Holds the negated click offset inside the frame, set on MouseDown and added to the
        /// cursor position during the drag.
        /// </summary>
        private Point downpoint;
        private IContainer components = null;
        private Button RefreshCam;
        private ListBox CamListBox;
        private PictureBox picture;
        private PictureBox imageBack;
        private TrackBar colorAdjustment;
        private Label colorValue;

        public void SDK_CameraAdded()
        {
            RefreshCamera();
        }

        public void SDK_ProgressChanged(int Progress)
        {
        }

        public void SDK_LiveViewUpdated(Image img)
        {
            if (CameraHandler.IsLiveViewOn)
            {
                this.picture.Image = img;
            }
            else
            {
                this.picture.Image = null;
            }
        }

        public void SDK_FrameRateUpdated(float Value)
        {
        }

        #region Supporting Methods

        public CanonSDKUserControl()
        {

            InitializeComponent();
            //the selection frame is drawn over the live view
            imageBack.Parent = picture;

            CameraHandler = new SDKHandler();
            // Handlers are attached before the first RefreshCamera call so a camera added from
            // then on triggers a list refresh.
            CameraHandler.CameraAdded += new SDKHandler.CameraAddedHandler(this.SDK_CameraAdded);
            CameraHandler.ProgressChanged += new SDKHandler.ProgressHandler(this.SDK_ProgressChanged);
            CameraHandler.LiveViewUpdated += new SDKHandler.ImageUpdate(this.SDK_LiveViewUpdated);
            CameraHandler.FrameRateUpdated += new SDKHandler.FloatUpdate(this.SDK_FrameRateUpdated);
            // Every photo path is resolved under this folder, and TakePhotoButton rejects paths
            // that resolve outside it.
            HighResDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), "HighResPicFolder");
            RefreshCamera();
        }

        public string dispose()
        {
            // Live view is stopped first; the polling thread then waits for the output device to
            // report zero before disposing the handler.
            this.CameraHandler.LV_Stop();
            uint err = this.CameraHandler.GetSetting(EDSDK.PropID_Evf_OutputDevice);
            Thread t = new Thread(() =>
            {
                //waits for the live view output to stop before releasing the camera
                while (err != 0)
                {
                    Thread.Sleep(100);
                    err = this.CameraHandler.GetSetting(EDSDK.PropID_Evf_OutputDevice);
                }
                this.CameraHandler.Dispose();
            });
            // Join blocks the caller until the loop ends and Dispose returns, so the polling runs
            // on another thread but the method still behaves synchronously.
            t.Start();
            t.Join();
            // The result is the fixed string "true"; it does not reflect whether disposal
            // succeeded.
            return "true";
        }

        public string getImageBase()
        {
            return this.CameraHandler.BaseImage;
        }
        #endregion

        #region UI Methods

        public void RefreshCamera()
        {
            // Any open session is closed before the list is rebuilt, so a refresh always leaves no
            // camera open until OpenSession is called again.
            CloseSession();
            this.CamList = CameraHandler.GetCameraList();
            CamListBox.Items.Clear();

            foreach (Camera c in CamList)
            {
                CamListBox.Items.Add(c.Info.szDeviceDescription);
            }
            if (this.CamList.Count > 0)
            {
                // Selecting the first camera lets OpenSession work without user input; with no
                // cameras the cleared list keeps index -1 and OpenSession returns "".
                CamListBox.SelectedIndex = 0;
            }
        }

        public string LiveViewButton()
        {
            // The calling thread blocks for one second before the live view state is read.
            Thread.Sleep(1000);
            string s = "";
            // While IsEvfFilming is true nothing is toggled and the empty string is returned.
            if (!this.CameraHandler.IsEvfFilming)
            {
                //if the live view is off, will turn it on
                if (!this.CameraHandler.IsLiveViewOn)
                {
                    this.CameraHandler.StartLiveView();
                    s = "Live View is available";
                }
                else
                {
                    this.CameraHandler.StopLiveView();
                    s = "Live view not availabe";
                }
            }
            return s;
        }

        public bool LiveViewPause()
        {
            // Toggles the flag and returns its new value, so a second call undoes the first.
            this.CameraHandler.PauseLiveView = !this.CameraHandler.PauseLiveView;
            return this.CameraHandler.PauseLiveView;
        }

        public string OpenSession()
        {
            //default return val
            string s = "";
            //if camera is not selected, return ""
            if (this.CamListBox.SelectedIndex >= 0)
            {
                //opens the selected camera
                this.CameraHandler.OpenSession(this.CamList[this.CamListBox.SelectedIndex]);
                // "Done" is set once the session is opened, before the settings below; they run
                // only when a camera is selected.
                s = "Done";
                // starts settings
                this.CameraHandler.SetSetting(EDSDK.PropID_SaveTo, (uint)EDSDK.EdsSaveTo.Host);
                this.CameraHandler.SetCapacity(4096, 1048576);
                // The read's result is discarded and any exception is swallowed, so a failure here
                // neither closes the session nor changes the returned "Done".
                try
                {
                    this.CameraHandler.GetSetting(EDSDK.PropID_ColorTemperature);
                }
                catch (Exception) { }
            }
            return s;
        }

        public void CloseSession()
        {
            this.CameraHandler.CloseSession();
        }

        public string TakePhotoButton(string path, string name)
        {

            //sets the picture param for saving the photo, inside HighResDir
            string file;
            if (!string.IsNullOrEmpty(path))
            {
                // With path "a" and name "b.jpg" this gives HighResDir\a\b.jpg; if path is rooted,
                // Path.Combine returns path alone and the prefix check below decides.
                file = Path.Combine(HighResDir, path) + @"\" + name;
            }
            else
            {
                file = HighResDir + @"\" + name;
            }
            // GetFullPath resolves "." and ".." segments, so path "..\x" turns into a folder
            // beside HighResDir rather than inside it.
            file = Path.GetFullPath(file);
            // The appended separator also rejects a file equal to HighResDir itself or a sibling
            // folder whose name merely starts with it; a rejected path returns "" without touching
            // the camera.
            if (!file.StartsWith(HighResDir + Path.DirectorySeparatorChar))
            {
                return "";
            }
            // The folder is taken from the resolved file path, so subfolders named in path or name
            // are created as needed.
            path = Path.GetDirectoryName(file);
            //checks if the picture location exists
            if (!string.IsNullOrEmpty(path) && !Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            //stops live view before taking the picture
            this.CameraHandler.LV_Stop();
            uint err = this.CameraHandler.GetSetting(EDSDK.PropID_Evf_OutputDevice);
            // Same wait-then-act pattern as dispose(): poll the output device every 100 ms until
            // it reads zero, then set the save target and capture; Join keeps the caller blocked
            // throughout.
            Thread t = new Thread(() =>
            {
                while (err != 0)
                {
                    Thread.Sleep(100);
                    err = this.CameraHandler.GetSetting(EDSDK.PropID_Evf_OutputDevice);
                }
                //takes a picture
                this.CameraHandler.ImageSaveDirectory = file;
                this.CameraHandler.TakePhoto();
            });
            t.Start();
            t.Join();

            // The returned path is where the handler was told to save, built before the capture
            // runs.
            return file;
        }

        public string GetString()
        {
            // Formatted with the current culture's default date and time pattern.
            return DateTime.Now.ToString();
        }

        public DateTime GetDateTime()
        {
            return DateTime.Now;
        }

        public string[] GetStringArray()
        {
            return "One,Two,Three".Split(',');
        }

        public int GetInt()
        {
            return 1;
        }


        public double GetDouble()
        {
            return 1.0;
        }


        public Guid GetGuid()
        {
            // A new random GUID on every call.
            return Guid.NewGuid();
        }

        public Object GetList()
        {
            // Returns the ListBox control itself, not a copy of its items.
            return CamListBox;
        }

        public string GetListItems()
        {
            StringBuilder sb = new StringBuilder();
            int i = 0;
            while (i < CamListBox.Items.Count)
            {
                sb.Append(CamListBox.Items[i].ToString() + ",");
                i++;
            }
            // Items are comma-joined and wrapped in quotes: "A" and "B" give "A,B" in quotes, and
            // an empty list gives "". Trim(',') also strips commas at the start of the first item
            // or the end of the last.
            return "\"" + sb.ToString().Trim(',') + "\"";
        }

        public void Start(Object obj)
        {
            // Ten threads each add "obj i" for i from 0 to 9; their order in the list depends on
            // thread scheduling, and a null obj throws on ToString.
            for (int i = 0; i < 10; i++)
            {
                Thread t = new Thread(new ParameterizedThreadStart(start));
                t.Start(obj.ToString() + " " + i.ToString());
            }
        }

        private void start(Object a)
        {
            // Items are added from worker threads, so the call is marshalled to the list box's UI
            // thread through Invoke, which blocks the worker until the add is done.
            if (CamListBox.InvokeRequired)
            {
                AddItemCallback del = new AddItemCallback(AddItem);
                CamListBox.Invoke(del, new Object[] { a });
            }
            else
                CamListBox.Items.Add(a);
        }

        private void AddItem(Object a)
        {
            CamListBox.Items.Add(a);
        }

        #region boxColor
        /// <summary>
        /// handler for when the mouse moves over the selection frame
        /// drags the frame inside its parent and passes the selected area to the camera handler
        /// </summary>
        /// <param name="a">sender object(Picture box) when event is triggered</param>
        /// <param name="mouseEventArgs">mouse state of the event</param>
        private void imageBack_MouseMove(object a, MouseEventArgs mouseEventArgs)
        {
            if (mouseEventArgs.Button == MouseButtons.Left)
            {
                // cursor position + offset
                Point Point1 = Cursor.Position;
                // Adding the negated click offset moves the screen cursor point back to the
                // frame's top-left corner, so the frame does not jump to the cursor.
                Point1.Offset(downpoint.X, downpoint.Y);
                //sender is the picturebox being dragged
                Control sender = (Control)a;
                //parent is the control containing the picture box
                Control Parent = sender.Parent;
                //offset between picturebox and parent
                Point location = sender.Parent.PointToClient(Point1);
                Point parentLocation = Parent.Location;
                // These lines only write the frame and parent positions to the console; nothing
                // reads them.
                Console.WriteLine("Top: " + sender.Top);
                Console.WriteLine("Left: " + sender.Left);
                Console.WriteLine("Parent X: " + parentLocation.X);
                Console.WriteLine("Parent Y: " + parentLocation.Y);

                int w = Parent.Width;
                int h = Parent.Height;
                int width = sender.Width;
                int height = sender.Height;

                //X min bound = 0
                if (location.X < 0)
                {
                    location.X = 0;
                }
                //Y min bound = 0
                if (location.Y < 0)
                {
                    location.Y = 0;
                }
                //X max bound = parent width
                if (location.X + width >= w)
                {
                    // The max clamps run after the min clamps and win: with parent width 900 and
                    // frame width 358, X 600 becomes 542; a frame wider than its parent would end
                    // at a negative X.
                    location.X = w - width;
                }
                //Y max bound = parent height
                if (location.Y + height >= h)
                {
                    location.Y = h - height;
                }

                //the selected area is scaled to the live view image
                CameraHandler.x = (int)(1.0 * location.X * CameraHandler.W / w);
                CameraHandler.y = (int)(1.0 * location.Y * CameraHandler.H / h);
                CameraHandler.width = (int)(1.0 * width * CameraHandler.W / w);
                CameraHandler.heigth = (int)(1.0 * height * CameraHandler.H / h);

                // The frame is moved only after the handler fields are set, using the clamped
                // location.
                sender.Location = location;
            }
        }

        /// <summary>
        /// function to get the coords of the click on the selection frame
        /// used as offset while dragging it
        /// </summary>
        /// <param name="sender">picture box being clicked</param>
        /// <param name="mouseEventArgs">mouse state of the event</param>
        private void imageBack_MouseDown(object sender, MouseEventArgs mouseEventArgs)
        {
            // Storing the negated click point lets MouseMove add it directly with Point.Offset.
            downpoint = new Point(-mouseEventArgs.X, -mouseEventArgs.Y);
        }

        private void CamListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// trackbar change value function, used to get the value to send to the selection function
        /// for making the photos brighter or darker
        /// </summary>
        /// <param name="sender">form where event is triggered</param>
        /// <param name="e">trackmovement</param>
        private void colorAdjustment_Scroll(object sender, EventArgs e)
        {
            // The label shows the track value, 0 to 255 by the Maximum set in InitializeComponent.
            this.colorValue.Text = colorAdjustment.Value.ToString();
            //declarations
            int value;
            string coords;
            string colorVal;
            //getting all paramteres for the function
            value = colorAdjustment.Value;
            // The coordinates and colour sent with the value are these fixed strings; only the
            // track value varies between calls.
            coords = "100,100";
            colorVal = "255,255,255";
            //parameters are sent
            almeviaColor(coords, colorVal, value);
        }

        //this functions calls the rest of the function from the SDK wrapper classes
        public void almeviaColor(string coords, string color, int value)
        {
            // Passes all three arguments through to the handler unchanged.
            CameraHandler.reColor(coords, color, value);
        }

        private void picture_Click(object sender, EventArgs e)
        {
        }

        private void imageBack_Click(object sender, EventArgs e)
        {
        }

        private void RefreshCam_Click(object sender, EventArgs e)
        {
            RefreshCamera();
        }

        private void colorValue_Click(object sender, EventArgs e)
        {
        }
        #endregion
        #endregion

        protected override void Dispose(bool disposing)
        {
            // Only designer components are disposed here; the camera handler is released through
            // dispose(), not by this override.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the child controls; Controls.Add order sets their z-order, and the constructor
        /// then re-parents imageBack into picture. The track bar starts at 235 and the label reads
        /// "value" until the first scroll.
        /// </summary>
        private void InitializeComponent()
        {
            this.RefreshCam = new System.Windows.Forms.Button();
            this.CamListBox = new System.Windows.Forms.ListBox();
            this.imageBack = new System.Windows.Forms.PictureBox();
            this.picture = new System.Windows.Forms.PictureBox();
            this.colorAdjustment = new System.Windows.Forms.TrackBar();
            this.colorValue = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.imageBack)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picture)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.colorAdjustment)).BeginInit();
            this.SuspendLayout();
            // 
            // RefreshCam
            // 
            this.RefreshCam.Location = new System.Drawing.Point(1068, 66);
            this.RefreshCam.Name = "RefreshCam";
            this.RefreshCam.Size = new System.Drawing.Size(115, 40);
            this.RefreshCam.TabIndex = 0;
            this.RefreshCam.Text = "Refresh List";
            this.RefreshCam.UseVisualStyleBackColor = true;
            this.RefreshCam.Click += new System.EventHandler(this.RefreshCam_Click);
            // 
            // CamListBox
            // 
            this.CamListBox.FormattingEnabled = true;
            this.CamListBox.ItemHeight = 12;
            this.CamListBox.Location = new System.Drawing.Point(1068, 10);
            this.CamListBox.Name = "CamListBox";
            this.CamListBox.Size = new System.Drawing.Size(115, 40);
            this.CamListBox.TabIndex = 1;
            this.CamListBox.SelectedIndexChanged += new System.EventHandler(this.CamListBox_SelectedIndexChanged);
            // 
            // imageBack
            // 
            this.imageBack.BackColor = System.Drawing.Color.Transparent;
            this.imageBack.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.imageBack.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.imageBack.Cursor = System.Windows.Forms.Cursors.SizeAll;
            this.imageBack.Image = global::CanonSDKTutorial.Properties.Resources.selectionFrame;
            this.imageBack.Location = new System.Drawing.Point(271, 80);
            this.imageBack.Margin = new System.Windows.Forms.Padding(0);
            this.imageBack.Name = "imageBack";
            this.imageBack.Size = new System.Drawing.Size(358, 441);
            this.imageBack.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.imageBack.TabIndex = 7;
            this.imageBack.TabStop = false;
            this.imageBack.Click += new System.EventHandler(this.imageBack_Click);
            this.imageBack.MouseDown += new System.Windows.Forms.MouseEventHandler(this.imageBack_MouseDown);
            this.imageBack.MouseMove += new System.Windows.Forms.MouseEventHandler(this.imageBack_MouseMove);
            // 
            // picture
            // 
            this.picture.Location = new System.Drawing.Point(0, 0);
            this.picture.Name = "picture";
            this.picture.Size = new System.Drawing.Size(900, 600);
            this.picture.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.picture.TabIndex = 2;
            this.picture.TabStop = false;
            this.picture.Click += new System.EventHandler(this.picture_Click);
            // 
            // colorAdjustment
            // 
            this.colorAdjustment.Location = new System.Drawing.Point(960, 10);
            this.colorAdjustment.Maximum = 255;
            this.colorAdjustment.Name = "colorAdjustment";
            this.colorAdjustment.Orientation = System.Windows.Forms.Orientation.Vertical;
            this.colorAdjustment.Size = new System.Drawing.Size(45, 600);
            this.colorAdjustment.TabIndex = 8;
            this.colorAdjustment.Value = 235;
            this.colorAdjustment.Scroll += new System.EventHandler(this.colorAdjustment_Scroll);
            // 
            // colorValue
            // 
            this.colorValue.AutoSize = true;
            this.colorValue.Location = new System.Drawing.Point(1114, 138);
            this.colorValue.Name = "colorValue";
            this.colorValue.Size = new System.Drawing.Size(23, 12);
            this.colorValue.TabIndex = 9;
            this.colorValue.Text = "value";
            this.colorValue.Click += new System.EventHandler(this.colorValue_Click);
            // 
            // CanonSDKUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.colorValue);
            this.Controls.Add(this.imageBack);
            this.Controls.Add(this.picture);
            this.Controls.Add(this.CamListBox);
            this.Controls.Add(this.RefreshCam);
            this.Controls.Add(this.colorAdjustment);
            this.Name = "CanonSDKUserControl";
            this.Size = new System.Drawing.Size(1228, 600);
            ((System.ComponentModel.ISupportInitialize)(this.imageBack)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picture)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.colorAdjustment)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Matches AddItem's signature so start can pass it to Invoke with the item as its single
        /// argument.
        /// </summary>
        private delegate void AddItemCallback(object obj);
    }
}
