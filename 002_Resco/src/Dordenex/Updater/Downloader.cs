using System;
using System.Threading;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.IO;
using System.Net;

namespace Dordenex.Updater
{
	/// <summary>
	/// Downloads a file and saves it to file in the local file system.
	/// Done asynchronously so not to block the main UI thread.
	/// </summary>
	public class Downloader
	{
		private const int m_DataBlockSize = 0x10000;			// Size of each block read from the response stream
		private Thread m_ThreadDownload = null;
		private string m_Source;								// Source file to download (URI)
		private string m_Destination;							// Destination on local filesystem
		private int m_BytesTransferred;
		private int m_DownloadSize;
		private int m_PercentComplete;
		private EventHandler m_DownloadComplete = null;
		private EventHandler m_ProgressNotify = null;
		private EventHandler m_ThreadExitNotify = null;
		private Control m_Parent = null;
		private bool m_bAbortDownload = false;
		private string m_LastErr;
		private DateTime m_RetryUntilTimestamp;
		private TimeSpan m_ErrTimeout;
		private HttpWebRequest m_req = null;
		private HttpWebResponse m_resp = null;
		private FileStream m_fs = null;
		private byte[] m_DataBuffer = null;

		#region API Methods
		[DllImport("coredll", EntryPoint = "GetDiskFreeSpaceEx")]
        private static extern bool GetDiskFreeSpaceEx(
            string directoryName,
            out long freeBytesAvailable,
            out long totalBytes,
            out long totalFreeBytes);
		#endregion

		public Downloader(Control parent, EventHandler downloadComplete, EventHandler progressNotify)
		{
			m_Parent = parent;
			m_DownloadComplete = downloadComplete;
			m_ProgressNotify = progressNotify;
		}

		#region Properties
		/// <summary>
		/// If an error occurs during the download, the err message is available in this property
		/// for as long as the downloader is alive.
		/// </summary>
		public string LastErr
		{
			get
			{
				return m_LastErr;
			}
		}

		/// <summary>
		/// As the downloader can encounter I/O errors, the caller may want to know where the file has
		/// been saved, before is was aborted.
		/// </summary>
		public string Destination
		{
			get
			{
				return m_Destination;
			}
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Downloads a file from an HTTP source, and saves it to a path on the local file system.
		/// </summary>
		public void Download(string source, string destination)
		{
			if (null != m_ThreadDownload)
			{
				throw new System.InvalidOperationException("Cannot start download while one still in progress.");
			}

			m_Source = source;
			m_Destination = destination;
			m_BytesTransferred = 0;
			m_bAbortDownload = false;
			m_LastErr = string.Empty;
			m_RetryUntilTimestamp = DateTime.MinValue;

			// If there is the object of a previous ThreadDownload attempt hanging around, clean it up
			// NB: Don't do it at the bottom of this method, as your thread may get swapped out,
			// but then swapped back in when the download has finished downloading, and you would be
			// stopping the download that you wanted to start!
			ThreadCleanup();

			StatusLog.Trace("Download: Downloading file " + m_Source + " to " + m_Destination);

			m_ThreadDownload = new Thread(new ThreadStart(ThreadDownload));
			// Run below normal priority so the download does not slow down the UI thread.
			m_ThreadDownload.Priority = System.Threading.ThreadPriority.BelowNormal;
			m_ThreadDownload.Start();
		}


		/// <summary>
		/// If a download has been initiated, Cancel should be called to stop it.
		/// </summary>
		/// <param name="threadExitNotify">
		/// Event to notify once the download thread has exited.
		/// </param>
		/// <returns>
		/// True if the thread already exited, so the notify event will never be called.
		/// </returns>
		public bool Cancel(EventHandler threadExitNotify)
		{
			lock (this)
			{
				StatusLog.Trace("Downloader.Cancel: Checking m_ThreadDownload value");
				if (null != m_ThreadDownload)
				{
					StatusLog.Trace("Downloader.Cancel: Setting m_ThreadExitNotify value");
					m_ThreadExitNotify = threadExitNotify;
					m_bAbortDownload = true;
				}
				return (null == m_ThreadExitNotify);
			}
		}

		/// <summary>
		/// Number of bytes downloaded so far.
		/// </summary>
		public int BytesTransferred
		{
			get
			{
				return m_BytesTransferred;
			}
		}

		public int DownloadSize
		{
			get
			{
				return m_DownloadSize;
			}
		}

		/// <summary>
		/// Percentage of the download completed so far.
		/// </summary>
		public int PercentComplete
		{
			get
			{
				return m_PercentComplete;
			}
		}
		#endregion

		#region Private Async calls
		/// <summary>
		/// Only queues the request; the rest of the work runs in the async callbacks, which is why
		/// the fields hold state between them.
		/// </summary>
		private void ThreadDownload()
		{
			// Catch any exceptions in here, or they will not be catchable above the ThreadDownload!
			try
			{
				m_LastErr = string.Empty;

				m_req = (HttpWebRequest)HttpWebRequest.Create(m_Source);
				if (m_BytesTransferred > 0)
				{
					// On a retry, ask only for the bytes not yet written; for example, after 65536
					// of 200000 bytes the request covers 65536 to 200000.
					m_req.AddRange(m_BytesTransferred, m_DownloadSize);
				}
				m_req.BeginGetResponse(new System.AsyncCallback(OnResponseReceived), null);
			}
			catch (WebException webEx)
			{
				HandleException(webEx, "ThreadDownload: WebException ");
			}
			catch (UriFormatException uriEx)
			{
				HandleException(uriEx, "ThreadDownload: UriFormatException ");
			}
			catch (Exception ex)
			{
				HandleException(ex, "ThreadDownload: Exception ");
			}
		}

		void OnResponseReceived(IAsyncResult res)
		{
			// Wrap this into a try/catch to catch exceptions being thrown from a different thread, and re-raised here
			StatusLog.Trace("OnResponseReceived: Entered method");
			try
			{
				m_resp = (HttpWebResponse)m_req.EndGetResponse(res);
			}
			catch (WebException webEx)
			{
				HandleException(webEx, "OnResponseReceived: EndGetResponse WebException ");
				return;
			}
			catch (UriFormatException uriEx)
			{
				HandleException(uriEx, "OnResponseReceived: EndGetResponse UriFormatException ");
				return;
			}
			catch (Exception ex)
			{
				HandleException(ex, "OnResponseReceived: EndGetResponse Exception ");
				return;
			}

			if (null == m_DataBuffer)
			{
				m_DataBuffer = new byte[m_DataBlockSize];
			}

			// The file stream survives a retry, so size, progress and the target file are set up
			// only on the first response; resumed responses append to the existing stream.
			if (null == m_fs)
			{
				m_BytesTransferred = 0;
				// A response without a length gives -1 here; progress then stays at -1, and the
				// free space check always passes.
				m_DownloadSize = (int)(m_resp.ContentLength);
				// Start at -1 so the first computed percentage differs and always raises one
				// progress event.
				m_PercentComplete = -1;

				// Create the file that is to be copied to the local device
				try
				{
					string dir = Path.GetDirectoryName(m_Destination);

                    // Create destination directory if not exists
					try
					{
                        if (Directory.Exists(dir) == false)
                        {
                            Directory.CreateDirectory(dir);
                        }
					}
					catch { }

                    // Verify we have enough disk space to save this file ...
                    long nFreeBytesAvailable, nTotalNumberOfBytes, nTotalNumberOfFreeBytes;
                    if (true == GetDiskFreeSpaceEx(dir, out nFreeBytesAvailable, out nTotalNumberOfBytes, out nTotalNumberOfFreeBytes))
                    {
                        // The check runs only if the space query succeeds; if it fails, the
                        // download continues without checking.
                        if (nFreeBytesAvailable < m_DownloadSize)
                        {
                            HandleException(new IOException("Insuffient storage space."), "OnResponseReceived: Cannot download ");
                            return;
                        }
                    }

					m_fs = new FileStream(m_Destination, FileMode.Create);
				}
				catch (Exception ex)
				{
					HandleException(ex, "OnResponseReceived: FileStream Exception ");
					return;	// Not the problem for the connection though ...
				}
			}

			// Actually download the file
			try
			{
					m_resp.GetResponseStream().BeginRead(m_DataBuffer, 0, m_DataBlockSize, new System.AsyncCallback(OnDataRead), this);
			}
			catch (WebException webEx)
			{
				HandleException(webEx, "OnResponseReceived: GetResponseStream/BeginRead WebException ");
			}
			catch (UriFormatException uriEx)
			{
				HandleException(uriEx, "OnResponseReceived: GetResponseStream/BeginRead UriFormatException ");
			}
			catch (Exception ex)
			{
				HandleException(ex, "OnResponseReceived: GetResponseStream/BeginRead Exception ");
			}
		}

		void OnDataRead(IAsyncResult res)
		{
			try
			{
				if (m_bAbortDownload)
				{
					// Cancel the async stream
					ThreadCleanup();
					return;
				}

				int cbBytesRead = 0;

				// Get the data into the buffer
				try
				{
					cbBytesRead = m_resp.GetResponseStream().EndRead(res);
				}
				catch (Exception ex)
				{
					HandleException(ex, "OnDataRead: ResponseStream EndRead Exception ");
					return;	// Not the problem for the connection though ...
				}


				// Write it out to the file
				try
				{
					m_fs.Write(m_DataBuffer, 0, cbBytesRead);
				}
				catch (Exception ex)
				{
					HandleException(ex, "OnDataRead: FileStream Write Exception ");
					return;	// Not the problem for the connection though ...
				}

				// Update the download progress bar
				m_BytesTransferred += cbBytesRead;
				int nPercentComplete = m_PercentComplete;
				if (m_DownloadSize > 0)
				{
					// Multiply as long so large files do not overflow int; for example, 30000000
					// bytes times 100 exceeds int.MaxValue.
					m_PercentComplete = (int)(((long)m_BytesTransferred * 100) / m_DownloadSize);
				}
				// Raise progress only when the whole-number percent changes, so the UI thread is
				// marshalled at most about 100 times.
				if ((nPercentComplete != m_PercentComplete) && (null != m_ProgressNotify) && !m_bAbortDownload)
				{
					m_Parent.Invoke(m_ProgressNotify);
				}

				if (cbBytesRead > 0)
				{
					// Connected, so reset retry period
					m_RetryUntilTimestamp = DateTime.MinValue;

					try
					{
						m_resp.GetResponseStream().BeginRead(m_DataBuffer, 0, m_DataBlockSize, new System.AsyncCallback(OnDataRead), this);
					}
					catch (WebException webEx)
					{
						HandleException(webEx, "OnDataRead: GetResponseStream/BeginRead Exception ");
						return;	// Not the problem for the connection though ...
					}
					catch (UriFormatException uriEx)
					{
						HandleException(uriEx, "OnDataRead: GetResponseStream/BeginRead Exception ");
						return;	// Not the problem for the connection though ...
					}
					catch (Exception ex)
					{
						HandleException(ex, "OnDataRead: GetResponseStream/BeginRead Exception ");
						return;	// Not the problem for the connection though ...
					}

					// Check again after queuing the next read, because Cancel may have set the
					// flag in the meantime.
					if (m_bAbortDownload)
					{
						// Cancel the async stream
						ThreadCleanup();
						return;
					}
				}
				else if (m_BytesTransferred < m_DownloadSize)
				{
					StatusLog.Trace("OnDataRead: Connection error - data read returned zero bytes.");
					if (DateTime.MinValue == m_RetryUntilTimestamp)
					{
						StatusLog.Trace("OnDataRead: Initializing retry timestamp.");
						// m_ErrTimeout is never assigned in this class, so unless it is set
						// elsewhere the window has zero length.
						m_RetryUntilTimestamp = DateTime.Now + m_ErrTimeout;
					}

					m_LastErr = "Dropped Connection";
					ThreadCleanup();
					NotifyDownloadComplete();
				}
				else
				{
					// Download completed
					ThreadCleanup();
					NotifyDownloadComplete();
					StatusLog.Trace("OnDataRead: Called NotifyDownloadComplete.");
				}
			}
			catch (ObjectDisposedException)
			{
				// If the download is cancelled via the Cancel method, this will end the
				// download thread during a read, which will cause an ObjectDisposedException
				// We don't need to report this.
			}
			catch (Exception ex)
			{
				StatusLog.Log("OnDataRead: Caught exception: " + ex.Message);
			}
		}

		void NotifyDownloadComplete()
		{
			StatusLog.Trace("NotifyDownloadComplete: Entered method");
			if ((null != m_DownloadComplete) && !m_bAbortDownload)
			{
				// Don't notify if we are in a retry situation
				if ((DateTime.MinValue == m_RetryUntilTimestamp) || (DateTime.Now > m_RetryUntilTimestamp))
				{
					StatusLog.Trace("NotifyDownloadComplete: Firing download complete event.");
					m_Parent.Invoke(m_DownloadComplete);
				}
			}
		}

		void ThreadCleanup()
		{
			StatusLog.Trace("ThreadCleanup: Entered method");
			EventHandler saveThreadExitNotify = null;
			bool bRetry = false;

			// Protect against concurrent access from other threads.
			// The other thread (received on the UI thread) is Cancel. These two threads
			// will race very often, so need to prevent them having the thread object deleted out
			// from underneath them.
			lock (this)
			{
				if (null != m_req)
				{
					StatusLog.Trace("ThreadCleanup: Aborting request");
					m_req.Abort();
				}

				if (null != m_resp)
				{
					StatusLog.Trace("ThreadCleanup: Closing response");
					m_resp.Close();
				}


				// Tear down only when the download ended cleanly, was cancelled, has no retry
				// window yet, or its retry window has passed; otherwise keep the open file and
				// byte count so the next request resumes where it stopped.
				if ((string.Empty == m_LastErr) || m_bAbortDownload || (DateTime.MinValue == m_RetryUntilTimestamp) || (DateTime.Now > m_RetryUntilTimestamp))
				{
				if (null != m_fs)
				{
					m_fs.Close();
				}
				m_fs = null;
				m_req = null;
				m_resp = null;
				m_ThreadDownload = null;

				// Save off this object to dispose of later so we don't deadlock
				if (null != m_ThreadExitNotify)
				{
					StatusLog.Trace("ThreadCleanup: Saving m_ThreadExitNotify value");
					saveThreadExitNotify = m_ThreadExitNotify;
					m_ThreadExitNotify = null;
				}
				}
				else
				{
					StatusLog.Trace("ThreadCleanup: Attempting to recovering from connection error.");
					bRetry = true;
				}
			}

			if (bRetry)
			{
				// Pause before each retry so a server that keeps dropping the connection does
				// not cause a tight loop of requests.
				Thread.Sleep(250);		// Sanity check to prevent rapid explosion of retries
				// Retries by starting a new request on the current thread, outside the lock, as a
				// failed request notifies the UI thread; the next response resumes into the same
				// file stream.
				ThreadDownload();
			}

			StatusLog.Trace("ThreadCleanup: Checking m_ThreadExitNotify value");
			// Call the listeners outside of the lock to ensure that we never deadlock
			// in case we are being pumped within the context of the lock...
			if (null != saveThreadExitNotify)
			{
				StatusLog.Trace("ThreadCleanup: Calling ThreadExitNotify event");
				// Invoke marshals onto the UI thread and waits for it, so calling it inside the
				// lock could deadlock against Cancel, which locks on the UI thread.
				m_Parent.Invoke(saveThreadExitNotify);
			}
		}

		#endregion

		#region Error Handling
		void HandleException(WebException webEx, string msg)
		{
			m_LastErr = webEx.Message;
			StatusLog.Log(msg + webEx.Message);

            // Only a protocol error carries an HTTP response, so the cast is valid just in this
            // branch.
            if (webEx.Status == WebExceptionStatus.ProtocolError)
            {
                StatusLog.Log(msg + "Status Code=" + ((HttpWebResponse)webEx.Response).StatusCode);
                StatusLog.Log(msg + "Desc=" + ((HttpWebResponse)webEx.Response).StatusDescription);
            }

            ThreadCleanup();
			NotifyDownloadComplete();
		}

		void HandleException(UriFormatException uriEx, string msg)
		{
			m_LastErr = uriEx.Message;
			StatusLog.Log(msg + uriEx.Message);
			ThreadCleanup();
			NotifyDownloadComplete();
		}

		void HandleException(Exception ex, string msg)
		{
			m_LastErr = ex.Message;
			StatusLog.Log(msg + ex.Message);
			ThreadCleanup();
			NotifyDownloadComplete();
		}
		#endregion
	}
}
