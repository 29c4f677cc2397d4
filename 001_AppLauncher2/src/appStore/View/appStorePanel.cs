/*
 * Defines an empty Panel subclass whose designer setup only creates a component container. Dispose
 * releases that container before the base panel's own disposal, so any components added to it are
 * disposed together with the panel.
 */
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Win32;
using AppLauncher2;


namespace appStore.View
{
    public class appStorePanel: Panel
    {
        private System.ComponentModel.IContainer components = null;

        public appStorePanel()
        {
            InitializeComponent();                                                  
        }                  

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code          
     
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
           
        }

        #endregion        
    }
}
