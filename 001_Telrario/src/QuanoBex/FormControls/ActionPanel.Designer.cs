namespace QuanoBex.FormControls {
    partial class ActionPanel {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            if (_controller != null &&
                _controller.AgentState  != null) {
                _controller.AgentState.OnTelrarioHealthChanged -= AgentState_OnTelrarioHealthChanged;
                _controller.AgentState.OnCoreErrorChanged       -= AgentState_OnCoreErrorChanged;
                _controller.AgentState.OnIISFullAppStatusChanged   -= AgentState_OnAppStatusChanged;
                _controller.AgentState.OnServiceStatusChanged   -= AgentState_OnServiceStatusChanged;
                _controller.AgentState.OnServiceSensorStatusChanged -= AgentState_OnServiceSensorStatusChanged;
                _controller.AgentState.OnConnectionStatusChanged  -= AgentState_OnConnectionStatusChanged;
                _controller.MsgController.OnConfigSettingsReceived -= MessageController_OnConfigSettingsReceived;
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.labelStatusDescription = new System.Windows.Forms.Label();
            this.btnAction = new System.Windows.Forms.Button();
            this.labelStatusHeader = new System.Windows.Forms.Label();
            this.btnConfig = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelStatusDescription
            // 
            this.labelStatusDescription.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelStatusDescription.Font = new System.Drawing.Font("Segoe UI", 10.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelStatusDescription.Location = new System.Drawing.Point(3, 133);
            this.labelStatusDescription.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelStatusDescription.Name = "labelStatusDescription";
            this.labelStatusDescription.Size = new System.Drawing.Size(488, 135);
            this.labelStatusDescription.TabIndex = 5;
            this.labelStatusDescription.Text = "Status description goes here";
            this.labelStatusDescription.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // btnAction
            // 
            this.btnAction.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.btnAction.BackColor = System.Drawing.Color.Transparent;
            this.btnAction.Font = new System.Drawing.Font("Segoe UI", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnAction.Location = new System.Drawing.Point(107, 77);
            this.btnAction.Margin = new System.Windows.Forms.Padding(2);
            this.btnAction.Name = "btnAction";
            this.btnAction.Size = new System.Drawing.Size(274, 54);
            this.btnAction.TabIndex = 4;
            this.btnAction.Text = "Necessary Action";
            this.btnAction.UseVisualStyleBackColor = false;
            this.btnAction.Click += new System.EventHandler(this.btnAction_Click);
            // 
            // labelStatusHeader
            // 
            this.labelStatusHeader.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelStatusHeader.Font = new System.Drawing.Font("Segoe UI", 22.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelStatusHeader.Location = new System.Drawing.Point(3, 4);
            this.labelStatusHeader.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelStatusHeader.Name = "labelStatusHeader";
            this.labelStatusHeader.Size = new System.Drawing.Size(488, 71);
            this.labelStatusHeader.TabIndex = 3;
            this.labelStatusHeader.Text = "Status Header Goes Here";
            this.labelStatusHeader.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // btnConfig
            // 
            this.btnConfig.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnConfig.Enabled = false;
            this.btnConfig.Location = new System.Drawing.Point(10, 271);
            this.btnConfig.Name = "btnConfig";
            this.btnConfig.Size = new System.Drawing.Size(133, 23);
            this.btnConfig.TabIndex = 6;
            this.btnConfig.Text = "Open Config Directory";
            this.btnConfig.UseVisualStyleBackColor = true;
            this.btnConfig.Click += new System.EventHandler(this.btnConfig_Click);
            // 
            // ActionPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btnConfig);
            this.Controls.Add(this.labelStatusDescription);
            this.Controls.Add(this.btnAction);
            this.Controls.Add(this.labelStatusHeader);
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "ActionPanel";
            this.Size = new System.Drawing.Size(494, 297);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label labelStatusDescription;
        private System.Windows.Forms.Button btnAction;
        private System.Windows.Forms.Label labelStatusHeader;
        private System.Windows.Forms.Button btnConfig;
    }
}
