namespace NCIndex
{
    partial class ProjectInstaller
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

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.NCIndexProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
            this.NCIndexInstaller = new System.ServiceProcess.ServiceInstaller();
            // 
            // NCIndexProcessInstaller1
            // 
            this.NCIndexProcessInstaller1.Account = System.ServiceProcess.ServiceAccount.NetworkService;
            this.NCIndexProcessInstaller1.Password = null;
            this.NCIndexProcessInstaller1.Username = null;
            // 
            // NCIndexInstaller
            // 
            this.NCIndexInstaller.ServiceName = "NCIndex";
            this.NCIndexInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.NCIndexProcessInstaller1,
            this.NCIndexInstaller});

        }

        #endregion

        private System.ServiceProcess.ServiceProcessInstaller NCIndexProcessInstaller1;
        private System.ServiceProcess.ServiceInstaller NCIndexInstaller;
    }
}
