namespace QuanoBex.FormControls
{
    partial class TelrarioStatusStrip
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
            if (disposing)
            {
                if (_controller != null && _controller.AgentState != null)
                {
                    _controller.AgentState.OnServiceStatusChanged -= AgentState_OnServiceStatusChanged;
                    _controller.AgentState.OnIISFullAppStatusChanged -= AgentState_OnIISFullAppStatusChanged;
                    _controller.AgentState.OnServiceSensorStatusChanged -= AgentState_OnServiceSensorStatusChanged;
                    _controller.AgentState.OnConnectionStatusChanged -= AgentState_OnConnectionStatusChanged;
                    _controller.AgentState.OnTelrarioHealthChanged -= AgentState_OnTelrarioHealthChanged;
                    _controller.AgentState.OnIISExpressAppStatusChanged -= AgentState_OnIISExpressAppStatusChanged;
                    _controller.MsgController.OnRemoteStatusReceived -= MsgController_OnRemoteStatusReceived;
                }
                components?.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblIISFullSensors = new TelrarioToolStripStatusLabel();
            this.lblIISExpressSensors = new TelrarioToolStripStatusLabel();
            this.lblTeamServer = new TelrarioToolStripStatusLabel();
            this.lblTelrarioSvc = new TelrarioToolStripStatusLabel();
            this.progressSetup = new System.Windows.Forms.ToolStripProgressBar();
            this.SuspendLayout();
            // 
            // lblIISFullSensors
            // 
            this.lblIISFullSensors.Image = global::QuanoBex.QuanoBexResources.status_gray;
            this.lblIISFullSensors.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.lblIISFullSensors.Name = "lblIISFullSensors";
            this.lblIISFullSensors.Padding = new System.Windows.Forms.Padding(0, 0, 4, 0);
            this.lblIISFullSensors.Size = new System.Drawing.Size(55, 17);
            this.lblIISFullSensors.Text = "IIS Sensors";
            this.lblIISFullSensors.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Right;
            this.lblIISFullSensors.BorderStyle = System.Windows.Forms.Border3DStyle.Etched;
            this.lblIISFullSensors.Font = new System.Drawing.Font("Segoe UI", 8F);
            // 
            // lblIISExpressSensors
            // 
            this.lblIISExpressSensors.BorderStyle = System.Windows.Forms.Border3DStyle.Etched;
            this.lblIISExpressSensors.Font = new System.Drawing.Font("Segoe UI", 8F);
            this.lblIISExpressSensors.Image = global::QuanoBex.QuanoBexResources.status_gray;
            this.lblIISExpressSensors.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.lblIISExpressSensors.Name = "lblIISExpressSensors";
            this.lblIISExpressSensors.Padding = new System.Windows.Forms.Padding(0, 0, 4, 0);
            this.lblIISExpressSensors.Size = new System.Drawing.Size(55, 17);
            this.lblIISExpressSensors.Text = "IIS Express Sensors";
            // 
            // lblTeamServer
            // 
            this.lblTeamServer.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Right;
            this.lblTeamServer.BorderStyle = System.Windows.Forms.Border3DStyle.Etched;
            this.lblTeamServer.Font = new System.Drawing.Font("Segoe UI", 8F);
            this.lblTeamServer.Image = global::QuanoBex.QuanoBexResources.status_gray;
            this.lblTeamServer.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.lblTeamServer.Name = "lblTeamServer";
            this.lblTeamServer.Padding = new System.Windows.Forms.Padding(0, 0, 4, 0);
            this.lblTeamServer.Size = new System.Drawing.Size(85, 17);
            this.lblTeamServer.Text = "Telrario UI";
            // 
            // lblTelrarioSvc
            // 
            this.lblTelrarioSvc.BorderStyle = System.Windows.Forms.Border3DStyle.Etched;
            this.lblTelrarioSvc.Font = new System.Drawing.Font("Segoe UI", 8F);
            this.lblTelrarioSvc.Image = global::QuanoBex.QuanoBexResources.status_gray;
            this.lblTelrarioSvc.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.lblTelrarioSvc.Name = "lblTelrarioSvc";
            this.lblTelrarioSvc.Padding = new System.Windows.Forms.Padding(0, 0, 4, 0);
            this.lblTelrarioSvc.Size = new System.Drawing.Size(88, 17);
            this.lblTelrarioSvc.Text = "Agent Windows Service";
            this.lblTelrarioSvc.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Right;
            // 
            // progressSetup
            // 
            this.progressSetup.Name = "progressSetup";
            this.progressSetup.Size = new System.Drawing.Size(85, 15);
            // 
            // TelrarioStatusStrip
            // 
            this.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.lblTelrarioSvc,
            this.lblTeamServer,
            this.lblIISFullSensors,
            this.lblIISExpressSensors,
            this.progressSetup});
            this.ShowItemToolTips = true;
            this.SizingGrip = true;
            this.ResumeLayout(false);

        }

        #endregion
        private TelrarioToolStripStatusLabel lblIISFullSensors;
        private TelrarioToolStripStatusLabel lblIISExpressSensors;
        private TelrarioToolStripStatusLabel lblTeamServer;
        private TelrarioToolStripStatusLabel lblTelrarioSvc;
        private System.Windows.Forms.ToolStripProgressBar progressSetup;
    }
}
