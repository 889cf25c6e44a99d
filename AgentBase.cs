using System;
using System.IO;
using System.Xml;
using System.Timers;
using System.Threading;
using System.Diagnostics;
using System.Collections;

using NativeWin32;

using Microsoft.Win32;

using WebEcs;

namespace WebEcs
{
	/// <summary>
	/// This is the shared base for the web agents. It holds the startup settings, writes the
	/// capture, status, error, activity and done files at fixed paths, and adjusts Windows and IE
	/// registry settings.
	/// </summary>
	public class WebEcsBase
	{
		// startup script variables
		public const string WEB_ECS_INFO_XML_TAG			= "WebEcsInfo";
		public const string LOGIN_NAME_XML_TAG				= "Login";
		public const string PASSWORD_XML_TAG				= "Password";
		public const string NEW_PASSWORD_XML_TAG			= "NewPassword";
		public const string SUBMITTER_ID_XML_TAG			= "SubmitterId";
		public const string TRANSMIT_MODE_XML_TAG			= "TransmitMode";
		public const string RUN_MODE_XML_TAG				= "RunMode";
		public const string INTERFACE_MODE_XML_TAG			= "InterfaceMode";
		public const string BATCH_TYPE_XML_TAG				= "BatchType";
		public const string FILE_DOWNLOAD_TYPE_TAG			= "FileTypes";
		public const string ALLOW_DELETE_XML_TAG			= "EcsAllowDelete";
		public const string DOWNLOAD_FROM_XML_TAG			= "DownloadFrom";
		public const string DOWNLOAD_THRU_XML_TAG			= "DownloadThru";
		public const string WIZARD_INSTALL_XML_TAG			= "WizardInstall";
		public const string ADMIN_USER_XML_TAG				= "AdminUser";
		public const string IE_VERSION_XML_TAG				= "IeVersion";
		
		public const string WEB_ECS_STARTUP_SCRIPT			= "c:\\norrimex\\ecs\\EcsInfo.ccs";
		public const string WEB_ECS_DONE_FILE				= "c:\\norrimex\\ecs\\webecsdone.ccs";
		public const string WEB_ECS_ABORT_FILE				= "c:\\norrimex\\ecs\\WebEcsAbort.ccs";

		// capture file information
		public const string WEB_ECS_CAPTURE_LOG				= "c:\\norrimex\\ecs\\WebEcsCapture.ccs";
		public const string CAPTURE_LOG_MESSAGE				= "LogMessage";
		/// <summary>
		/// This is created as the object is constructed, so each new WebEcsBase creates or
		/// truncates the capture log at once. One writer is shared by every WriteCaptureFile call,
		/// from any thread.
		/// </summary>
		public XmlTextWriter XmlCaptureWriter				= new XmlTextWriter(WEB_ECS_CAPTURE_LOG, null);
		public const string WEBSITE_LOG_MESSAGE				= "WebMessage";
		public const string WEB_ECS_STATUS_FILE				= "c:\\norrimex\\ecs\\WebEcsStatus.ccs";
		public const string WEB_ECS_STATUS_ENTRY			= "StatusEntry";
		
		// error file information
		public const string WEB_ECS_ERROR_FILE				= "c:\\norrimex\\ecs\\WebEcsError.ccs";
		public const string WEB_ECS_ERROR_ENTRY				= "ErrorEntry";
		public const string WEB_ECS_ERROR_TYPE				= "ErrorType";
		public const string WEB_ECS_ERROR_MESSAGE			= "ErrorMessage";

		// error codes for all transmit types
		public int OS_VERSION_ERROR					= 1;
		/// <summary>
		/// These codes are instance fields, not constants. Each is written to the error file as its
		/// decimal text.
		/// </summary>
		public int IE_VERSION_ERROR					= 2;
		public int URL_ACCESS_ERROR					= 3;
		public int PAGE_LOAD_ERROR					= 4;
		public int USER_LOGIN_ERROR					= 5;
		public int WEBSITE_ERROR					= 6;
		public int TRANSFER_ERROR					= 7;
		public int INSTALL_ERROR					= 8;
		public int EXCEPTION_ERROR					= 9;
		public int USER_ABORT_ERROR					= 10;
		public int UNDEFINED_ERROR;

		// activity file information
		public const string WEB_ECS_ACTIVITY_FILE		= "c:\\norrimex\\ecs\\WebEcsActivity.ccs";
		public const string WEB_ECS_ACTIVITY_MESSAGE	= "ActMessage";

		// extra status and error file entries
		public string WEB_ECS_PASSWORD_CHANGE		= "PasswordChange";
		public string WEB_ECS_TRACKING_NUMBER		= "TrackingNumber";

		// various operating system versions
		public enum WindowsOsVersions : int
		{
			/// <summary>
			/// The values are ordered so that checks like &gt;= WindowsVista also cover newer
			/// systems. XP and Vista match NT major versions 5 and 6. Windows7 and WindowsFuture
			/// are assigned by InitializeOsSpecifics rather than read from the version number.
			/// </summary>
			WindowsUnknown		= 0,
			WindowsXp			= 5,
			WindowsVista		= 6,
			Windows7			= 7,
			WindowsFuture		= 8
		}

		public string sUsername						= "";
		public string sPassword						= "";
		public string sNewPassword					= "";
		public string sSubmitterId					= "";
		/// <summary>
		/// The default "0" means both upload and download to CheckIfDoingUpload and
		/// CheckIfDoingDownload.
		/// </summary>
		public string sRunMode						= "0";
		public string sTransmitMode					= "0";
		public string sDownloadFrom					= "";
		public string sDownloadThru					= "";
		public ArrayList alFileTypes				= new ArrayList();

		public WindowsOsVersions eOsVersion			= WindowsOsVersions.WindowsUnknown;
		public int iIeVersion						= 0;

		public string sLastActivityMessage;

		public WebEcsBase()
		{
		}

		#region File I/O
		/**********************************************************************************************************
		* LoadStartupScript() - Load the startup script
		***********************************************************************************************************
		* Uses:
		* Input:	_____
		* Output:	_____
		***********************************************************************************************************/
		public void LoadStartupScript()
		{
			WriteCaptureFile("Getting agent startup information from Norrimex", 0);

			if(File.Exists(WEB_ECS_STARTUP_SCRIPT))
			{
				GetStartupInformation();
				// The script is deleted only after a full parse. If parsing throws, the exception
				// propagates and the script stays on disk.
				File.Delete(WEB_ECS_STARTUP_SCRIPT);
			}
			else
			{
				WriteCaptureFile("Agent startup script not found", 0);
			}
		}	// end LoadStartupScript()

		/**********************************************************************************************************
		* GetStartupInformation() - Extract variables from EcsInfo.Ccs file
		***********************************************************************************************************
		* Uses:		end_input
		* Input:	_____
		* Output:	_____
		***********************************************************************************************************/
		public void GetStartupInformation()
		{
			XmlTextReader XmlStartupReader		= new XmlTextReader(WEB_ECS_STARTUP_SCRIPT);
			// With no resolver, external DTDs and entities named in the script are not fetched.
			XmlStartupReader.XmlResolver		= null;

			// read in login name, password, and submitter id
		
			XmlStartupReader.Read();

			// The Read above skips the first node. Each pass then looks at one node. Tags that
			// never appear leave the field defaults unchanged.
			while(XmlStartupReader.Read())
			{
				if(XmlStartupReader.IsStartElement())
				{
					// These are separate ifs, not else-ifs. After a match the reader has moved on,
					// so the later tests look at the new node, not the tag just handled.
					if(XmlStartupReader.Name == WebEcsBase.LOGIN_NAME_XML_TAG)
					{
						// Step into the element's content so ReadString returns its text.
						XmlStartupReader.Read();
						sUsername = XmlStartupReader.ReadString();
					}
					if(XmlStartupReader.Name == WebEcsBase.PASSWORD_XML_TAG)
					{
						XmlStartupReader.Read();
						sPassword = XmlStartupReader.ReadString();
					}
					if(XmlStartupReader.Name == WebEcsBase.NEW_PASSWORD_XML_TAG)
					{
						XmlStartupReader.Read();
						sNewPassword = XmlStartupReader.ReadString();
					}
					if(XmlStartupReader.Name == WebEcsBase.SUBMITTER_ID_XML_TAG)
					{
						XmlStartupReader.Read();
						sSubmitterId = XmlStartupReader.ReadString();
					}
					if(XmlStartupReader.Name == WebEcsBase.RUN_MODE_XML_TAG)
					{
						XmlStartupReader.Read();
						sRunMode = XmlStartupReader.ReadString();
					}
					if(XmlStartupReader.Name == WebEcsBase.TRANSMIT_MODE_XML_TAG)
					{
						XmlStartupReader.Read();
						sTransmitMode = XmlStartupReader.ReadString();
					}
					if(XmlStartupReader.Name == WebEcsBase.FILE_DOWNLOAD_TYPE_TAG)
					{
						XmlStartupReader.Read();
						// FileTypes may appear several times. Each one is appended, and
						// alFileTypes is not cleared first.
						alFileTypes.Add(XmlStartupReader.ReadString());
					}
					if(XmlStartupReader.Name == WebEcsBase.DOWNLOAD_FROM_XML_TAG)
					{
						XmlStartupReader.Read();
						sDownloadFrom = XmlStartupReader.ReadString();
					}
					if(XmlStartupReader.Name == WebEcsBase.DOWNLOAD_THRU_XML_TAG)
					{
						XmlStartupReader.Read();
						sDownloadThru = XmlStartupReader.ReadString();
					}
					if(XmlStartupReader.Name == WebEcsBase.IE_VERSION_XML_TAG)
					{
						XmlStartupReader.Read();
						// Non-integer text throws here, and nothing in this method catches it.
						// InitializeIeSpecifics writes the same field from the registry, so
						// whichever runs later wins.
						IeVersion = XmlStartupReader.ReadContentAsInt();
					}
				}	// end if()
			}	// end while()
			XmlStartupReader.Close();
		}	// end GetStartupInformation()

		/**********************************************************************************************************
		* WriteCaptureFile() - Write to Log file
		***********************************************************************************************************
		* Uses:		begin_logfile, end_logfile
		* Input:	sLogMessage
		*			iMode [REGULAR, FORMATTED, OR CLOSE]
		* Output:	_____
		***********************************************************************************************************/
		public void WriteCaptureFile(string sLogMessage, int iMode)
		{
			// the capture log is also written by the user abort timer and the IE driver's timers
			lock(XmlCaptureWriter)
			{
				// tell the XML file writer to indent the XML file
				if(iMode == 1)
				{
					// Indented output, once set, stays on for every later entry too.
					XmlCaptureWriter.Formatting	= System.Xml.Formatting.Indented;
				}

				// just write the capture entry
				if(iMode == 3)
				{
					// Mode 3 writes without the time prefix. WriteExceptionError uses it.
					XmlCaptureWriter.WriteElementString(CAPTURE_LOG_MESSAGE, sLogMessage);
				}
				else
				{
					string sHoldTime	= "[" + DateTime.Now.ToLongTimeString() + "] ";
					XmlCaptureWriter.WriteElementString(CAPTURE_LOG_MESSAGE, sHoldTime + sLogMessage);
				}

				// close the capture file?
				if(iMode == 2)
				{
					// Mode 2 closes the shared writer for good. Any capture write after it throws,
					// so mode 2 must be the last capture call (QuitWebAgent and the abort handler
					// use it).
					XmlCaptureWriter.Close();
				}
				else
				{
					// Other modes flush after each entry, so the log on disk is current if the
					// process ends abruptly.
					XmlCaptureWriter.Flush();
				}
			}
		}	// end WriteCaptureFile()

		/**********************************************************************************************************
		* WriteExceptionError() - Write exception error
		***********************************************************************************************************
		* Uses:		write_log, write_status
		* Input:	sLogMessage, exception
		* Output:	_____
		***********************************************************************************************************/
		public void WriteExceptionError(string sLogMessage, Exception exception)
		{
			// Only the exception's Message is kept, not its stack. The error-file entry makes
			// QuitWebAgent report failure.
			WriteCaptureFile("Exception Error: " + sLogMessage + "! " + exception.Message, 3);
			WriteErrorFile  ("Exception Error: " + sLogMessage + "! " + exception.Message, EXCEPTION_ERROR);
		}	// end WriteExceptionError

		/**********************************************************************************************************
		* WriteStatusFile() - Write to Status file
		***********************************************************************************************************
		* Uses:		
		* Input:	sEntryType, sEntry
		* Output:	_____
		***********************************************************************************************************/
		public void WriteStatusFile(string sEntryType, string sEntry)
		{
			// if the file does not exist
			if(!File.Exists(WEB_ECS_STATUS_FILE))
			{
				// open the file down below. nothing in the file yet
				XmlTextWriter XmlStatusWriter	= new XmlTextWriter(WEB_ECS_STATUS_FILE, null);

				// tell it to be indented
				XmlStatusWriter.Formatting		= System.Xml.Formatting.Indented;

				// write the data and close it maybe later going to add to the info from the user
				XmlStatusWriter.WriteStartElement(WEB_ECS_STATUS_ENTRY);

				// write the entry
				XmlStatusWriter.WriteElementString(sEntryType, sEntry);

				// close the xml entry maybe later going to add to the info from the user
				XmlStatusWriter.WriteEndElement();

				// close the xml
				XmlStatusWriter.Close();
			}
			else
			{
				// read the entire file and close it
				StreamReader TextReaderStatus	= new StreamReader(WEB_ECS_STATUS_FILE);
				// The old entries are read back as raw text and written again ahead of the new
				// one. The file is therefore a series of top-level entries with no single root,
				// and every call rewrites the whole file.
				string sOldEntries			= TextReaderStatus.ReadToEnd();
				TextReaderStatus.Close();

				// open the file down below. nothing in the file yet
				XmlTextWriter XmlStatusWriter	= new XmlTextWriter(WEB_ECS_STATUS_FILE, null);

				// tell it to be indented
				XmlStatusWriter.Formatting		= System.Xml.Formatting.Indented;

				// write the old information
				XmlStatusWriter.WriteRaw(sOldEntries);

				// write the data and close it maybe later going to add to the info from the user
				XmlStatusWriter.WriteStartElement(WEB_ECS_STATUS_ENTRY);

				// write the entry
				XmlStatusWriter.WriteElementString(sEntryType, sEntry);

				// close the xml entry maybe later going to add to the info from the user
				XmlStatusWriter.WriteEndElement();

				// close the xml
				XmlStatusWriter.Close();
			}
		}	// end WriteStatusFile

		/**********************************************************************************************************
		* WriteErrorFile() - Write to Error file
		***********************************************************************************************************
		* Uses:		'end_logfile'
		* Input:	sMessage, iType
		* Output:	_____
		***********************************************************************************************************/
		public void WriteErrorFile(string sMessage, int iType)
		{
			// Every call creates or extends the error file. QuitWebAgent treats the file's mere
			// existence as failure, so any entry here, including those from WriteExceptionError,
			// marks the run unsuccessful.
			string sHoldType		= iType.ToString();

			// if the file does not exist
			if(!File.Exists(WEB_ECS_ERROR_FILE))
			{
				// open the file down below. nothing in the file yet
				XmlTextWriter XmlErrorWriter	= new XmlTextWriter(WEB_ECS_ERROR_FILE, null);

				// tell it to be indented
				XmlErrorWriter.Formatting		= System.Xml.Formatting.Indented;

				// write the data and close it maybe later going to add to the info from the user
				XmlErrorWriter.WriteStartElement(WEB_ECS_ERROR_ENTRY);

				// write the error
				XmlErrorWriter.WriteElementString(WEB_ECS_ERROR_TYPE, sHoldType);
				XmlErrorWriter.WriteElementString(WEB_ECS_ERROR_MESSAGE, sMessage);

				// close the xml entry maybe later going to add to the info from the user
				XmlErrorWriter.WriteEndElement();

				// close the xml
				XmlErrorWriter.Close();
			}
			else
			{
				// read the entire file and close it
				StreamReader TextReaderError	= new StreamReader(WEB_ECS_ERROR_FILE);
				// This is the same read-and-rewrite as the status file. The type is stored as the
				// decimal text of iType.
				string sOldEntries			= TextReaderError.ReadToEnd();
				TextReaderError.Close();

				// open the file down below. nothing in the file yet
				XmlTextWriter XmlErrorWriter	= new XmlTextWriter(WEB_ECS_ERROR_FILE, null);

				// tell it to be indented
				XmlErrorWriter.Formatting		= System.Xml.Formatting.Indented;

				// write the old information
				XmlErrorWriter.WriteRaw(sOldEntries);

				// write the data and close it maybe later going to add to the info from the user
				XmlErrorWriter.WriteStartElement(WEB_ECS_ERROR_ENTRY);

				// write the error
				XmlErrorWriter.WriteElementString(WEB_ECS_ERROR_TYPE, sHoldType);
				XmlErrorWriter.WriteElementString(WEB_ECS_ERROR_MESSAGE, sMessage);

				// close the xml entry maybe later going to add to the info from the user
				XmlErrorWriter.WriteEndElement();

				// close the xml
				XmlErrorWriter.Close();
			}
		}	// end WriteErrorFile

		/**********************************************************************************************************
		* WriteActivityFile() - Write to Activity file, this file is only created and over written
						 Its sole purpose is to write last entry to a .CC type class file for PDE
		***********************************************************************************************************
		* Uses:		'end_logfile'
		* Input:	sMessage
		* Output:	_____
		***********************************************************************************************************/
		public void WriteActivityFile(string sMessage)
		{
			try
			{
				// The file is written only when it does not exist yet. An existing activity file
				// keeps its content.
				if(!File.Exists(WEB_ECS_ACTIVITY_FILE))
				{
					// open the file down below. nothing in the file yet
					XmlTextWriter XmlActivityWriter	= new XmlTextWriter(WEB_ECS_ACTIVITY_FILE, null);

					// tell it to be indented
					XmlActivityWriter.Formatting		= System.Xml.Formatting.Indented;

					// write the data and close it maybe later going to add to the info from the user
					XmlActivityWriter.WriteElementString(WEB_ECS_ACTIVITY_MESSAGE, sMessage);

					// close the xml
					XmlActivityWriter.Close();
				}

				// This is updated on every call that gets past the file step. The abort handler
				// quotes it in its error entry.
				sLastActivityMessage							= sMessage;
			}
			catch(Exception)
			{
				// A failure is dropped after a one-second pause, and sLastActivityMessage keeps
				// its previous value.
				System.Threading.Thread.Sleep(1000);
				// ignore the contention if it was stepping on itself with race conditions
			}
		}	// end WriteActivityFile

		/**********************************************************************************************************
		* WriteDoneFile() - Create Done file
		***********************************************************************************************************
		* Uses:		begin_logfile, end_logfile
		* Input:	_____
		* Output:	_____
		***********************************************************************************************************/
		public void WriteDoneFile()
		{
			// write the done marker and close the file
			StreamWriter swDone						= new StreamWriter(WEB_ECS_DONE_FILE);
			// The StreamWriter overwrites any existing done file.
			swDone.Write("Done");
			swDone.Close();
		}	// end WriteDoneFile()

		/**********************************************************************************************************
		* QuitWebAgent() - Create Done file
		***********************************************************************************************************
		* Uses:		write_log, write_done
		* Input:	_____
		* Output:	_____
		***********************************************************************************************************/
		public void QuitWebAgent(string sAgentName)
		{
			// Success is judged only by whether the error file exists now. That covers an entry
			// from this run or a file left by an earlier one, since nothing here deletes it.
			if(File.Exists(WebEcsBase.WEB_ECS_ERROR_FILE))
			{
				WriteCaptureFile(sAgentName + " Web Agent Did NOT Finish Successfully", 2);
			}
			else
			{
				WriteCaptureFile(sAgentName + " Web Agent Finished Successfully", 2);
			}
			// The done marker is written after the capture log is closed.
			WriteDoneFile();
		}	// end QuitWebAgent()
		#endregion

		#region Registry I/O
		/**********************************************************************************************************
		* AddDownloadFileTypesToRegistry() - Add download file types to registry
		***********************************************************************************************************
		* Uses:		Microsoft.Win32.Registry
		*			write_log, write_exception
		* Input:	sDownloadTypeList
		* Output:	_____
		***********************************************************************************************************/
		public void AddDownloadFileTypesToRegistry(string[] sDownloadTypeList)
		{
			// This relies on the enum order. Vista, Windows7 and WindowsFuture return here.
			// WindowsUnknown and XP go on, so a call made before InitializeOsSpecifics writes the
			// keys on any OS.
			if (eOsVersion >= WindowsOsVersions.WindowsVista)
			{
				// cannot do windows vista registry settings 
				return;
			}

			RegistryKey rkSoftwareClasses	= null;
			RegistryKey rkLocalMachine		= null;

			try
			{
				WriteCaptureFile("Adding download file types to Windows registry", 0);
				foreach(string sDownload in sDownloadTypeList)
				{
					if(sDownload == null)
					{
						// A null entry ends the whole list, not just that item.
						break;
					}

					// An existing extension key is left as it is. The default value is set only on
					// keys created here.
					rkSoftwareClasses		= Registry.ClassesRoot.OpenSubKey(sDownload, true);
					// if no classes root for this file extension
					if(rkSoftwareClasses == null)
					{
						WriteCaptureFile("Setting file extension '" + sDownload + "' as a recognized file type in the Windows registry", 0);
						// create it
						rkSoftwareClasses		= Registry.ClassesRoot.CreateSubKey(sDownload);
						rkSoftwareClasses.SetValue("", "WordPad.Document.1");
					}
					// Keys are closed on each pass, and the finally closes the last ones again. A
					// second Close on a RegistryKey has no further effect.
					rkSoftwareClasses.Close();

					// The same extension is also registered under HKLM. That write needs
					// machine-wide rights, and a failure stops the remaining extensions and goes
					// to the error file.
					string sLocalMachineDownloadType = @"Software\Classes\" + sDownload;
					rkLocalMachine					= Registry.LocalMachine.OpenSubKey(sLocalMachineDownloadType, true);
					// if no local machine for this file extension
					if(rkLocalMachine == null)
					{
						WriteCaptureFile("Setting file extension '" + sDownload + "' as a recognized file type in the Windows registry", 0);
						// create it
						rkLocalMachine				= Registry.LocalMachine.CreateSubKey(sLocalMachineDownloadType);
						rkLocalMachine.SetValue("", "WordPad.Document.1");
					}
					rkLocalMachine.Close();
				}
			}
			catch(Exception e)
			{
				WriteExceptionError("Cannot add download file types to Windows registry", e);
			}
			finally
			{
				if(rkSoftwareClasses != null)
				{
					rkSoftwareClasses.Close();
				}
				if(rkLocalMachine != null)
				{
					rkLocalMachine.Close();
				}
			}
		}	// end AddDownloadFileTypesToRegistry()

		/**********************************************************************************************************
		* CheckAttachmentExecuteRegistry() - Check the attachment execute registry setting
		***********************************************************************************************************
		* Uses:		Microsoft.Win32.Registry
		*			write_log
		* Input:	_____
		* Output:	_____
		***********************************************************************************************************/
		public void CheckAttachmentExecuteRegistry()
		{
			RegistryKey rkCurrentUser		= null;

			try
			{

				rkCurrentUser = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\Shell\AttachmentExecute\{0002DF01-0000-0000-C000-000000000046}", true);
				// A missing key or a missing value is not treated as an error. The false argument
				// below stops DeleteValue throwing on an absent value.
				if(rkCurrentUser != null)
				{
					// remove the wordapd key, if found
					rkCurrentUser.DeleteValue("WordPad.Document.1", false);
				}
			}
			catch(Exception e)
			{
				// Failures here go only to the capture log, not the error file, so they do not
				// make QuitWebAgent report failure.
				WriteCaptureFile("** Exception Error: Cannot check attachment execute in Windows registry, user could be restricted", 0);
				WriteCaptureFile("** " + e.Message, 0);
			}
			finally
			{
				if(rkCurrentUser != null)
				{
					rkCurrentUser.Close();
				}
			}
		}	// end CheckAttachmentExecuteRegistry()

		/**********************************************************************************************************
		* SetDownloadDirectoryInRegistry() - Set the download directory in the registry
		***********************************************************************************************************
		* Uses:		Microsoft.Win32.Registry
		*			write_log, write_exception
		* Input:	sDirectory
		* Output:	_____
		***********************************************************************************************************/
		public void SetDownloadDirectoryInRegistry(string sDirectory)
		{
			RegistryKey rkIEDownload		= null;

			try
			{
				WriteCaptureFile("Setting download directory in Windows registry", 0);

				rkIEDownload = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Internet Explorer", true);
				// OpenSubKey returns null when the key is absent. The resulting exception lands in
				// the catch and is recorded in the error file.
				rkIEDownload.SetValue("Download Directory", sDirectory);

				rkIEDownload.Close();
			}
			catch(Exception e)
			{
				this.WriteExceptionError("Cannot set download directory in Windows registry", e);
			}
			finally
			{
				if(rkIEDownload != null)
				{
					rkIEDownload.Close();
				}
			}
		}	// end SetDownloadDirectoryInRegistry()

		/**********************************************************************************************************
		* SetWebsiteAsTrustedSiteInRegistry() - Add a website to the trusted site zone in the registry
		***********************************************************************************************************
		* Uses:		Microsoft.Win32.Registry
		*			write_log, write_exception
		* Input:	sHost, sDomain
		* Output:	_____
		***********************************************************************************************************/
		public void SetWebsiteAsTrustedSiteInRegistry(string sHost, string sDomain)
		{
			RegistryKey rkDomain		= null;
			RegistryKey rkHost			= null;

			try
			{
				WriteCaptureFile("Setting website as trusted site in Windows registry", 0);
				WriteCaptureFile("Using host and domain for site https://" + sHost + "." + sDomain, 0);

				// open the domain trusted site key, create if it not exist
				rkDomain = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap\Domains\" + sDomain, true);
				// The domain key is created without any values.
				if(rkDomain == null)
				{
					rkDomain = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap\Domains\" + sDomain);
					rkDomain.Close();
				}

				// open the website trusted site key, create if it not exist
				rkHost = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap\Domains\" + sDomain + @"\" + sHost, true);
				// Only a newly created host key gets the https value. An existing host key is left
				// unchanged, whatever it holds.
				if(rkHost == null)
				{
					rkHost = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap\Domains\" + sDomain + @"\" + sHost);
					rkHost.SetValue("https", 2);
					rkHost.Close();
				}
			}
			catch(Exception e)
			{
				this.WriteExceptionError("Cannot set website as a trusted site in Windows registry", e);
			}
			finally
			{
				if(rkDomain != null)
				{
					rkDomain.Close();
				}
				if(rkHost != null)
				{
					rkHost.Close();
				}
			}
		}	// end SetWebsiteAsTrustedSiteInRegistry

		/**********************************************************************************************************
		* SetUrlAsAllowedSiteInRegistry() - Sets a URL as a add it to always allow pop-ups in the registry
		***********************************************************************************************************
		* Uses:		Microsoft.Win32.Registry
		*			write_log, write_exception
		* Input:	sAllowedUrl
		* Output:	_____
		***********************************************************************************************************/
		public void SetUrlAsAllowedSiteInRegistry(string sAllowedUrl)
		{
			RegistryKey rkAllowedSites			= null;

			try
			{
				WriteCaptureFile("Setting URL " + sAllowedUrl + " as a trusted site, allowed to have pop-ups", 0);

				// open the sites always allow to have pop-ups key, if it exists
				rkAllowedSites = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Internet Explorer\New Windows\Allow", true);
				// Nothing is done when the Allow key is absent, because the key is never created
				// here. An existing value for the URL is not changed.
				if(rkAllowedSites != null)
				{
					// of the URL is not present
					if(rkAllowedSites.GetValue(sAllowedUrl) == null)
					{
						// create it
						rkAllowedSites.SetValue(sAllowedUrl, 0);
					}
					rkAllowedSites.Close();
				}
			}
			catch(Exception e)
			{
				this.WriteExceptionError("Setting URL " + sAllowedUrl + " as a trusted site, allowed to have pop-ups", e);
			}
			finally
			{
				if(rkAllowedSites != null)
				{
					rkAllowedSites.Close();
				}
			}
		}	// end SetUrlAsAllowedSiteInRegistry

		/**********************************************************************************************************
		* EnableIeProxySettingsInRegistry() - Enables the IE proxy settings in the registry
		***********************************************************************************************************
		* Uses:		Microsoft.Win32.Registry
		*			write_log, write_exception
		* Input:	_____
		* Output:	_____
		***********************************************************************************************************/
		public void EnableIeProxySettingsInRegistry()
		{
			RegistryKey rkIeSettings	= null;

			try
			{
				WriteCaptureFile("Setting enabling IE proxy settings in registry", 0);

				rkIeSettings	= Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings", true);
				// A missing key means nothing is set, and nothing is recorded as an error.
				if(rkIeSettings != null)
				{
					rkIeSettings.SetValue("ProxyHttp1.1", 1);
					rkIeSettings.Close();
				}

			}
			catch(Exception e)
			{
				this.WriteExceptionError("Cannot enable IE proxy settings in registry", e);
			}
			finally
			{
				if(rkIeSettings != null)
				{
					rkIeSettings.Close();
				}
			}
		}	// end EnableIeProxySettingsInRegistry

		/**********************************************************************************************************
		* SetOptimalMtuForVpnPptpInRegistry() - Enable the optimal MTU for VPN PPTP connections
		***********************************************************************************************************
		* Uses:		Microsoft.Win32.Registry		
		*			write_log, write_exception
		* Input:	
		* Output:	_____
		***********************************************************************************************************/
		public void SetOptimalMtuForVpnPptpInRegistry()
		{
			RegistryKey rkNdisWan				= null;
			RegistryKey rkNdisWan_Protocols		= null;
			RegistryKey rkNdisWan_Protocols_0	= null;

			try
			{
				rkNdisWan		= Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\NdisWan\Parameters", true);
				// Values are written only when Parameters exists and Protocols does not. An
				// existing Protocols key, with or without a 0 subkey, is not touched.
				if(rkNdisWan != null)
				{
					rkNdisWan_Protocols	= Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\NdisWan\Parameters\Protocols", true);
					if(rkNdisWan_Protocols == null)
					{
						// create if not already there
						rkNdisWan_Protocols = rkNdisWan.CreateSubKey("Protocols");
						rkNdisWan_Protocols.CreateSubKey("0");
						// The new subkey is reopened by full path with write access before its
						// values are set.
						rkNdisWan_Protocols_0	= Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\NdisWan\Parameters\Protocols\0", true);

						rkNdisWan_Protocols_0.SetValue("PPPProtocolType", 33);
						rkNdisWan_Protocols_0.SetValue("ProtocolMTU", 1480);
						rkNdisWan_Protocols_0.SetValue("ProtocolType", 2048);

						rkNdisWan_Protocols_0.Close();
						rkNdisWan_Protocols.Close();
					}
					rkNdisWan.Close();
				}
			}
			catch(Exception e)
			{
				this.WriteExceptionError("Cannot set optimal MTU for VPN PPTP in registry", e);
			}
			finally
			{
				if(rkNdisWan != null)
				{
					rkNdisWan.Close();
				}
				if(rkNdisWan_Protocols != null)
				{
					rkNdisWan_Protocols.Close();
				}
				if(rkNdisWan_Protocols_0 != null)
				{
					rkNdisWan_Protocols_0.Close();
				}
			}
		}	// end SetOptimalMtuForVpnPptpInRegistry()

		/**********************************************************************************************************
		* SetSyncMode5InRegistry() - Set the SyncMode5 to always check for newer web pages. DHTML requirement
		***********************************************************************************************************
		* Uses:		Microsoft.Win32.Registry
		*			write_log, write_exception
		* Input:	_____
		* Output:	_____
		***********************************************************************************************************/
		public void SetSyncMode5InRegistry()
		{
			RegistryKey rkCurrentUser		= null;

			try
			{
				WriteCaptureFile("Setting IE SyncMode5 to always check for newer web pages", 0);

				rkCurrentUser = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings", true);
				if(rkCurrentUser != null)
				{
					rkCurrentUser.SetValue("SyncMode5", 4);
					rkCurrentUser.Close();
				}
			}
			catch(Exception e)
			{
				this.WriteExceptionError("Cannot set IE SyncMode5 to always check for newer versions of stored pages", e);
			}
			finally
			{
				if(rkCurrentUser != null)
				{
					rkCurrentUser.Close();
				}
			}
		}	// end SetSyncMode5InRegistry

		/**********************************************************************************************************
		* DisableIePopupBlocker() - Disable the IE pop-up blocker
		***********************************************************************************************************
		* Uses:		Microsoft.Win32.Registry
		*			write_log, write_exception
		* Input:	_____
		* Output:	_____
		***********************************************************************************************************/
		public void DisableIePopupBlocker()
		{
			RegistryKey rkCurrentUser		= null;

			try
			{
				WriteCaptureFile("Disabling IE pop-up blocker", 0);

				rkCurrentUser = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings\Zones\2", true);
				if(rkCurrentUser != null)
				{
					rkCurrentUser.SetValue("1809", 3);
					rkCurrentUser.Close();
				}
			}
			catch(Exception e)
			{
				this.WriteExceptionError("Cannot disable IE pop-up blocker", e);
			}
			finally
			{
				if(rkCurrentUser != null)
				{
					rkCurrentUser.Close();
				}
			}
		}	// end DisableIePopupBlocker()

		/**********************************************************************************************************
		* EnableProcessPerformanceCounter() - Enable the process performance counter in the registry
		***********************************************************************************************************
		* Uses:		Microsoft.Win32.Registry
		*			write_log, write_exception
		* Input:	_____
		* Output:	_____
		***********************************************************************************************************/
		public void EnableProcessPerformanceCounter()
		{
			RegistryKey rkLocalMachine		= null;

			try
			{
				WriteCaptureFile("Enabling the process performance counter", 0);

				rkLocalMachine = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\PerfProc\Performance", true);
				// The value is reset only when it already exists. It is never created here.
				if(rkLocalMachine != null)
				{
					// if process performance key exists
					if(rkLocalMachine.GetValue("Disable Performance Counters") != null)
					{
						// enable performance counters
						rkLocalMachine.SetValue("Disable Performance Counters", 0);
					}

					rkLocalMachine.Close();
				}
			}
			catch(Exception e)
			{
				this.WriteExceptionError("Cannot enable process performance counter", e);
			}
			finally
			{
				if(rkLocalMachine != null)
				{
					rkLocalMachine.Close();
				}
			}
		}	// end EnableProcessPerformanceCounter()
		#endregion

		#region Web Page Element checks
		/**********************************************************************************************************
		* CheckForIe7SecurityCertificateError() - Checks for a 7.0 security certificate error and reports it
		***********************************************************************************************************
		* Uses:		IeDriver
		*			write_log, exception
		* Input:	ieDriver
		* Output:	_____
		***********************************************************************************************************/
		public bool CheckForIe7SecurityCertificateError(IeDriver ieDriver)
		{
			try
			{
				string sFindText1	= "There is a problem with this website's security certificate.";

				// HTML check since it will not set the COM is busable state on this page
				WriteCaptureFile("Checking for security certification error page", 0);
				// An exception returns false, the same as no error page, but it is also written to
				// the error file.
				if(ieDriver.CheckPageForError(sFindText1))
				{
					WriteCaptureFile("Certification error page seen, cannot continue to website", 0);
					WriteErrorFile("The website's security certificate could not be verified!", URL_ACCESS_ERROR);
					WriteActivityFile("The website's security certificate could not be verified!");
					System.Threading.Thread.Sleep(1000);
					return true;
				}
				else
				{
					WriteCaptureFile("Certification error page not seen", 0);
				}

				return false;
			}
			catch(Exception e)
			{
				WriteExceptionError("Cannot check for certificate error", e);
				return false;
			}
		}	// end CheckForIe7SecurityCertificateError

		/**********************************************************************************************************
		* CheckForUrlNotRetrievedError() - Checks for a page saying the URL could not be retrieved
		***********************************************************************************************************
		* Uses:		IeDriver
		*			write_log, exception
		* Input:	ieDriver, sUrl
		* Output:	_____
		***********************************************************************************************************/
		public bool CheckForUrlNotRetrievedError(IeDriver ieDriver, string sUrl)
		{
			try
			{
				string sFindText1	= "The requested URL could not be retrieved";

				// HTML check since it will not set the COM is busable state on this page
				if(ieDriver.CheckPageForError(sFindText1))
				{
					WriteErrorFile("Cannot access '" + sUrl + "' !", URL_ACCESS_ERROR);
					WriteActivityFile("The URL could not be retrieved!");
					WriteCaptureFile("The URL could not be retrieved, Cannot connect to the Website", 0);
					System.Threading.Thread.Sleep(1000);
					return true;
				}
				else
				{
					// The activity file is written on both outcomes, so the latest message always
					// reflects this check.
					WriteActivityFile("The URL was retrieved");
					WriteCaptureFile("The URL was retrieved", 0);
					System.Threading.Thread.Sleep(1000);
				}

				return false;
			}
			catch(Exception e)
			{
				WriteExceptionError("Cannot check URL retrieval", e);
				return false;
			}
		}	// end CheckForUrlNotRetrievedError()
		#endregion

		#region File and Directory search, Misc. functions
		/**********************************************************************************************************
		* EmptyFolderOfAllFiles() - Empties a folder of all files
		***********************************************************************************************************
		* Uses:		System.IO.DirectoryInfo				System.IO.FileInfo[]
		*			write_log, write_exception
		* Input:	sDirectory
		* Output:	bool [TRUE/FALSE]
		***********************************************************************************************************/
		public bool EmptyFolderOfAllFiles(string sDirectory)
		{
			try
			{
				// A missing directory throws and returns false.
				DirectoryInfo directory		= new DirectoryInfo(sDirectory);
				FileInfo[] files			= directory.GetFiles("*"); 

				WriteCaptureFile("Emptying directory " + sDirectory + " of all files", 0);
				foreach(FileInfo file in files) 
				{
					// Only top-level files are deleted, and subfolders stay. The first failed
					// delete stops the loop and returns false, with the earlier files already
					// gone.
					file.Delete(); 
				}

				return true;
			}
			catch(Exception e)
			{
				WriteExceptionError("EmptyFolderOfAllFiles() failed", e);
				return false;
			}
		}	// end EmptyFolderOfAllFiles()

		/**********************************************************************************************************
		* GenerateDownloadDateRange() - Generates a download date array range
		***********************************************************************************************************
		* Uses:		None
		*			write_log, write_exception		ArrayList
		* Input:	iFormatMode
		* Output:	_____
		***********************************************************************************************************/
		public void GenerateDownloadDateRange(string sDownloadFrom, string sDownloadThru, ArrayList alDateRange, int iFormatMode)
		{
			try
			{
				WriteCaptureFile("Using date range for file download from '" + sDownloadFrom + "' to '" + sDownloadThru + "'", 0);

				// Both ends must be MMDDYYYY digit strings with no separators. As integers, a
				// month below 10 loses its leading zero and gives 7 digits, which is why lengths 7
				// and 8 are handled below. Empty or non-numeric text throws here, and the catch at
				// the end logs it. These parameters hide the fields of the same names.
				int iHoldDateFrom				= Convert.ToInt32(sDownloadFrom);
				int iHoldDateTo					= Convert.ToInt32(sDownloadThru);
				bool bInCenturyMode				= false;

				// A from value larger than the thru value is taken to mean the range crosses a
				// year end. Because the value is MMDDYYYY, this happens when the from month is
				// later than the thru month.
				if(iHoldDateFrom > iHoldDateTo)
				{
					bInCenturyMode				= true;
				}

				// do not place too many thru the download
				for(int x = 0; x < 500; x++)
				{
					// The loop above caps the list at 500 dates, whatever the range.
					WriteCaptureFile("Date counter is '" + iHoldDateFrom, 0);
					// if not in century mode and date is bigger than from date
					if(!bInCenturyMode && (iHoldDateFrom > iHoldDateTo))
					{
						WriteCaptureFile("Max date counter is " + iHoldDateFrom + " search array complete", 0);
						break;
					}
					string sHoldDate			= Convert.ToString(iHoldDateFrom, 10);

					string sMonth				= "00";
					string sDay					= "00";
					string sYear				= "0000";
					string sFullDate			= "";
					// Any length other than 7 or 8 adds nothing, and the "00" defaults mean the
					// next step is a plain +10000.
					if(sHoldDate.Length == 7)
					{
						// single digit month
						if(iFormatMode == 2)
						{
							// Mode 2 gives YYYY/MM/DD. The single-digit month gets its zero put
							// back in the output.
							sMonth					= sHoldDate.Substring(0,1);
							sDay					= sHoldDate.Substring(1,2);
							sYear					= sHoldDate.Substring(3,4);
							sFullDate				= sYear + @"/0" + sMonth + @"/" + sDay;

							alDateRange.Add(sFullDate);
						}
						else if(iFormatMode == 1 | iFormatMode == 3)
						{
							// Modes 1 and 3 give MM-DD-YYYY and MM-DD-YY.
							sMonth					= sHoldDate.Substring(0,1);
							sDay					= sHoldDate.Substring(1,2);
							if(iFormatMode == 3)
							{
								// Mode 3 keeps only the last two year digits.
								sYear					= sHoldDate.Substring(5,2);
							}
							else
							{
								sYear					= sHoldDate.Substring(3,4);
							}
							sFullDate				= @"0" + sMonth + @"-" + sDay + @"-" + sYear;

							alDateRange.Add(sFullDate);
						}
						else
						{
							// Any other mode gives M/D/YYYY. The day loses a leading zero, and for
							// 8-digit values the two-digit month is kept as is.
							sMonth					= sHoldDate.Substring(0,1);
							sDay					= sHoldDate.Substring(1,2);
							if(sDay.StartsWith("0")) sDay = sDay.Remove(0,1);
							sYear					= sHoldDate.Substring(3,4);
							sFullDate				= sMonth + @"/" + sDay + @"/" + sYear;

							alDateRange.Add(sFullDate);
						}
						WriteCaptureFile("Added date '" + sFullDate + "' to the search array", 0);
					}
					else if(sHoldDate.Length == 8)
					{
						// double digit month
						if(iFormatMode == 2)
						{
							sMonth					= sHoldDate.Substring(0,2);
							sDay					= sHoldDate.Substring(2,2);
							sYear					= sHoldDate.Substring(4,4);
							sFullDate				= sYear + @"/" + sMonth + @"/" + sDay;

							alDateRange.Add(sFullDate);
						}
						else if(iFormatMode == 1 | iFormatMode == 3)
						{
							sMonth					= sHoldDate.Substring(0,2);
							sDay					= sHoldDate.Substring(2,2);
							if(iFormatMode == 3)
							{
								sYear					= sHoldDate.Substring(6,2);
							}
							else
							{
								sYear					= sHoldDate.Substring(4,4);
							}
							sFullDate				= sMonth + @"-" + sDay + @"-" + sYear;

							alDateRange.Add(sFullDate);
						}
						else
						{
							sMonth					= sHoldDate.Substring(0,2);
							sDay					= sHoldDate.Substring(2,2);
							if(sDay.StartsWith("0")) sDay = sDay.Remove(0,1);
							sYear					= sHoldDate.Substring(4,4);
							sFullDate				= sMonth + @"/" + sDay + @"/" + sYear;

							alDateRange.Add(sFullDate);
						}
						WriteCaptureFile("Added date '" + sFullDate + "' to the search array", 0);
					}

					// if century mode and the end of year check
					if(sMonth.Equals("12") && sDay.Equals("31") && bInCenturyMode)
					{
						// Crossing the year end in century mode: add one to the year, take 11 off
						// the month and 30 off the day. Ignoring a real year, 12310000 + 1 -
						// 11000000 - 300000 = 1010001, which is month 1, day 01, year 0001.
						// Century mode then ends, so the normal stop test applies in the new year.
						iHoldDateFrom++;
						iHoldDateFrom -= 11000000;
						iHoldDateFrom -= 300000;
						bInCenturyMode = false;
					}
					else if(sDay.Equals("31"))
					{
						// After day 31 the month goes up by one and the day goes down by 30
						// (+700000 in all). Ignoring the year digits, 1310000 becomes 2010000,
						// which is month 2, day 01.
						iHoldDateFrom += 1000000;
						iHoldDateFrom -= 300000;
					}
					else
					{
						// Any other day adds one to the DD digits, e.g. 1010000 becomes 1020000.
						iHoldDateFrom += 10000;
					}
				}
			}
			catch(Exception e)
			{
				WriteExceptionError("GenerateDownloadDateRange() failed", e);
			}
		}	// end GenerateDownloadDateRange()
		#endregion

		#region File Download checks
		/**********************************************************************************************************
		* CheckIfFileDownloaded() - Check for a downloaded file, sFilename or sFileMatch
		***********************************************************************************************************
		* Uses:		DirectoryInfo
		*			write_log, write_exception
		* Input:	sDownloadDirectory, sFilename || sFileMatch
		* Output:	_____
		***********************************************************************************************************/
		public bool CheckIfFileDownloaded(string sDownloadDirectory, string sFileName)
		{
			// Exceptions, such as a missing directory, are not caught in these overloads.
			DirectoryInfo directory		= new DirectoryInfo(sDownloadDirectory);
			FileInfo[] files			= directory.GetFiles("*"); 

			foreach(FileInfo file in files) 
			{
				// This is a case-sensitive prefix test. An empty sFileName matches any file, so
				// any file in the folder gives true.
				if(file.Name.StartsWith(sFileName))
				{
					return true;
				}
			}
			return false;
		}	// end CheckIfFileDownloaded()

		public bool CheckIfFileDownloaded(string sDownloadDirectory, int iExpectedFileCount)
		{
			DirectoryInfo directory		= new DirectoryInfo(sDownloadDirectory);
			FileInfo[] files			= directory.GetFiles("*"); 

			// True only when the folder holds more files than iExpectedFileCount. An equal count
			// gives false.
			if(files.Length > iExpectedFileCount)
			{
				return true;
			}
			return false;
		}	// end CheckIfFileDownloaded()

		public bool CheckIfFileDownloaded(string sDownloadDirectory, string sFileName, string sFileMatch)
		{
			DirectoryInfo directory		= new DirectoryInfo(sDownloadDirectory);
			FileInfo[] files			= directory.GetFiles("*"); 

			foreach(FileInfo file in files) 
			{
				if(file.Name.StartsWith(sFileName))
				{
					return true;
				}
				// A name prefix or a substring anywhere in the name both count. An empty
				// sFileMatch matches any file.
				if(file.Name.Contains(sFileMatch))
				{
					return true;
				}
			}
			return false;
		}	// end CheckIfFileDownloaded()
		#endregion

		#region Check Developer and Debug settings
		/// <summary>
		/// This checks the same debug file as CheckIfUsingViewMode. Visibility is set on both
		/// paths, so without the file the window is explicitly hidden.
		/// </summary>
		public void CheckIfAndMakeIeVisible(IeDriver ieDriver)
		{
			try
			{
				// if the debug ecs file is there
				if(File.Exists("c:\\norrimex\\ccsdebugecs.ccs"))
				{
					// set the Ecs Driver visible
					ieDriver.MakeVisible(true);
				}
				else
				{
					// leave driver hidden, this would only happen for developers
					ieDriver.MakeVisible(false);
				}
			}
			catch(Exception e)
			{
				WriteExceptionError("CheckIfAndMakeIeVisible() failed", e);
			}
		}	// end CheckIfAndMakeIeVisible()


		/**********************************************************************************************************
		* CheckForWebEcsDeveloperTestFile() - Check for ccs debug ecs mode file
		***********************************************************************************************************
		* Uses:		File
		*			write_log, write_exception
		* Input:	_____
		* Output:	_____
		***********************************************************************************************************/
		public bool CheckForWebEcsDeveloperTestFile()
		{
			try
			{
				// if the debug ecs file is there
				if(File.Exists("c:\\norrimex\\ecs\\WebEcsDeveloperTest.ccs"))
				{
					WriteCaptureFile("Developer test file seen", 0);
					return true;
				}

			}
			catch(Exception e)
			{
				WriteExceptionError("CheckForWebEcsDeveloperTestFile()", e);
			}
			return false;
		}	// end CheckForWebEcsDeveloperTestFile()

		/**********************************************************************************************************
		* CheckIfDoingUpload() - Check for upload in the Transmit Type variable
		***********************************************************************************************************
		* Uses:		_____
		* Input:	sTransmitMode ["0" means -> Both Transmit Modes]
		* Output:	_____
		***********************************************************************************************************/
		public bool CheckIfDoingUpload(string sTransmitMode)
		{
			// A null mode throws. "0" counts as both upload and download, and any value other than
			// "0", "1", "2" or "4" matches none of these checks.
			if(sTransmitMode.Equals("0") || sTransmitMode.Equals("1"))
			{
				return true;
			}
			return false;
		}	// end CheckIfDoingUpload()

		/**********************************************************************************************************
		* CheckIfDoingDownload() - Check for download in the Transmit Type variable
		***********************************************************************************************************
		* Uses:		_____
		* Input:	sTransmitMode ["0" means -> Both Transmit Modes]
		* Output:	_____
		***********************************************************************************************************/
		public bool CheckIfDoingDownload(string sTransmitMode)
		{
			if(sTransmitMode.Equals("0") || sTransmitMode.Equals("2"))
			{
				return true;
			}
			return false;
		}	// end CheckIfDoingDownload()

		/**********************************************************************************************************
		* CheckIfDoingRemittance() - Check for  remittance in the Transmit Type variable
		***********************************************************************************************************
		* Uses:		_____
		* Input:	sTransmitMode ["4" means -> Remittance]
		* Output:	_____
		***********************************************************************************************************/
		public bool CheckIfDoingRemittance(string sTransmitMode)
		{
			if(sTransmitMode.Equals("4"))
			{
				return true;
			}
			return false;
		}	// end CheckIfDoingRemittance()

		/**********************************************************************************************************
		* CheckIfUsingWebBrowser() - Check if the IE version calls for the web browser
		***********************************************************************************************************
		* Uses:		iIeVersion
		*			
		* Input:	_____
		* Output:	bool [TRUE = IE 9 or later, FALSE = older]
		***********************************************************************************************************/
		public bool CheckIfUsingWebBrowser()
		{
			// iIeVersion comes from the registry or the startup script, whichever set it last.
			if(iIeVersion >= 9)
			{
				return true;
			}
			return false;
		}	// end CheckIfUsingWebBrowser()

		/**********************************************************************************************************
		* CheckIfUsingViewMode() - Check for a ccsdebugecs.ccs file
		***********************************************************************************************************
		* Uses:		File
		*			
		* Input:	_____
		* Output:	bool [TRUE = found, FALSE = not found]
		***********************************************************************************************************/
		public bool CheckIfUsingViewMode()
		{
			if(File.Exists("c:\\norrimex\\ccsdebugecs.ccs"))
			{
				return true;
			}
			return false;
		}	// end CheckIfUsingViewMode()

		/**********************************************************************************************************
		* CheckIfRunning64Bit() - Check if Windows OS is 64Bit
		***********************************************************************************************************
		* Uses:		NativeWin32
		*			
		* Input:	_____
		* Output:	bool [TRUE = 64 bit, FALSE = 32 bit]
		***********************************************************************************************************/
		public bool CheckIfRunning64Bit()
		{
			NativeWin32.SYSTEM_INFO sysInfo			= new NativeWin32.SYSTEM_INFO();
			// GetNativeSystemInfo reports the machine's architecture even when this process runs
			// as 32-bit. Values 6 and 9 count as 64-bit; anything else returns false.
			NativeWin32.GetNativeSystemInfo(ref sysInfo);

			// if 64 bit native 
			if (sysInfo.wProcessorArchitecture == 6)
			{
				// then use 64 bit code
				return true;
			}
			else if (sysInfo.wProcessorArchitecture == 9)
			{
				// also 64 bit mode
				return true;
			}
			// just use the 32 bit functions
			return false;
		}	// end CheckIfRunning64Bit()
		#endregion

		#region OS and IE validity checks
		public bool OsIsWindowsXp() { if (this.eOsVersion == WindowsOsVersions.WindowsXp) { return true; } return false; }
		public bool OsIsWindowsVista() { if (this.eOsVersion == WindowsOsVersions.WindowsVista) { return true; } return false; }
		public bool OsIsWindows7() { if (this.eOsVersion == WindowsOsVersions.Windows7) { return true; } return false; }

		public int IeVersion
		{
			get	{ return this.iIeVersion; }
			set { this.iIeVersion = value; }
		}	// end public int IeVersion

		/**********************************************************************************************************
		* InitializeOsSpecifics()
		***********************************************************************************************************
		* Uses:		OS Version
		*			write_log, write_error, write_exception
		* Input:	_____
		* Output:	_____
		***********************************************************************************************************/
		public bool InitializeOsSpecifics()
		{
			try
			{
				OperatingSystem OsVersion = Environment.OSVersion;
				WriteCaptureFile("Checking Operating System specifics (XP SP2, Vista, or Win7 is required)", 0);

				// Only the Win32NT branch can return true. Every other platform returns false.
				switch (OsVersion.Platform)
				{
					case PlatformID.Win32Windows:
						switch(OsVersion.Version.Minor)
						{
							case 0:
								WriteCaptureFile("Using Windows 95, this application cannot run with this Operating System", 0);
								WriteErrorFile("This application does run with Windows 95. XP sp2 or later is needed", OS_VERSION_ERROR);
								return false;
							case 10:
								WriteCaptureFile("Using Windows 98, this application cannot run with this Operating System", 0);
								WriteErrorFile("This application does run with Windows 98. XP sp2 or later is needed", OS_VERSION_ERROR);
								return false;
							case 90:
								WriteCaptureFile("Using Windows ME, this application cannot run with this Operating System", 0);
								WriteErrorFile("This application does run with Windows ME. XP sp2 or later is needed", OS_VERSION_ERROR);
								return false;
							default:
								// This path, and the one for unknown platforms below, logs to the
								// capture file only, with no error-file entry.
								WriteCaptureFile("Could Not determine Operating System!", 0);
								return false;
						}
					case PlatformID.Win32NT:
						switch (OsVersion.Version.Major)
						{
							case 3:
								WriteCaptureFile("Using Windows NT 3.51, this application cannot run with this Operating System", 0);
								WriteErrorFile("This application does run with Windows NT 3.51. XP sp2 or later is needed", OS_VERSION_ERROR);
								return false;
							case 4:
								WriteCaptureFile("Using Windows NT 4.0, this application cannot run with this Operating System", 0);
								WriteErrorFile("This application does run with Windows NT 4.0. XP sp2 or later is needed", OS_VERSION_ERROR);
								return false;
							case 5:
								if (OsVersion.Version.Minor == 0)
								{
									WriteCaptureFile("Using Windows 2000, this application cannot run with this Operating System", 0);
									WriteErrorFile("This application does run with Windows 2000. XP sp2 or later is needed", OS_VERSION_ERROR);
									return false;
								}
								else
								{
									WriteCaptureFile("Using Windows XP", 0);
									this.eOsVersion = WindowsOsVersions.WindowsXp;
									return true;
								}
							case 6:
								// Version 6.1 maps to Windows7. Version 6.0 and any other 6.x
								// minor are reported as Vista.
								if (OsVersion.Version.Minor == 1)
								{
									goto case 7;
								}
								WriteCaptureFile("Using Windows Vista", 0);
								this.eOsVersion = WindowsOsVersions.WindowsVista;
								return true;
							// This case is also entered from case 6 for version 6.1.
							case 7:
								WriteCaptureFile("Using Windows 7", 0);
								this.eOsVersion = WindowsOsVersions.Windows7;
								return true;
							// Any other major version becomes WindowsFuture and is accepted.
							default:
								WriteCaptureFile("Using Windows " + OsVersion.Version.Major, 0);
								this.eOsVersion = WindowsOsVersions.WindowsFuture;
								return true;
						}
					case PlatformID.Win32S:
					case PlatformID.WinCE:
					default:
						WriteCaptureFile("Could Not determine Operating System!", 0);
						return false;
				}
			}
			catch(Exception e)
			{
				WriteExceptionError("Cannot set operating system specifics", e);
				return false;
			}
		}	// end InitializeOsSpecifics()

		/**********************************************************************************************************
		* InitializeIeSpecifics()
		***********************************************************************************************************
		* Uses:		RegistryKey
		*			write_log, exception
		* Input:	_____
		* Output:	_____
		***********************************************************************************************************/
		public bool InitializeIeSpecifics()
		{
			RegistryKey rkLocalMachine		= null;

			try
			{
				WriteCaptureFile("Checking Internet Explorer version (7 or later is required)", 0);

				rkLocalMachine		= Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Internet Explorer");

				// A missing key or value gives null here, which ends in the catch and returns
				// false.
				string sVersion			= (string)rkLocalMachine.GetValue("Version");
			
				rkLocalMachine.Close();
				
				// Only the first character of the version string is parsed, so only its leading
				// digit counts.
				this.iIeVersion			= Convert.ToInt32(sVersion.Substring(0,1));

				// Any parsed value of 6 or more passes.
				if(this.iIeVersion < 6)
				{
					WriteCaptureFile("Running Internet Explorer version " + this.iIeVersion + ", cannot use application", 0);
					WriteErrorFile("Internet Explorer 7 or later is needed to run this application", IE_VERSION_ERROR);
					return false;
				}
				else
				{
					WriteCaptureFile("Running Internet Explorer version " + this.iIeVersion + "", 0);
				}
				return true;
			}
			catch(Exception e)
			{
				WriteExceptionError("Cannot check IE version", e);
				return false;
			}
			finally
			{
				if(rkLocalMachine != null)
				{
					rkLocalMachine.Close();
				}
			}
		}	// end InitializeIeSpecifics()
		#endregion

		#region Threads ()
		/**********************************************************************************************************
		* CheckForUserAbort - Thread checking
		***********************************************************************************************************
		* Uses:
		*
		* Input:	timer, elapsed event
		* Output:
		***********************************************************************************************************/
		public class CheckForUserAbort
		{
			/// <summary>
			/// Polls once a second for the abort file. When the file appears, it ends the whole
			/// process, not only this thread.
			/// </summary>
			private IeDriver ieDriver;
			private WebEcsBase webBase;

			public CheckForUserAbort(WebEcsBase webBaseIn, IeDriver ieDriverIn)
			{
				ieDriver = ieDriverIn;
				webBase = webBaseIn;

				// System.Timers.Timer raises Elapsed on a thread-pool thread and repeats every
				// interval by default. So this handler runs alongside the main work, which is why
				// WriteCaptureFile takes a lock.
				System.Timers.Timer timer = new System.Timers.Timer();
				timer.Elapsed += new System.Timers.ElapsedEventHandler(OnTimerCheckForUserAbort);
				timer.Interval = 1000;
				timer.Start();
			}

			// check every second for a user abort of the Ecs driver run
			private void OnTimerCheckForUserAbort(object oSender, ElapsedEventArgs argElapsedEvent)
			{
				try
				{
					// if the abort flag was sent
					if(File.Exists(WebEcsBase.WEB_ECS_ABORT_FILE))
					{
						// The order here is needed. The capture log is closed with mode 2, and the
						// error and done files are written, before ExitProcess. ExitProcess ends
						// the process at once without running pending finally blocks.
						webBase.WriteCaptureFile("Aborting Web ECS Agent!", 2);
						// If no activity has been recorded yet, sLastActivityMessage is null and
						// joins the text as empty.
						webBase.WriteErrorFile("Web ECS aborted while " + webBase.sLastActivityMessage + "!", webBase.USER_ABORT_ERROR);
						webBase.WriteDoneFile();
						ieDriver.Quit();
						// exit the application, there is an exception eating it and not closing the thread
						NativeWin32.ExitProcess(0);
					}
				}
				catch(Exception e)
				{
					webBase.WriteExceptionError("CheckForUserAbort() failed", e);
				}
			}	// end OnTimerCheckForUserAbort
		}	// end CheckForUserAbort
		#endregion
	}
}
