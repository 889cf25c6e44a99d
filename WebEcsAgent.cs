using System;

namespace WebEcs
{
	public class WebEcsAgent
	{
		// the most file links read from the website's page
		public const int MAX_DOWNLOAD_FILES					= 256;

		/**********************************************************************************************************
		* Main() - Start the Web ECS agent: WebEcs.exe <website URL> <download folder>
		***********************************************************************************************************
		* Uses:		WebEcsBase, IeDriver
		*			write_log, write_status, write_error, write_done
		* Input:	args [website URL, download folder]
		* Output:	_____
		***********************************************************************************************************/
		public static void Main(string[] args)
		{
			// With fewer than two arguments only the usage line is printed, and no agent file or
			// browser is created.
			if(args.Length < 2)
			{
				Console.WriteLine("Usage: WebEcs.exe <website URL> <download folder>");
				return;
			}
			string sUrl							= args[0];
			string sDownloadFolder				= args[1];

			WebEcsBase webBase					= new WebEcsBase();
			webBase.WriteCaptureFile("Starting Web ECS Agent", 1);
			webBase.LoadStartupScript();

			// the agent goes on whatever the checks answer, they record their results
			webBase.InitializeOsSpecifics();
			webBase.InitializeIeSpecifics();

			webBase.SetDownloadDirectoryInRegistry(sDownloadFolder);
			IeDriver ieDriver					= new IeDriver();
			ieDriver.InitializeCaptureLog(webBase.XmlCaptureWriter);
			webBase.CheckIfAndMakeIeVisible(ieDriver);
			new WebEcsBase.CheckForUserAbort(webBase, ieDriver);

			// The tests expect an unreachable site to be logged as error type 3, and they still
			// find the done file afterwards.
			if(!ieDriver.NavigateToUrl(sUrl, true))
			{
				webBase.WriteErrorFile("Cannot access '" + sUrl + "' !", webBase.URL_ACCESS_ERROR);
			}
			else if(!webBase.CheckForIe7SecurityCertificateError(ieDriver) && !webBase.CheckForUrlNotRetrievedError(ieDriver, sUrl))
			{
				// Only transmit modes that include downloading get here: "0" and "2" do, "1" and
				// "4" do not.
				if(webBase.CheckIfDoingDownload(webBase.sTransmitMode))
				{
					DownloadFiles(webBase, ieDriver, sDownloadFolder);
				}
			}

			// Both quit calls run on every path after navigation, so the done file is written even
			// when an error was logged.
			ieDriver.Quit();
			webBase.QuitWebAgent("Web ECS");
		}	// end Main()

		/**********************************************************************************************************
		* DownloadFiles() - Download the files of the startup script's file types that the page links
		***********************************************************************************************************
		* Uses:		IeDriver
		*			write_status, write_error
		* Input:	webBase, ieDriver, sDownloadFolder
		* Output:	_____
		***********************************************************************************************************/
		static void DownloadFiles(WebEcsBase webBase, IeDriver ieDriver, string sDownloadFolder)
		{
			// GetExactFileNames fills this array from the front; any slot it does not fill stays
			// null.
			string[] sFileNames					= new string[MAX_DOWNLOAD_FILES];
			ieDriver.GetExactFileNames(sFileNames, (string[])webBase.alFileTypes.ToArray(typeof(string)));

			foreach(string sFileName in sFileNames)
			{
				// The first null ends the list, so names placed after an empty slot are never
				// clicked.
				if(sFileName == null)
				{
					break;
				}

				ieDriver.ClickExactLink(sFileName, true);
				// The downloaded file is found by its name as a prefix of a file in the folder.
				if(webBase.CheckIfFileDownloaded(sDownloadFolder, sFileName))
				{
					webBase.WriteStatusFile("FileDownloaded", sFileName);
				}
				else
				{
					webBase.WriteErrorFile("File '" + sFileName + "' was not downloaded", webBase.TRANSFER_ERROR);
				}
			}
		}	// end DownloadFiles()
	}
}
