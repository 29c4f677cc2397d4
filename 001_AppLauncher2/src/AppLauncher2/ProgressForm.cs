/*
 * Downloads a setup file from a URL on a background thread while a small dialog shows progress. If
 * the saved file passes a size check, it then runs the installer and closes the main window. The
 * constructor creates the window handle and starts the worker at once. The worker reads the file
 * in chunks, passes each progress update to the UI thread through Invoke, and closes the dialog
 * when it ends. The worker and the cancel button share the AppCentralDownloadThreadEnable flag:
 * clearing it stops the chunk loop at its next check, and cleanup, the closing event and the size
 * check still run afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using AppLauncher2.Utility;
using AppLauncher2.Utility.CheckFileSizeUtility;
using AppLauncher2.Utility.InstallAppCentralUtility;
using AppLauncher2.Utility.InstallUtility;

namespace AppLauncher2
{
	public class ProgressForm : Form
	{
		private delegate void UpdateProgressBarDelegate(int value);

		private delegate void UpdateProgressDelegate(double value, long totalBytesDownloaded, long updateFileSize);

		private delegate void CloseFormDelegate();

		private delegate void ChangeUpdateURLDelegate(string updateURL);

		private IContainer components = null;

		private Button cancelButton;

		public ProgressBar progressBar1;

		public PictureBox pictureBox1;

		private Thread downloadThread;

		private string updateURL;

		private string saveLocation;

		private ComponentResourceManager LauncherResources;

		private string formName;

		private string installLanguage;

		private Form1 form;

		/// <summary>
		/// Checked before each chunk is written. It is set true just before a worker starts and
		/// false on failure, on completion or on cancel.
		/// </summary>
		public bool AppCentralDownloadThreadEnable = false;

		/// <summary>
		/// Starts with an empty handler, so the worker can raise the event at the end with no
		/// subscribers and no null check.
		/// </summary>
		public event EventHandler AppCentralDownloadThreadClosing = delegate
		{
		};

		public ProgressForm()
		{
			this.InitializeComponent();
		}

		public ProgressForm(string updateURL, Form1 form)
			: this()
		{
			this.LauncherResources = new ComponentResourceManager(typeof(global::AppLauncher2.LauncherResources));
			this.updateURL = updateURL;
			base.Controls.Remove(this.pictureBox1);
			this.progressBar1.Visible = true;
			this.form = form;
			this.CreateHandle(); // The download thread then reaches the form on its own thread, also before it is shown
			this.ProgressFormUpdate();
		}

		/// <summary>
		/// Sets the flag before Start so that the loop's first check passes. Each call starts
		/// another worker thread.
		/// </summary>
		private void ProgressFormUpdate()
		{
			this.progressBar1.Visible = true;
			this.downloadThread = new Thread(DownloadThread);
			this.AppCentralDownloadThreadEnable = true;
			this.downloadThread.Start();
		}

		private void DownloadThread()
		{
			this.installLanguage = global::Utility.LanguageUtility.Language.getInstallLanguage();
			this.saveLocation = InstallAppCentralUtility.setSaveLocation();
			this.formName = (string)this.LauncherResources.GetObject("ProgressFormTest");
			HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(new Uri(this.updateURL));
			HttpWebResponse httpWebResponse = null;
			try
			{
				httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
			}
			catch (WebException)
			{
				this.AppCentralDownloadThreadEnable = false;
				Form1.countProgress--;
				MessageBox.Show((string)this.LauncherResources.GetObject("NoUpdates"));
				this.CloseForm();
			}
			// A failed first request leaves the response null, and the catch has already closed
			// the dialog, so the worker just ends.
			if (httpWebResponse == null)
			{
				return;
			}
			// ContentLength is -1 when the server sends no length, and the ratio computed below
			// then stays 0.
			long contentLength = httpWebResponse.ContentLength;
			httpWebResponse.Close();
			Console.WriteLine("The file size for the update is " + contentLength);
			long totalDownloadedByte = 0;
			using (WebClient webClient = new WebClient())
			{
				using (Stream inputStream = webClient.OpenRead(new Uri(this.updateURL)))
				{
					using (Stream outputStream = new FileStream(this.saveLocation, FileMode.Create, FileAccess.Write, FileShare.None))
					{
						int bytesRead = 0;
						byte[] downloadBuffer = new byte[500000];
						Console.WriteLine("Buffer size is " + downloadBuffer.Length);
						try
						{
							while ((bytesRead = inputStream.Read(downloadBuffer, 0, downloadBuffer.Length)) > 0 && this.AppCentralDownloadThreadEnable)
							{
								outputStream.Write(downloadBuffer, 0, bytesRead);
								totalDownloadedByte += bytesRead;
								double currentProgress = contentLength > 0 ? (double)totalDownloadedByte / (double)contentLength : 0.0;
								// Step and Maximum are both 400, so the fraction maps onto the
								// bar: 250,000 of 1,000,000 bytes gives 0.25 × 400 = 100.
								int value = (int)(currentProgress * this.progressBar1.Step);
								Console.WriteLine(value);
								this.UpdateProgressBar(value);
								this.UpdateProgress(currentProgress, totalDownloadedByte, contentLength);
								Console.WriteLine("Total bytes downloaded: " + totalDownloadedByte + " ProgressValue: " + value + " Percent: " + currentProgress * 100.0);
								// With a 500,000-byte buffer and an 800 ms pause per chunk, the
								// copy runs at no more than about 625,000 bytes per second.
								Thread.Sleep(800);
							}
						}
						catch (WebException)
						{
							MessageBox.Show((string)this.LauncherResources.GetObject("LostInternet"));
						}
						catch (IOException)
						{
							MessageBox.Show((string)this.LauncherResources.GetObject("LostInternet"));
						}
						// Runs alike after a normal end, a cancel or a caught read/write error.
						this.AppCentralDownloadThreadEnable = false;
						Form1.countProgress--;
						outputStream.Close();
					}
					inputStream.Close();
				}
			}
			this.AppCentralDownloadThreadClosing(this, EventArgs.Empty);
			this.CloseForm();
			Thread.Sleep(3000);
			// Installing and closing the main window happen only when the saved file passes the
			// size check against the first response's length, and this check also runs after a
			// cancel.
			if (CheckFileSizeUtility.checkFileSize(this.saveLocation, contentLength))
			{
				InstallAppCentralUtility.installAppCentral();
				this.form.closeForm1(this.form);
			}
		}

		private void cancelButton_Click(object sender, EventArgs e)
		{
			this.AppCentralDownloadThreadEnable = false;
			base.Close();
		}

		/// <summary>
		/// Invoke is synchronous, so the worker waits until the UI thread has set the value.
		/// </summary>
		public void UpdateProgressBar(int value)
		{
			if (base.InvokeRequired)
			{
				UpdateProgressBarDelegate method = UpdateProgressBar;
				Invoke(method, value);
			}
			else
			{
				this.progressBar1.Value = value;
				Console.WriteLine("bbb" + this.progressBar1.Value);
			}
		}

		public void UpdateProgress(double value, long totalBytesDownloaded, long updateFileSize)
		{
			if (base.InvokeRequired)
			{
				UpdateProgressDelegate method = UpdateProgress;
				Invoke(method, value, totalBytesDownloaded, updateFileSize);
				return;
			}
			// Example: the values 0.25, 250,000 and 1,000,000 give the title prefix followed by
			// 25% and 250KB/1000KB.
			this.Text = this.formName + "     " + (int)(value * 100.0) + "%      " + totalBytesDownloaded / 1000 + "KB/" + updateFileSize / 1000 + "KB";
		}

		public void CloseForm()
		{
			if (base.InvokeRequired)
			{
				CloseFormDelegate method = CloseForm;
				Invoke(method);
			}
			else
			{
				base.Close();
			}
		}

		/// <summary>
		/// Stores the new URL on the UI thread and starts a fresh download thread for it.
		/// </summary>
		public void ChangeUpdateURL(string updateURL)
		{
			if (base.InvokeRequired)
			{
				ChangeUpdateURLDelegate method = ChangeUpdateURL;
				Invoke(method, updateURL);
			}
			else
			{
				this.updateURL = updateURL;
				Console.WriteLine(this.updateURL);
				this.ProgressFormUpdate();
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(ProgressForm));
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.cancelButton = new System.Windows.Forms.Button();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)this.pictureBox1).BeginInit();
			base.SuspendLayout();
			this.progressBar1.BackColor = System.Drawing.SystemColors.Control;
			resources.ApplyResources(this.progressBar1, "progressBar1");
			this.progressBar1.Maximum = 400;
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Step = 400;
			this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Click += new System.EventHandler(cancelButton_Click);
			resources.ApplyResources(this.pictureBox1, "pictureBox1");
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.TabStop = false;
			resources.ApplyResources(this, "$this");
			base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			base.ControlBox = false;
			base.Controls.Add(this.pictureBox1);
			base.Controls.Add(this.cancelButton);
			base.Controls.Add(this.progressBar1);
			base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			base.Name = "ProgressForm";
			base.ShowIcon = false;
			base.ShowInTaskbar = false;
			((System.ComponentModel.ISupportInitialize)this.pictureBox1).EndInit();
			base.ResumeLayout(false);
		}
	}
}
