namespace WinFormsGameUi
{
    partial class Form1
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            System.Windows.Forms.DataVisualization.Charting.ChartArea chartArea1 = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
            System.Windows.Forms.DataVisualization.Charting.Legend legend1 = new System.Windows.Forms.DataVisualization.Charting.Legend();
            System.Windows.Forms.DataVisualization.Charting.Series series1 = new System.Windows.Forms.DataVisualization.Charting.Series();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripDropDownButtonFile = new System.Windows.Forms.ToolStripDropDownButton();
            this.newToolStripMenuItemNew = new System.Windows.Forms.ToolStripMenuItem();
            this.openToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.saveToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.saveAsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openSampleToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.showTreeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.optionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.checkForUpdatesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonInspect = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonEdit = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonRoads = new System.Windows.Forms.ToolStripSplitButton();
            this.toolStripButtonEntryExit = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonNewCrossing = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonCars = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonDelete = new System.Windows.Forms.ToolStripSplitButton();
            this.toolStripDropDownButtonDebug = new System.Windows.Forms.ToolStripDropDownButton();
            this.loggingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.inputStatusToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.performanceTimelinehorizontalToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonUndo = new System.Windows.Forms.ToolStripSplitButton();
            this.toolStripButtonRedo = new System.Windows.Forms.ToolStripSplitButton();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonRun = new System.Windows.Forms.ToolStripSplitButton();
            this.toolStripButtonStep = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonStats = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonAerial = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.viewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.lblWorldTime = new System.Windows.Forms.ToolStripStatusLabel();
            this.lblFps = new System.Windows.Forms.ToolStripStatusLabel();
            this.lblTimeMult = new System.Windows.Forms.ToolStripStatusLabel();
            this.lblMouseAndKeyInput = new System.Windows.Forms.ToolStripStatusLabel();
            this.lblDebugInfo = new System.Windows.Forms.ToolStripStatusLabel();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem4 = new System.Windows.Forms.ToolStripMenuItem();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.treeView1 = new WinFormsGameUi.BufferedTreeView();
            this.chart1 = new System.Windows.Forms.DataVisualization.Charting.Chart();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.progBarWorldTime = new System.Windows.Forms.ToolStripProgressBar();
            this.toolStrip1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.contextMenuStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chart1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripDropDownButtonFile,
            this.toolStripSeparator7,
            this.toolStripButtonInspect,
            this.toolStripButtonEdit,
            this.toolStripButtonRoads,
            this.toolStripButtonEntryExit,
            this.toolStripButtonNewCrossing,
            this.toolStripButtonCars,
            this.toolStripButtonDelete,
            this.toolStripDropDownButtonDebug,
            this.toolStripButtonUndo,
            this.toolStripButtonRedo,
            this.toolStripSeparator6,
            this.toolStripButtonRun,
            this.toolStripButtonStep,
            this.toolStripSeparator5,
            this.toolStripButtonStats,
            this.toolStripButtonAerial});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(1278, 25);
            this.toolStrip1.TabIndex = 2;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // toolStripDropDownButtonFile
            // 
            this.toolStripDropDownButtonFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.newToolStripMenuItemNew,
            this.openToolStripMenuItem1,
            this.saveToolStripMenuItem1,
            this.saveAsToolStripMenuItem,
            this.openSampleToolStripMenuItem,
            this.showTreeToolStripMenuItem,
            this.optionsToolStripMenuItem,
            this.checkForUpdatesToolStripMenuItem});
            this.toolStripDropDownButtonFile.Image = ((System.Drawing.Image)(resources.GetObject("toolStripDropDownButtonFile.Image")));
            this.toolStripDropDownButtonFile.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripDropDownButtonFile.Name = "toolStripDropDownButtonFile";
            this.toolStripDropDownButtonFile.Size = new System.Drawing.Size(54, 22);
            this.toolStripDropDownButtonFile.Text = "File";
            // 
            // newToolStripMenuItemNew
            // 
            this.newToolStripMenuItemNew.Image = global::WinFormsGameUi.Properties.Resources.Document_Blank_icon;
            this.newToolStripMenuItemNew.Name = "newToolStripMenuItemNew";
            this.newToolStripMenuItemNew.Size = new System.Drawing.Size(170, 22);
            this.newToolStripMenuItemNew.Text = "New";
            this.newToolStripMenuItemNew.Click += new System.EventHandler(this.newToolStripMenuItemNew_Click);
            // 
            // openToolStripMenuItem1
            // 
            this.openToolStripMenuItem1.Image = global::WinFormsGameUi.Properties.Resources.folder_open_icon;
            this.openToolStripMenuItem1.Name = "openToolStripMenuItem1";
            this.openToolStripMenuItem1.Size = new System.Drawing.Size(170, 22);
            this.openToolStripMenuItem1.Text = "Open";
            this.openToolStripMenuItem1.Click += new System.EventHandler(this.openToolStripMenuItem1_Click);
            // 
            // saveToolStripMenuItem1
            // 
            this.saveToolStripMenuItem1.Image = global::WinFormsGameUi.Properties.Resources.Actions_document_save_icon;
            this.saveToolStripMenuItem1.Name = "saveToolStripMenuItem1";
            this.saveToolStripMenuItem1.Size = new System.Drawing.Size(170, 22);
            this.saveToolStripMenuItem1.Text = "Save";
            this.saveToolStripMenuItem1.Click += new System.EventHandler(this.saveToolStripMenuItem1_Click);
            // 
            // saveAsToolStripMenuItem
            // 
            this.saveAsToolStripMenuItem.Name = "saveAsToolStripMenuItem";
            this.saveAsToolStripMenuItem.Size = new System.Drawing.Size(170, 22);
            this.saveAsToolStripMenuItem.Text = "Save as...";
            this.saveAsToolStripMenuItem.Click += new System.EventHandler(this.saveAsToolStripMenuItem_Click);
            // 
            // openSampleToolStripMenuItem
            // 
            this.openSampleToolStripMenuItem.Name = "openSampleToolStripMenuItem";
            this.openSampleToolStripMenuItem.Size = new System.Drawing.Size(170, 22);
            this.openSampleToolStripMenuItem.Text = "Open sample";
            // 
            // showTreeToolStripMenuItem
            // 
            this.showTreeToolStripMenuItem.Name = "showTreeToolStripMenuItem";
            this.showTreeToolStripMenuItem.Size = new System.Drawing.Size(170, 22);
            this.showTreeToolStripMenuItem.Text = "Show tree";
            this.showTreeToolStripMenuItem.Click += new System.EventHandler(this.toggleTreeToolStripMenuItem_Click);
            // 
            // optionsToolStripMenuItem
            // 
            this.optionsToolStripMenuItem.Name = "optionsToolStripMenuItem";
            this.optionsToolStripMenuItem.Size = new System.Drawing.Size(170, 22);
            this.optionsToolStripMenuItem.Text = "Options...";
            this.optionsToolStripMenuItem.Click += new System.EventHandler(this.optionsToolStripMenuItem_Click);
            // 
            // checkForUpdatesToolStripMenuItem
            // 
            this.checkForUpdatesToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("checkForUpdatesToolStripMenuItem.Image")));
            this.checkForUpdatesToolStripMenuItem.Name = "checkForUpdatesToolStripMenuItem";
            this.checkForUpdatesToolStripMenuItem.Size = new System.Drawing.Size(170, 22);
            this.checkForUpdatesToolStripMenuItem.Text = "Check for updates";
            this.checkForUpdatesToolStripMenuItem.Click += new System.EventHandler(this.checkForUpdatesToolStripMenuItem_Click);
            // 
            // toolStripSeparator7
            // 
            this.toolStripSeparator7.Name = "toolStripSeparator7";
            this.toolStripSeparator7.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripButtonInspect
            // 
            this.toolStripButtonInspect.Image = global::WinFormsGameUi.Properties.Resources.Loupe_icon;
            this.toolStripButtonInspect.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonInspect.Name = "toolStripButtonInspect";
            this.toolStripButtonInspect.Size = new System.Drawing.Size(65, 22);
            this.toolStripButtonInspect.Text = "Inspect";
            this.toolStripButtonInspect.Click += new System.EventHandler(this.toolStripButtonInspect_Click);
            // 
            // toolStripButtonEdit
            // 
            this.toolStripButtonEdit.Image = global::WinFormsGameUi.Properties.Resources.Actions_tool_pointer_icon;
            this.toolStripButtonEdit.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonEdit.Name = "toolStripButtonEdit";
            this.toolStripButtonEdit.Size = new System.Drawing.Size(47, 22);
            this.toolStripButtonEdit.Text = "Edit";
            this.toolStripButtonEdit.Click += new System.EventHandler(this.toolStripButtonEdit_Click);
            // 
            // toolStripButtonRoads
            // 
            this.toolStripButtonRoads.Image = global::WinFormsGameUi.Properties.Resources.Road;
            this.toolStripButtonRoads.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonRoads.Name = "toolStripButtonRoads";
            this.toolStripButtonRoads.Size = new System.Drawing.Size(96, 22);
            this.toolStripButtonRoads.Text = "Add Roads";
            this.toolStripButtonRoads.DropDownClosed += new System.EventHandler(this.toolStripButtonRoads_DropDownClosed);
            this.toolStripButtonRoads.DropDownOpening += new System.EventHandler(this.toolStripButtonRoads_DropDownOpening);
            // Mono's PerformButtonClick (used by the shortcuts) raises only ButtonClick, so Roads and Delete are hooked on it.
            this.toolStripButtonRoads.ButtonClick += new System.EventHandler(this.toolStripButtonRoads_ButtonClick);
            // 
            // toolStripButtonEntryExit
            // 
            this.toolStripButtonEntryExit.Image = global::WinFormsGameUi.Properties.Resources.EntryExit;
            this.toolStripButtonEntryExit.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonEntryExit.Name = "toolStripButtonEntryExit";
            this.toolStripButtonEntryExit.Size = new System.Drawing.Size(103, 22);
            this.toolStripButtonEntryExit.Text = "Add Entry/Exit";
            this.toolStripButtonEntryExit.Click += new System.EventHandler(this.toolStripButtonEntryExit_Click);
            // 
            // toolStripButtonNewCrossing
            // 
            this.toolStripButtonNewCrossing.Image = global::WinFormsGameUi.Properties.Resources.new_crossing;
            this.toolStripButtonNewCrossing.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonNewCrossing.Name = "toolStripButtonNewCrossing";
            this.toolStripButtonNewCrossing.Size = new System.Drawing.Size(100, 22);
            this.toolStripButtonNewCrossing.Text = "New Crossing";
            this.toolStripButtonNewCrossing.Click += new System.EventHandler(this.toolStripButtonNewCrossing_Click);
            // 
            // toolStripButtonCars
            // 
            this.toolStripButtonCars.Image = global::WinFormsGameUi.Properties.Resources.car_256px;
            this.toolStripButtonCars.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonCars.Name = "toolStripButtonCars";
            this.toolStripButtonCars.Size = new System.Drawing.Size(75, 22);
            this.toolStripButtonCars.Text = "Add Cars";
            this.toolStripButtonCars.Click += new System.EventHandler(this.toolStripButtonCars_Click);
            // 
            // toolStripButtonDelete
            // 
            this.toolStripButtonDelete.Image = global::WinFormsGameUi.Properties.Resources.Actions_edit_delete_icon;
            this.toolStripButtonDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonDelete.Name = "toolStripButtonDelete";
            this.toolStripButtonDelete.Size = new System.Drawing.Size(72, 22);
            this.toolStripButtonDelete.Text = "Delete";
            this.toolStripButtonDelete.ButtonClick += new System.EventHandler(this.toolStripButtonDelete_Click);
            // 
            // toolStripDropDownButtonDebug
            // 
            this.toolStripDropDownButtonDebug.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.loggingToolStripMenuItem,
            this.inputStatusToolStripMenuItem,
            this.toolStripSeparator1,
            this.performanceTimelinehorizontalToolStripMenuItem,
            this.toolStripSeparator3});
            this.toolStripDropDownButtonDebug.Image = global::WinFormsGameUi.Properties.Resources.bug;
            this.toolStripDropDownButtonDebug.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripDropDownButtonDebug.Name = "toolStripDropDownButtonDebug";
            this.toolStripDropDownButtonDebug.Size = new System.Drawing.Size(71, 22);
            this.toolStripDropDownButtonDebug.Text = "Debug";
            this.toolStripDropDownButtonDebug.Click += new System.EventHandler(this.toolStripButtonDebug_Click);
            // 
            // loggingToolStripMenuItem
            // 
            this.loggingToolStripMenuItem.Name = "loggingToolStripMenuItem";
            this.loggingToolStripMenuItem.Size = new System.Drawing.Size(315, 22);
            this.loggingToolStripMenuItem.Text = "Log user input...";
            this.loggingToolStripMenuItem.Click += new System.EventHandler(this.loggingToolStripMenuItem_Click);
            // 
            // inputStatusToolStripMenuItem
            // 
            this.inputStatusToolStripMenuItem.Name = "inputStatusToolStripMenuItem";
            this.inputStatusToolStripMenuItem.Size = new System.Drawing.Size(315, 22);
            this.inputStatusToolStripMenuItem.Text = "Show mouse and keyboard input in status bar";
            this.inputStatusToolStripMenuItem.Click += new System.EventHandler(this.inputStatusToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(312, 6);
            // 
            // performanceTimelinehorizontalToolStripMenuItem
            // 
            this.performanceTimelinehorizontalToolStripMenuItem.Name = "performanceTimelinehorizontalToolStripMenuItem";
            this.performanceTimelinehorizontalToolStripMenuItem.Size = new System.Drawing.Size(315, 22);
            this.performanceTimelinehorizontalToolStripMenuItem.Text = "Performance timeline";
            this.performanceTimelinehorizontalToolStripMenuItem.Click += new System.EventHandler(this.performanceTimelineToolStripMenuItem_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(312, 6);
            // 
            // toolStripButtonUndo
            // 
            this.toolStripButtonUndo.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonUndo.Image = global::WinFormsGameUi.Properties.Resources.Undo_icon;
            this.toolStripButtonUndo.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonUndo.Name = "toolStripButtonUndo";
            this.toolStripButtonUndo.Size = new System.Drawing.Size(32, 22);
            this.toolStripButtonUndo.Text = "Undo";
            this.toolStripButtonUndo.ButtonClick += new System.EventHandler(this.toolStripButtonUndo_Click);
            this.toolStripButtonUndo.DropDownItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.toolStripButtonUndo_DropDownItemClicked);
            // 
            // toolStripButtonRedo
            // 
            this.toolStripButtonRedo.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonRedo.Image = global::WinFormsGameUi.Properties.Resources.Redo_icon;
            this.toolStripButtonRedo.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonRedo.Name = "toolStripButtonRedo";
            this.toolStripButtonRedo.Size = new System.Drawing.Size(32, 22);
            this.toolStripButtonRedo.Text = "Redo";
            this.toolStripButtonRedo.ButtonClick += new System.EventHandler(this.toolStripButtonRedo_Click);
            this.toolStripButtonRedo.DropDownItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.toolStripButtonRedo_DropDownItemClicked);
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripButtonRun
            // 
            this.toolStripButtonRun.Image = global::WinFormsGameUi.Properties.Resources.Step_Forward_Normal_icon;
            this.toolStripButtonRun.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonRun.Name = "toolStripButtonRun";
            this.toolStripButtonRun.Size = new System.Drawing.Size(60, 22);
            this.toolStripButtonRun.Text = "Run";
            this.toolStripButtonRun.ButtonClick += new System.EventHandler(this.toolStripButtonRun_Click);
            this.toolStripButtonRun.DropDownOpening += new System.EventHandler(this.toolStripButtonRun_DropDownOpening);
            // 
            // toolStripButtonStep
            // 
            this.toolStripButtonStep.Image = global::WinFormsGameUi.Properties.Resources.Step_Forward_Normal_Blue_icon;
            this.toolStripButtonStep.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonStep.Name = "toolStripButtonStep";
            this.toolStripButtonStep.Size = new System.Drawing.Size(50, 22);
            this.toolStripButtonStep.Text = "Step";
            this.toolStripButtonStep.Click += new System.EventHandler(this.toolStripButtonStep_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripButtonStats
            // 
            this.toolStripButtonStats.Image = global::WinFormsGameUi.Properties.Resources.chart_icon;
            this.toolStripButtonStats.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonStats.Name = "toolStripButtonStats";
            this.toolStripButtonStats.Size = new System.Drawing.Size(52, 22);
            this.toolStripButtonStats.Text = "Stats";
            this.toolStripButtonStats.Click += new System.EventHandler(this.toolStripButtonStats_Click);
            // 
            // toolStripButtonAerial
            // 
            this.toolStripButtonAerial.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonAerial.Image")));
            this.toolStripButtonAerial.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonAerial.Name = "toolStripButtonAerial";
            this.toolStripButtonAerial.Size = new System.Drawing.Size(57, 22);
            this.toolStripButtonAerial.Text = "Aerial";
            this.toolStripButtonAerial.Click += new System.EventHandler(this.toolStripButtonAerial_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(177, 6);
            // 
            // viewToolStripMenuItem
            // 
            this.viewToolStripMenuItem.Name = "viewToolStripMenuItem";
            this.viewToolStripMenuItem.Size = new System.Drawing.Size(32, 19);
            this.viewToolStripMenuItem.Text = "View";
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.lblWorldTime,
            this.progBarWorldTime,
            this.lblFps,
            this.lblTimeMult,
            this.lblMouseAndKeyInput,
            this.lblDebugInfo});
            this.statusStrip1.Location = new System.Drawing.Point(0, 769);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(1278, 22);
            this.statusStrip1.TabIndex = 3;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // lblWorldTime
            // 
            this.lblWorldTime.Name = "lblWorldTime";
            this.lblWorldTime.Size = new System.Drawing.Size(78, 17);
            this.lblWorldTime.Text = "lblWorldTime";
            // 
            // lblFps
            // 
            this.lblFps.Name = "lblFps";
            this.lblFps.Size = new System.Drawing.Size(38, 17);
            this.lblFps.Text = "lblFps";
            // 
            // lblTimeMult
            // 
            this.lblTimeMult.Name = "lblTimeMult";
            this.lblTimeMult.Size = new System.Drawing.Size(68, 17);
            this.lblTimeMult.Text = "lbTimeMult";
            this.lblTimeMult.Click += new System.EventHandler(this.lblTimeMult_Click);
            // 
            // lblMouseAndKeyInput
            // 
            this.lblMouseAndKeyInput.Name = "lblMouseAndKeyInput";
            this.lblMouseAndKeyInput.Size = new System.Drawing.Size(75, 17);
            this.lblMouseAndKeyInput.Text = "lblMousePos";
            // 
            // lblDebugInfo
            // 
            this.lblDebugInfo.Name = "lblDebugInfo";
            this.lblDebugInfo.Size = new System.Drawing.Size(76, 17);
            this.lblDebugInfo.Text = "lblDebugInfo";
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem2,
            this.toolStripMenuItem3,
            this.toolStripMenuItem4});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(190, 70);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new System.Drawing.Size(189, 22);
            this.toolStripMenuItem2.Text = "toolStripMenuItem2";
            // 
            // toolStripMenuItem3
            // 
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            this.toolStripMenuItem3.Size = new System.Drawing.Size(189, 22);
            this.toolStripMenuItem3.Text = "toolStripMenuItem3";
            // 
            // toolStripMenuItem4
            // 
            this.toolStripMenuItem4.Name = "toolStripMenuItem4";
            this.toolStripMenuItem4.Size = new System.Drawing.Size(189, 22);
            this.toolStripMenuItem4.Text = "toolStripMenuItem4 a";
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            // 
            // treeView1
            // 
            this.treeView1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)));
            this.treeView1.Location = new System.Drawing.Point(0, 25);
            this.treeView1.Name = "treeView1";
            this.treeView1.Size = new System.Drawing.Size(358, 741);
            this.treeView1.TabIndex = 6;
            this.treeView1.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeView1_BeforeSelect);
            this.treeView1.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterSelect);
            // 
            // chart1
            // 
            this.chart1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            chartArea1.Name = "ChartArea1";
            this.chart1.ChartAreas.Add(chartArea1);
            legend1.Name = "Legend1";
            this.chart1.Legends.Add(legend1);
            this.chart1.Location = new System.Drawing.Point(364, 25);
            this.chart1.Name = "chart1";
            series1.ChartArea = "ChartArea1";
            series1.Legend = "Legend1";
            series1.Name = "Series1";
            this.chart1.Series.Add(series1);
            this.chart1.Size = new System.Drawing.Size(914, 744);
            this.chart1.TabIndex = 1;
            this.chart1.Text = "chart1";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.pictureBox1.ContextMenuStrip = this.contextMenuStrip1;
            this.pictureBox1.Location = new System.Drawing.Point(0, 25);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(1278, 744);
            this.pictureBox1.TabIndex = 4;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Click += new System.EventHandler(this.pictureBox1_Click);
            this.pictureBox1.DoubleClick += new System.EventHandler(this.pictureBox1_DoubleClick);
            this.pictureBox1.MouseClick += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseClick);
            this.pictureBox1.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseDoubleClick);
            this.pictureBox1.MouseCaptureChanged += new System.EventHandler(this.pictureBox1_MouseCaptureChanged);
            this.pictureBox1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseDown);
            this.pictureBox1.MouseHover += new System.EventHandler(this.pictureBox1_MouseHover);
            this.pictureBox1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseMove);
            this.pictureBox1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseUp);
            // 
            // progBarWorldTime
            // 
            this.progBarWorldTime.Name = "progBarWorldTime";
            this.progBarWorldTime.Minimum = 0;
            this.progBarWorldTime.Maximum = 100;
            this.progBarWorldTime.Size = new System.Drawing.Size(100, 10);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1278, 791);
            this.Controls.Add(this.treeView1);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.chart1);
            this.Controls.Add(this.pictureBox1);
            this.KeyPreview = true;
            this.Name = "Form1";
            this.Text = "Form1";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Form1_FormClosed);
            this.Load += new System.EventHandler(this.Form1_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Form1_KeyDown);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.Form1_KeyUp);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.contextMenuStrip1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.chart1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton toolStripButtonEdit;
        private System.Windows.Forms.ToolStripButton toolStripButtonInspect;
        private System.Windows.Forms.ToolStripMenuItem viewToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel lblWorldTime;
        private System.Windows.Forms.ToolStripStatusLabel lblTimeMult;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem3;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem4;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ToolStripButton toolStripButtonStep;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
        private System.Windows.Forms.ToolStripButton toolStripButtonStats;
        private System.Windows.Forms.ToolStripSplitButton toolStripButtonDelete;
        private System.Windows.Forms.ToolStripDropDownButton toolStripDropDownButtonFile;
        private System.Windows.Forms.ToolStripMenuItem newToolStripMenuItemNew;
        private System.Windows.Forms.ToolStripMenuItem openToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem saveToolStripMenuItem1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator7;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.ToolStripButton toolStripButtonAerial;
        private System.Windows.Forms.ToolStripStatusLabel lblDebugInfo;
        private System.Windows.Forms.ToolStripStatusLabel lblFps;
        private System.Windows.Forms.ToolStripButton toolStripButtonCars;
        private System.Windows.Forms.ToolStripMenuItem saveAsToolStripMenuItem;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        private System.Windows.Forms.ToolStripMenuItem openSampleToolStripMenuItem;
        private System.Windows.Forms.ToolStripStatusLabel lblMouseAndKeyInput;
        private BufferedTreeView treeView1;
        private System.Windows.Forms.ToolStripMenuItem showTreeToolStripMenuItem;
        private System.Windows.Forms.ToolStripSplitButton toolStripButtonUndo;
        private System.Windows.Forms.ToolStripSplitButton toolStripButtonRedo;
        private System.Windows.Forms.ToolStripButton toolStripButtonEntryExit;
        private System.Windows.Forms.DataVisualization.Charting.Chart chart1;
        private System.Windows.Forms.ToolStripButton toolStripButtonNewCrossing;
        private System.Windows.Forms.ToolStripMenuItem optionsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem checkForUpdatesToolStripMenuItem;
        private System.Windows.Forms.ToolStripSplitButton toolStripButtonRun;
        private System.Windows.Forms.ToolStripDropDownButton toolStripDropDownButtonDebug;
        private System.Windows.Forms.ToolStripMenuItem loggingToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem inputStatusToolStripMenuItem;
        private System.Windows.Forms.ToolStripSplitButton toolStripButtonRoads;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem performanceTimelinehorizontalToolStripMenuItem;
        private System.Windows.Forms.ToolStripProgressBar progBarWorldTime;
    }
}
