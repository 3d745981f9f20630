/*
 * Watches a local folder from a background worker, queues the files found there, uploads them to
 * the cloud and moves each one into an uploaded or a rejected folder. Initialize checks the
 * parameters and the three folders, starts the worker and runs a first scan. The worker then loops
 * about once a second: it waits for connectivity if it was lost, rescans, uploads the queue and
 * remembers uploaded images and movies. The queue list is also the lock shared by scanning and
 * uploading. When the tick counter passes its threshold, stones data is fetched and matched by
 * stone ID and hash to log a URL for each waiting file.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Threading;
using System.Net;
using Cloud_API_ManagedWrapper;

namespace CSharpCloudUtils
{
	public class CloudFolderMonitor
	{
		/// <summary>
		/// Worker sleep between ticks, in milliseconds.
		/// </summary>
		private const int TIME_CHECK_AVAILABLE_FILES = 1000;
		/// <summary>
		/// The URL lookup runs when the counter exceeds this, i.e. on the 11th tick that finds
		/// files waiting.
		/// </summary>
		private const uint UPLOADED_FILES_MISSED_TICKS_THRESHOLD = 10;

		private CloudUserSettings m_userSettings;
		private Thread m_uploadingThread;
		/// <summary>
		/// Queue of found files; both scanning and uploading lock on it, so neither sees the
		/// other's half-done changes.
		/// </summary>
		private List< FileForUploadToCloud > m_availableForUploadFiles = new List< FileForUploadToCloud >();
		private ClientParams m_clientParams = null;
		private CloudUploadTargetManaged m_uploadType;
		private bool m_initialized = false;
		/// <summary>
		/// Cleared by the upload loop on a no-connection result; the worker then polls every 5 s
		/// until a probe succeeds.
		/// </summary>
		private bool m_hasInternetConnection = true;
		/// <summary>
		/// Set whenever an upload pass handles a file, so the waiting-for-new-files event is logged
		/// once per batch rather than on every tick.
		/// </summary>
		private bool m_uploadingNewFiles = true;
		/// <summary>
		/// Counts ticks while files wait for URLs; it keeps its value when the list empties and
		/// resets only after a lookup.
		/// </summary>
		private uint m_uploadedFilesMissedTicks = 0;
		/// <summary>
		/// Uploaded images and movies whose URL has not been logged yet; only the worker thread
		/// reads or changes it.
		/// </summary>
		private List< FileForUploadToCloud > m_uploadedFilesWaitingForURLs = new List< FileForUploadToCloud >();

		public CloudFolderMonitor()
		{
			Log( LogEventType.LE_MONITOR_CREATING );
		}

		/// <summary>
		/// Returns false when the client parameters lack a user name or secret or the settings are
		/// null; a failing folder check also returns false, but only after the parameters have been
		/// stored.
		/// </summary>
		public bool Initialize( ClientParams clientParams, CloudUserSettings settings, CloudUploadTargetManaged uploadType, bool firstProgramStart )
		{
			if ( ( clientParams == null ) || ( clientParams.UserName == null ) || ( clientParams.Secret == null ) )
				return false;
			if ( settings == null )
				return false;

			m_clientParams = clientParams;
			m_userSettings = settings;
			m_uploadType = uploadType;

			if ( !CheckLocalFolders( firstProgramStart ) )
				return false;

			Log( LogEventType.LE_MONITOR_STARTED );

			// NOTE: init thread
			m_uploadingThread = new Thread( UploadingThreadFunc );
			m_uploadingThread.Start();

			// The worker may already be scanning at this point; the queue lock and the name check
			// keep a file from being queued twice.
			FindAvailableForUploadFiles();

			m_initialized = true;
			return true;
		}

		public bool IsInitialized()
		{
			return m_initialized;
		}

		/// <summary>
		/// Stops the worker if it is still alive; the queue, the waiting list and the initialized
		/// flag are left unchanged.
		/// </summary>
		public void Clear()
		{
			Log( LogEventType.LE_MONITOR_DESTROYED );

			// NOTE: clear thread
			System.Console.WriteLine( "Stopping folder monitor thread" );
			if ( ( m_uploadingThread != null ) && ( m_uploadingThread.IsAlive ) )
			{
				m_uploadingThread.Abort();
				m_uploadingThread = null;
			}
		}

		/// <summary>
		/// Each of the three folders must exist and have a path at least 3 characters long, so "C:"
		/// fails and "C:\" passes; the first failure returns false, and it is logged only when this
		/// is not the first program start.
		/// </summary>
		private bool CheckLocalFolders( bool firstProgramStart )
		{
			int MIN_PATH_LENGTH = 3;
			if ( !Directory.Exists( m_userSettings.LocalFoldersSettings.FolderForMonitoring ) || ( m_userSettings.LocalFoldersSettings.FolderForMonitoring.Length < MIN_PATH_LENGTH ) )
			{
				if ( !firstProgramStart )
					Log( LogEventType.LE_WRONG_LOCAL_FOLDER_FOR_MONITORING, m_userSettings.LocalFoldersSettings.FolderForMonitoring );
				return false;
			}

			if ( !Directory.Exists( m_userSettings.LocalFoldersSettings.FolderForUploaded ) || ( m_userSettings.LocalFoldersSettings.FolderForUploaded.Length < MIN_PATH_LENGTH ) )
			{
				if ( !firstProgramStart )
					Log( LogEventType.LE_WRONG_LOCAL_FOLDER_FOR_UPLOADED, m_userSettings.LocalFoldersSettings.FolderForUploaded );
				return false;
			}

			if ( !Directory.Exists( m_userSettings.LocalFoldersSettings.FolderForRejected ) || ( m_userSettings.LocalFoldersSettings.FolderForRejected.Length < MIN_PATH_LENGTH ) )
			{
				if ( !firstProgramStart )
					Log( LogEventType.LE_WRONG_LOCAL_FOLDER_FOR_REJECTED, m_userSettings.LocalFoldersSettings.FolderForRejected );
				return false;
			}
			
			return true;
		}

		private void Log( LogEventType eventType, string details = "" )
		{
			LogEvent newEvent = new LogEvent( eventType, details );
			LogManager.GetInstance().AddEvent( newEvent );
			Console.WriteLine( newEvent.GetString() );
		}

		/// <summary>
		/// Groups each metrics JSON with the other files of its record first, then queues every
		/// remaining file on its own through the factory.
		/// </summary>
		private void FindAvailableForUploadFiles()
		{
			lock ( m_availableForUploadFiles )
			{
				// Listed under the lock, so files the worker has just uploaded and moved are not
				// listed again.
				string[] filesInFolder = Directory.GetFiles( m_userSettings.LocalFoldersSettings.FolderForMonitoring, "*.*" );
				if ( filesInFolder == null )
					return;

				// NOTE: find fireos metrics files
				List< string > busyRecordNames = new List< string >();
				// Each pass queues at most one record and then starts over, so the files just
				// queued fail the name check next time; the loop ends on a pass that queues
				// nothing.
				bool fireosMetricsFoundInPreviousStep = true;
				while ( fireosMetricsFoundInPreviousStep )
				{
					fireosMetricsFoundInPreviousStep = false;

					foreach ( string filePath in filesInFolder )
					{
						// The "_metrics_" test runs on the whole path, not only on the file name.
						if ( ( !CheckFileNameInFilesForUpload( filePath ) ) && ( filePath.Contains( "_metrics_" ) ) && ( filePath.EndsWith( ".json" ) ) )
						{
							// NOTE: get file details
							string fileName = Path.GetFileName( filePath );

							// For example "a_b_c_d_metrics_x.json" gives six parts and the record
							// name "a_b_c_d"; a name with fewer than five parts is skipped for
							// this scan.
							string[] fileNameParts = fileName.Split( '_' );
							if ( ( fileNameParts == null ) || ( fileNameParts.Length < 5 ) )
							{
								Console.WriteLine( "CloudFolderMonitor: fileNameParts == null || fileNameParts.Length < 5" );
								continue;
							}

							string g = fileNameParts[0];
							string stoneID = fileNameParts[1];
							string stoneRevision = fileNameParts[2];
							string videoRecordID = fileNameParts[3];

							string videoRecordName = g + "_" + stoneID + "_" + stoneRevision + "_" + videoRecordID;

							// A record with a file still being written is left whole, its files
							// included, for a later tick.
							if ( Array.Exists( filesInFolder, f => BelongsToRecord( f, videoRecordName ) && CSharpUtils.FileUtils.IsFileInUse( f ) ) )
							{
								// The second loop reads this list to skip the record's other files
								// as well.
								busyRecordNames.Add( videoRecordName );
								continue;
							}

							// The metrics file comes first, then each companion path; the whole
							// list goes to the metrics upload entry.
							List< string > fileNamesForUpload = new List< string >();
							fileNamesForUpload.Add( filePath );

							// NOTE: add video start and stop events to the same list
							foreach ( string filePathCompare in filesInFolder )
							{
								// Companion files are queued as separate entries as well as being
								// listed in the metrics entry.
								if ( !CheckFileNameInFilesForUpload( filePathCompare ) && !( filePath == filePathCompare ) )
								{
									if ( BelongsToRecord( filePathCompare, videoRecordName ) )
									{
										try
										{
											// A failed attribute reset is only printed; the file
											// is queued anyway.
											File.SetAttributes( filePathCompare, FileAttributes.Normal );
										}
										catch ( Exception e )
										{
											Console.WriteLine( e.StackTrace );
										}

										m_availableForUploadFiles.Add( new FileForUploadToCloudUnknown( filePathCompare, m_clientParams ) );
										fileNamesForUpload.Add( filePathCompare );
									}
								}
							}

							// NOTE: add file for upload
							try
							{
								File.SetAttributes( filePath, FileAttributes.Normal );
							}
							catch ( Exception e )
							{
								Console.WriteLine( e.StackTrace );
							}

							m_availableForUploadFiles.Add( new FileForUploadToCloudFireMetrics( filePath, fileNamesForUpload, m_clientParams ) );

							fireosMetricsFoundInPreviousStep = true;
							break;
						}
					}
				}

				// NOTE: find photos and movies
				foreach ( string filePath in filesInFolder )
				{
					// Files still being written, and those of a record left above, are skipped and
					// retried on a later tick. Metrics files were already queued above, so the name
					// check skips them.
					if ( !CheckFileNameInFilesForUpload( filePath ) && !CSharpUtils.FileUtils.IsFileInUse( filePath ) && !busyRecordNames.Exists( name => BelongsToRecord( filePath, name ) ) )
					{
						try
						{
							File.SetAttributes( filePath, FileAttributes.Normal );
						}
						catch ( Exception e )
						{
							Console.WriteLine( e.StackTrace );
						}

						// When the factory returns null the file is not queued, so the next scan
						// tries it again.
						FileForUploadToCloud newFile = FileForUploadToCloud.Create( filePath, m_clientParams );
						if ( newFile != null )
							m_availableForUploadFiles.Add( newFile );
					}
				}
			}
		}

		/// <summary>
		/// A file belongs to the record "g_stone_rev_rec" when its name continues that prefix with
		/// '_' or '.', so the files of a record "g_stone_rev_rec2" do not.
		/// </summary>
		private static bool BelongsToRecord( string filePath, string videoRecordName )
		{
			string fileName = Path.GetFileName( filePath );
			return fileName.StartsWith( videoRecordName + "_" ) || fileName.StartsWith( videoRecordName + "." );
		}

		/// <summary>
		/// Exact, case-sensitive match on the path as stored by the queued entry.
		/// </summary>
		private bool CheckFileNameInFilesForUpload( string filePath )
		{
			bool fileFound = false;
			foreach ( FileForUploadToCloud file in m_availableForUploadFiles )
			{
				if ( file.GetFileName() == filePath )
				{
					fileFound = true;
					break;
				}
			}
			return fileFound;
		}

		/// <summary>
		/// Runs until the thread is stopped; each tick is an optional connectivity wait, a scan,
		/// the uploads, the URL bookkeeping and a 1 s sleep.
		/// </summary>
		private void UploadingThreadFunc()
		{
			while ( true )
			{
				if ( !m_hasInternetConnection )
				{
					Log( LogEventType.LE_WAITING_INTERNET_CONNECTION );
					while ( true )
					{
						if ( CheckInternetIsConnected() )
						{
							Log( LogEventType.LE_INTERNET_CONNECTION_ESTABLISHED );
							m_hasInternetConnection = true;
							break;
						}
						Thread.Sleep( 5000 );
					}
				}


				FindAvailableForUploadFiles();

				List< FileForUploadToCloud > uploadedFiles = UploadAvailableFiles();
				// NOTE: cache uploaded files for get urls for it later
				foreach ( FileForUploadToCloud fileForUpload in uploadedFiles )
				{
					// Only images and movies are kept for the URL lookup; other uploaded types are
					// not tracked further.
					if ( ( fileForUpload.GetUploadedFileType() == FileForUploadToCloudType.IMAGE ) || ( fileForUpload.GetUploadedFileType() == FileForUploadToCloudType.MOVIE ) )
						m_uploadedFilesWaitingForURLs.Add( fileForUpload );
				}

				if ( m_uploadedFilesWaitingForURLs.Count > 0 )
				{
					// For example, with files waiting, ticks 1 to 10 only count up, and tick 11
					// exceeds the threshold, resets the counter and runs the lookup.
					m_uploadedFilesMissedTicks++;
					if ( m_uploadedFilesMissedTicks > UPLOADED_FILES_MISSED_TICKS_THRESHOLD )
					{
						m_uploadedFilesMissedTicks = 0;
						GetUploadedFilesURLs();
					}
				}

				if ( m_uploadingNewFiles )
				{
					Log( LogEventType.LE_WAITING_NEW_FILES );
					m_uploadingNewFiles = false;
				}

				Thread.Sleep( TIME_CHECK_AVAILABLE_FILES );
			}
		}

		// NOTE: this compare func needed to move fireos metrics file to the start of the files for upload list
		// for right log events order
		private static int CompareAvailableFiles( FileForUploadToCloud x, FileForUploadToCloud y )
		{
			// The type check is exact, so a subclass would not count as a metrics entry. List.Sort
			// is not stable, so entries inside either group may change places.
			bool xIsFireOSMetricsFile = ( x.GetType() == typeof( FileForUploadToCloudFireMetrics ) );
			bool yIsFireOSMetricsFile = ( y.GetType() == typeof( FileForUploadToCloudFireMetrics ) );

			if ( xIsFireOSMetricsFile && !yIsFireOSMetricsFile )
				return -1;
			if ( !xIsFireOSMetricsFile && yIsFireOSMetricsFile )
				return +1;

			return 0;
		}

		/// <summary>
		/// Drains the queue under its lock one head entry at a time and returns the entries that
		/// uploaded successfully.
		/// </summary>
		private List< FileForUploadToCloud > UploadAvailableFiles()
		{
			List< FileForUploadToCloud > uploadedFiles = new List<FileForUploadToCloud>();

			lock ( m_availableForUploadFiles )
			{
				while ( m_availableForUploadFiles.Count > 0 )
				{
					// Keeps a metrics entry at the head, so it is handled before the files of its
					// record.
					m_availableForUploadFiles.Sort( CompareAvailableFiles );

					m_uploadingNewFiles = true;

					FileForUploadToCloud fileForUpload = m_availableForUploadFiles[0];
					string fileName = Path.GetFileName( fileForUpload.GetFileName() );
					string fileLabel = fileForUpload.GetFileLabel();
					bool isUploaded = false;
					// An entry that needs no upload is logged as rejected and moved to the
					// rejected folder.
					if ( fileForUpload.NeedToUpload() )
					{
						LogManager.GetInstance().AddEvent( new LogEvent( LogEventType.LE_START_UPLOADING_FILE, fileLabel, fileForUpload ) );

						COpResultManaged uploadOpResult = fileForUpload.UploadFile( m_uploadType );
						bool isSuccess = CloudResponseUtils.CheckResponse( uploadOpResult );
						LogEventType logEventType = ( isSuccess ? LogEventType.LE_FILE_UPLOADED : LogEventType.LE_ERROR_UPLOADING_FILE );
						LogManager.GetInstance().AddEvent( new LogEvent( logEventType, fileLabel + Environment.NewLine + uploadOpResult.GetString(), fileForUpload ) );
						
						if ( isSuccess )
						{
							isUploaded = true;
							uploadedFiles.Add( fileForUpload );
						}

						// Breaking here skips the move and the removal, so this entry and the rest
						// stay queued and are retried once the connection returns.
						if ( uploadOpResult.GetCode() == ResultCodeManaged.ERROR_CODE_NO_INTERNET_CONNECTION )
						{
							m_hasInternetConnection = false;
							break;
						}
					}
					else
					{
						LogManager.GetInstance().AddEvent( new LogEvent( LogEventType.LE_FILE_REJECTED, fileForUpload.GetFileName(), fileForUpload ) );
					}

					// Failed uploads go to the rejected folder together with entries that needed
					// no upload.
					string moveToFolder = ( isUploaded ? m_userSettings.LocalFoldersSettings.FolderForUploaded : m_userSettings.LocalFoldersSettings.FolderForRejected );
					string newPath = Path.Combine( moveToFolder, fileName );
					try
					{
						// A file with the same name in the target folder is replaced; if the
						// delete fails, the move below throws and is only printed.
						if ( File.Exists( newPath ) )
							File.Delete( newPath );
					}
					catch ( Exception e )
					{
						Console.WriteLine( e.StackTrace );
					}

					try
					{
						LogEventType logEventType = ( isUploaded ? LogEventType.LE_MOVING_TO_UPLOADED : LogEventType.LE_MOVING_TO_REJECTED );
						Log( logEventType, fileLabel + " -> " + moveToFolder );
						File.Move( fileForUpload.GetFileName(), newPath );
					}
					catch ( Exception e )
					{
						Console.WriteLine( e.StackTrace );
					}

					// Removed even when the move failed; the file, still in the monitored folder,
					// is then queued again by the next scan.
					m_availableForUploadFiles.Remove( fileForUpload );
				}
			}

			return uploadedFiles;
		}

		/// <summary>
		/// Sets the base URL from external preferences and the credentials on each call, then walks
		/// every image and video of every stone, trying to match a waiting upload.
		/// </summary>
		private void GetUploadedFilesURLs()
		{
			CCloudAPIManaged manager = CCloudAPIManaged.GetInstance( m_uploadType );
			manager.SetBaseURL(CSharpUtils.ExternalPreferences.LoadPreference(CSharpUtils.ExternalPreferences.ExternalPreference.cloudUrl_str));
			manager.SetAuthorizationParams( m_clientParams.UserName, m_clientParams.Secret );
			COpResultManaged opResult = manager.GetStones();

			if ( ( !CloudResponseUtils.CheckResponse( opResult ) ) || ( !opResult.HasStonesData() ) )
			{
				Log( LogEventType.LE_ERROR_GETTING_STONES_DATA, ( opResult != null ) ? opResult.GetString() : "" );
				return;
			}

			for ( int stoneIndex = 0; stoneIndex < opResult.GetStonesCount(); stoneIndex++ )
			{
				CStoneParamsBaseManaged stoneParams = opResult.GetStoneParams( stoneIndex );

				for ( int imageIndex = 0; imageIndex < opResult.GetStoneImagesCount( stoneIndex ); imageIndex++ )
				{
					CStoneFileManaged stoneImage = opResult.GetStoneImage( stoneIndex, imageIndex );
					GetUploadedFileURL( stoneParams, stoneImage, true );
				}

				for ( int videoIndex = 0; videoIndex < opResult.GetStoneVideosCount( stoneIndex ); videoIndex++ )
				{
					CStoneFileManaged stoneVideo = opResult.GetStoneVideo( stoneIndex, videoIndex );
					GetUploadedFileURL( stoneParams, stoneVideo, false );
				}
			}
		}

		/// <summary>
		/// Returns true only when the stone file matches a waiting entry and its status is at least
		/// READY_CACHED; the entry is then removed and the stone's "link" field is logged.
		/// Otherwise the entry waits for the next lookup.
		/// </summary>
		private bool GetUploadedFileURL( CStoneParamsBaseManaged stoneParams, CStoneFileManaged stoneFile, bool isImage )
		{
			if ( stoneParams == null )
				return false;
			string stoneID = stoneParams.GetStoneID();

			if ( stoneFile == null )
				return false;

			FileForUploadToCloud waitingForUploadFile = CheckFileIsWaitingForURL( stoneID, stoneFile.GetHash(), isImage );
			if ( waitingForUploadFile == null )
				return false;

			if ( ( waitingForUploadFile.GetUploadedFileType() == FileForUploadToCloudType.FIREMETRICS_JSON ) || ( waitingForUploadFile.GetUploadedFileType() == FileForUploadToCloudType.VIDEORECORD_JSON ) )
			{
				if ( stoneFile.GetLink() == null )
					return false;
			}

			// The status is converted to a number and compared with READY_CACHED; a missing or
			// lower status leaves the entry waiting.
			if ( ( stoneFile.GetStatus() == null ) || ( Convert.ToInt32( stoneFile.GetStatus() ) < (int)FileStatusCodeManaged.READY_CACHED ) )
				return false;

			m_uploadedFilesWaitingForURLs.Remove( waitingForUploadFile );

			stoneParams.GetFieldsCount();
			string stoneURL = stoneParams.GetField( "link" );
			LogManager.GetInstance().AddEvent( new LogEvent( LogEventType.LE_URL_OBTAINED_FOR_MEDIA, waitingForUploadFile, stoneURL) );
			return true;
		}

		/// <summary>
		/// An image entry matches only image lookups and a movie entry only video lookups; both the
		/// stone ID and the hash must be equal. A null or empty ID or hash returns null.
		/// </summary>
		private FileForUploadToCloud CheckFileIsWaitingForURL( string stoneID, string fileHash, bool isImage )
		{
			if ( ( stoneID == null ) || ( stoneID.Length == 0 ) )
				return null;
			if ( ( fileHash == null ) || ( fileHash.Length == 0 ) )
				return null;
			foreach ( FileForUploadToCloud file in m_uploadedFilesWaitingForURLs )
			{
				bool fileTypeIsImage = ( file.GetUploadedFileType() == FileForUploadToCloudType.IMAGE );
				if ( fileTypeIsImage && !isImage )
					continue;

				bool fileTypeIsMovie = ( file.GetUploadedFileType() == FileForUploadToCloudType.MOVIE );
				if ( fileTypeIsMovie && isImage )
					continue;

				if ( ( file.GetStoneID() != null ) && ( file.GetStoneID() == stoneID ) && ( file.GetFileHash() != null) && ( file.GetFileHash() == fileHash ) )
					return file;
			}
			return null;
		}

		/// <summary>
		/// Opens a web address and treats a WebException as offline; other exception types are not
		/// caught here.
		/// </summary>
		private bool CheckInternetIsConnected()
		{
			try
			{
				using ( WebClient client = new WebClient() )
				using ( client.OpenRead( "http://www.google.com" ) )
					return true;
			}
			catch ( WebException e )
			{
				Console.WriteLine( e.StackTrace );
			}
			return false;
		}
	}
}
