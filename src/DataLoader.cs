/*
 * Copies the files named in info.json into persistentDataPath, from streaming assets or from the
 * server, and reports progress only through loadingStatus, which callers poll. Init runs StartLoad
 * only from notStart. Both paths first fetch and parse the list into serverFileList, delete files
 * under persistentDataPath whose names are not listed, then fetch each listed file in turn and
 * stop at the first failure with that failure's status. The server path skips files that do not
 * match the quality mode, downloads only when the stored hash differs or the file is missing,
 * checks a Git-style SHA-1 and records the server hash in PlayerPrefs. Success ends at
 * readyForRead and StartLoad then moves it to done.
 */
using System;
using System.Collections;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using System.IO;
using JsonFx.Json;

/// <summary>
/// Shape deserialized from info.json by JsonReader; the field names are the JSON keys.
/// </summary>
public class ServerFileList
{
	public class ServerFile
	{
		/// <summary>
		/// Asset files drop the first 14 characters of this to get their relative save path and
		/// PlayerPrefs key.
		/// </summary>
		public string origin;
		public string basename;
		/// <summary>
		/// Compared with the hash compareHash computes and saved in PlayerPrefs after a successful
		/// write.
		/// </summary>
		public string gitsha;
		public string filePath;
		public int size;
		public string cdnUrl;
	}

	public ServerFile[] files;
	public string gamedata_version;
	public string asset_version;
}

public class DataLoader
{
	const int	timeout = 60;

	/// <summary>
	/// Prefix for PlayerPrefs keys that hold the last saved hash of each file.
	/// </summary>
	public const string masterDataPlayerPrefKey = "MDB_";

	public ServerFileList 	serverFileList;

	public string		infoFile = "info.json";
	public LoadingStatus loadingStatus;

	public bool	usingLocalDB;
	public static string url = "http://cdn-download.example/";



	public const float m_DownCheckTime = 600 * 10;
	/// <summary>
	/// Reset to 0, together with m_IsOpenDownCheck to false, each time DownloadFromServer gets past
	/// the file list.
	/// </summary>
	public static float m_DownloadTime;
	public static bool m_IsOpenDownCheck;

	/// <summary>
	/// Any status other than notStart makes this a no-op, so a second call never restarts loading.
	/// </summary>
	public IEnumerator Init() 
	{ 
		if( this.loadingStatus != LoadingStatus.notStart )
		{ 
			yield break;
		}

		yield return StartLoad();
	}

	void OnApplicationQuit() 
	{
		MasterData.instance.DestroySqlite();
	}

	/// <summary>
	/// Deleting these keys makes the stored hash read as "First" on the next server pass, so those
	/// files are downloaded again.
	/// </summary>
	public void resetPrefs()
	{
		if (MasterData.instance.dic_Sqlite != null)
		{
			foreach(var kvp in MasterData.instance.dic_Sqlite )
			{
				string prefKey = DataLoader.masterDataPlayerPrefKey + kvp.Key;
				PlayerPrefs.DeleteKey(prefKey);
			}
		}

		if (AssetBundleData.instance.dic_AssetBundle != null)
		{
			foreach(var kvp in AssetBundleData.instance.dic_AssetBundle)
			{
				string prefKey = DataLoader.masterDataPlayerPrefKey + kvp.Key;
				PlayerPrefs.DeleteKey(prefKey);
			}
		}
	}

	public IEnumerator StartLoad()
	{
		if (Singleton<ResourceManager>.instance.b_UsingLocalDownload)
		{
			// 로컬 다운로드
			yield return this.DownloadFromLocal ();
		}
		else
		{
			// 서버 다운로드
			yield return this.DownloadFromServer ();
		}

		// info.json 다운로드 실패시 리턴
		if( this.loadingStatus != LoadingStatus.readyForRead )
		{
			yield break;
		}
		this.loadingStatus = LoadingStatus.done;
	}

	#region 로컬 다운로드
	public IEnumerator DownloadFromLocal()
	{
		this.loadingStatus = LoadingStatus.startDownloadFileList;
		yield return this.DownloadFileListFromLocal ();
		if( this.loadingStatus != LoadingStatus.completeDownloadFileList )
		{
			yield break;
		}

		int LoadCount = 0;
		int MaxDownCount = serverFileList.files.Length;
		GameObject titleObj = GameObject.Find("TitleManager");
		PopupTitle title = (titleObj != null) ? titleObj.GetComponent<PopupTitle>() : null;
		if (title != null) title.SetLoadProgress(LoadCount, MaxDownCount);

		foreach (ServerFileList.ServerFile fileInfo in serverFileList.files)
		{
			string filePath = Application.persistentDataPath + "/" + fileInfo.basename;
			string streamingPath = Application.streamingAssetsPath + "/" + fileInfo.basename;

			if( Application.platform != RuntimePlatform.Android )
			{
				streamingPath = "file://" + streamingPath;
			}

			this.loadingStatus = LoadingStatus.startDownloadFile;
			yield return Coroutines.TinyWWW.getBytes(streamingPath, timeout, (resultCode, bytes )=>
			{
				// resultCode 0 means success, 1 means timeout and any other positive value means a
				// failed download.
				if (resultCode >= 1)
				{
					this.loadingStatus = LoadingStatus.failDownloadFile;
					if (resultCode == 1)
					{
						this.loadingStatus = LoadingStatus.timeOut;
					}
				}
				else
				{
					try
					{
						if (!IsUnderDataPath(filePath))
						{
							throw new IOException("file path outside data folder : " + fileInfo.basename);
						}

						// file overwrite 가 안되는 현상으로 파일 삭제 후 다시 생성
						if (File.Exists(filePath))
						{
							File.Delete(filePath);
						}

						File.WriteAllBytes(filePath, bytes);

						this.loadingStatus = LoadingStatus.completeDownload;
					}
					catch
					{
						this.loadingStatus = LoadingStatus.failWriteFile;
					}
				}
			});

			// Any status but completeDownload ends the loop, so later files are not copied and
			// readyForRead is never reached.
			if (this.loadingStatus == LoadingStatus.timeOut)
			{
				yield break;
			}
			if (this.loadingStatus != LoadingStatus.completeDownload)
			{
				yield break;
			}

			LoadCount ++;
			if (title != null) title.SetLoadProgress(LoadCount, MaxDownCount);
		}

		this.loadingStatus = LoadingStatus.readyForRead;
	}
	#endregion

	#region 서버 다운로드
	public bool isPlatformAsset(string filename)
	{
		return (filename.EndsWith("Android") || filename.EndsWith("iOS"));
	}

	public bool isHighQAsset(string filename)
	{
		return (filename.EndsWith(".hab"));
	}

	public bool isLowQAsset(string filename)
	{
		return (filename.EndsWith(".ab"));
	}

	public bool isCommonAsset(string filename)
	{
		return (filename.EndsWith(".cab"));
	}

	/// <summary>
	/// Asset files are saved under their origin-derived path and keyed by it; every other file is
	/// saved and keyed by basename.
	/// </summary>
	public bool isAssetFile(string filename)
	{
		return isLowQAsset(filename) || isCommonAsset(filename) || isHighQAsset(filename) || isPlatformAsset(filename);
	}
	
	public IEnumerator DownloadFromServer()
	{
		this.loadingStatus = LoadingStatus.startDownloadFileList;
		yield return this.DownloadFileListFromServer();
		if( this.loadingStatus != LoadingStatus.completeDownloadFileList )
		{
			yield break;
		}

		m_DownloadTime = 0;
		m_IsOpenDownCheck = false;

		int DownCount = 0;
		int MaxDownCount = serverFileList.files.Length;
		GameObject titleObj = GameObject.Find("TitleManager");
		PopupTitle title = (titleObj != null) ? titleObj.GetComponent<PopupTitle>() : null;
		if (title != null) title.SetDownloadProgress(DownCount, MaxDownCount);

		foreach (ServerFileList.ServerFile fileInfo in serverFileList.files)
		{
			// 로컬 에셋 사용할때는 다운로드 하지 않음
			if (BTBuildHelper.b_UsingLocalAsset && isAssetFile(fileInfo.basename))
			{
				DownCount++;
				continue;
			}

			// 저품질이면 (Android or iOS) 다운로드 하지 않음
			if (isPlatformAsset(fileInfo.basename) && !BTBuildHelper.b_HighFlag)
			{
				DownCount ++;
				continue;
			}

			// 고품질이면 hab(high ab) 이외의 ab(all asset, low quality asset) 다운로드 하지 않음
			if (isHighQAsset(fileInfo.basename) && !BTBuildHelper.b_HighFlag)
			{
				DownCount ++;
				continue;
			}

			// 저품질은(defualt) 고품질이 이 ab 받지 않음
			if (isLowQAsset(fileInfo.basename) && BTBuildHelper.b_HighFlag )
			{
				DownCount ++;
				continue;
			}

			string localGitSha = null;

			// ab 파일은 베이스패스가 다름
			if (isAssetFile(fileInfo.basename))
			{
				// "First" is the default returned when no hash has been stored for this key.
				localGitSha = PlayerPrefs.GetString(masterDataPlayerPrefKey + fileInfo.origin.Remove(0, 14), "First");
			}
			else
			{
				localGitSha = PlayerPrefs.GetString(masterDataPlayerPrefKey + fileInfo.basename, "First");
			}

			bool needToDownload = false;

			// prefKey 가 없으면 first
			if (localGitSha == "First")
			{
				needToDownload = true;
			}
			// sha가 다르면 다운로드
			if (fileInfo.gitsha != localGitSha)
			{
				needToDownload = true;
			}

			if (needToDownload)
			{
				// Only this hash-driven download asks for the time check; the missing-file
				// download below does not.
				yield return this.DownLoadFileFromServer(fileInfo.origin, fileInfo.filePath, fileInfo.basename, fileInfo.gitsha, fileInfo.size, true);
			}
			else
			{
				string savePath = null;

				if (isAssetFile(fileInfo.basename))
				{
					savePath = Application.persistentDataPath + "/" + fileInfo.origin.Remove(0, 14);
				}
				else
				{
					savePath = Application.persistentDataPath + "/" + fileInfo.basename;
				}

				// The stored hash matches but the file is gone, for example after DeleteNotExist
				// removed it, so it is fetched again.
				if (!File.Exists(savePath))
				{
					yield return this.DownLoadFileFromServer(fileInfo.origin, fileInfo.filePath, fileInfo.basename, fileInfo.gitsha, fileInfo.size);
				}
				else
				{
					this.loadingStatus = LoadingStatus.noNeedDownload;
				}
			}


			if (this.loadingStatus == LoadingStatus.timeOut)
			{
				yield break;
			}
			// notEqualSha1Hash, failWriteFile and failDownloadFile all stop the loop here.
			if (this.loadingStatus != LoadingStatus.completeDownload && this.loadingStatus != LoadingStatus.noNeedDownload)
			{
				yield break;
			}

			DownCount++;
			if (title != null) title.SetDownloadProgress(DownCount, MaxDownCount);
		}

		this.loadingStatus = LoadingStatus.readyForRead;

		// The quality selection popup is closed only after every file succeeded or was skipped.
		Singleton<PopupManager>.instance.Close<PopupQualityselect> ();
	}
	
	private IEnumerator DownLoadFileFromServer(string svFileOrigin, string svFilePath, string svFileName, string svFileHash, int svFileSize, bool IsCheckTime = false)
	{
		this.loadingStatus = LoadingStatus.startDownloadFile;

		string fileUrl = BTBuildHelper.dataLoaderUrl + svFilePath;

		if (IsCheckTime)
		{
			// The time check applies only when the caller asked for it and b_HighFlag is set.
			IsCheckTime = BTBuildHelper.b_HighFlag;
		}

		yield return Coroutines.TinyWWW.getBytes(fileUrl, timeout, IsCheckTime, (resultCode, bytes, www) =>
		{
			if (resultCode >= 1)
			{
				this.loadingStatus = LoadingStatus.failDownloadFile;
				if (resultCode == 1)
				{
					this.loadingStatus = LoadingStatus.timeOut;
				}
			}
			else
			{
				string clientHash;

				// The hash is checked on the bytes as downloaded, before any encryption, and the
				// saved PlayerPrefs value is the server hash.
				if (this.compareHash(bytes, svFileHash, out clientHash))
				{
					try
					{
						string savePath = null;
						string gitshaKey = null;

						// ab 파일은 베이스패스가 다름
						if (isAssetFile(svFileName))
						{
							savePath = Application.persistentDataPath + "/" + svFileOrigin.Remove(0, 14);
							gitshaKey = masterDataPlayerPrefKey + svFileOrigin.Remove(0, 14);
						}
						else
						{
							savePath = Application.persistentDataPath + "/" + svFileName;
							gitshaKey = masterDataPlayerPrefKey + svFileName;
						}

						// Rejects any path that resolves outside persistentDataPath before a
						// folder is created or a file deleted or written.
						if (!IsUnderDataPath(savePath))
						{
							throw new IOException("file path outside data folder : " + svFileName);
						}

						// Creates the folders named in the relative path; persistentDataPath plus
						// "/" means a slash is always found.
						int lastSlashIndex = savePath.LastIndexOf("/");

						string folderPath = savePath.Substring(0, lastSlashIndex);

						if (!Directory.Exists(folderPath))
						{
							Directory.CreateDirectory(folderPath);
						}

						// file overwrite 가 안되는 현상으로 파일 삭제 후 다시 생성
						if (File.Exists(savePath))
						{
							File.Delete(savePath);
						}

						// .db files are stored AES-encrypted, so whatever reads them must decrypt
						// with the same key.
						if (svFileName.EndsWith(".db"))
						{
							bytes = AES.AESEncrypt256(bytes, bytes.Length, "PLACEHOLDER_AES_KEY_32_BYTES_XXX"); //AES key는 32바이트 입니다.
						}

						File.WriteAllBytes(savePath, bytes);

						// The hash is saved only after the write succeeds; a failed write leaves
						// the old value and the file is fetched again next time.
						PlayerPrefs.SetString(gitshaKey, svFileHash);

						this.loadingStatus = LoadingStatus.completeDownload;
					}
					catch (Exception e)
					{
						Logger.LogError("exception occur while downloading masterdb from server. FileName : " + svFileName);
						Logger.LogError(e.Message);
						this.loadingStatus = LoadingStatus.failWriteFile;
					}
				}
				else
				{
					try
					{
						// On a hash mismatch a diagnostic report overwrites hashlog.txt; any error
						// while writing it is ignored.
						string log = "response header\n";

						foreach (var kvp in www.responseHeaders)
						{
							log += string.Format("key : {0} value : {1}\n", kvp.Key, kvp.Value);
						}

						log += string.Format("server bytes : {0}\n", svFileSize);
						log += string.Format("downloaded bytes : {0}\n", www.bytesDownloaded);
						log += string.Format("bytes length : {0}\n", bytes.Length);
						log += string.Format("server hash : {0}\n", svFileHash);
						log += string.Format("client hash : {0}\n", clientHash);
						log += string.Format("server filename : {0}\n", svFileName);
						log += string.Format("server origin : {0}\n", svFileOrigin);
						log += string.Format("server filepath : {0}\n", svFilePath);

						File.WriteAllText(Application.persistentDataPath + "/hashlog.txt", log);
					}
					catch (Exception)
					{
					}

					this.loadingStatus = LoadingStatus.notEqualSha1Hash;
				}
			}
		});
	}

	/// <summary>
	/// GetFullPath resolves ".." segments in both paths, and the trailing separator stops a sibling
	/// folder sharing the prefix from passing: with base "/data/app", "/data/app2/x" fails while
	/// "/data/app/x" passes.
	/// </summary>
	private static bool IsUnderDataPath(string path)
	{
		string basePath = Path.GetFullPath(Application.persistentDataPath);
		string separator = Path.DirectorySeparatorChar.ToString();
		if (!basePath.EndsWith(separator))
		{
			basePath += separator;
		}
		return Path.GetFullPath(path).StartsWith(basePath, StringComparison.Ordinal);
	}

	/// <summary>
	/// Computes a Git blob hash: SHA-1 over "blob &lt;length&gt;", a zero byte, then the content. A
	/// 5-byte file hashes 12 bytes: "blob 5" (6), the zero (1) and the 5 content bytes.
	/// </summary>
	private bool compareHash(byte[] _byte, string _svFileHash, out string hash)
	{
		byte[] hashbytes;
		StringBuilder hashCode = new StringBuilder();

		System.Security.Cryptography.SHA1 shaAlgorithm = System.Security.Cryptography.SHA1.Create();

		string hashHeader = "blob " + _byte.Length;

		byte[] hashHeaderByte = System.Text.Encoding.UTF8.GetBytes(hashHeader);

		byte[] terminator = new byte[1] { 0 };

		byte[] combined = new byte[hashHeaderByte.Length + terminator.Length + _byte.Length];

		int index = 0;
		System.Buffer.BlockCopy(hashHeaderByte, 0, combined, index, hashHeaderByte.Length);
		index += hashHeaderByte.Length;
		System.Buffer.BlockCopy(terminator, 0, combined, index, terminator.Length);
		index += terminator.Length;
		System.Buffer.BlockCopy(_byte, 0, combined, index, _byte.Length);
		index += _byte.Length;

		hashbytes = shaAlgorithm.ComputeHash(combined);

		for (int i = 0; i < hashbytes.Length; i++)
		{
			// Lowercase two-digit hex, so 20 hash bytes give 40 characters; the comparison below
			// is exact, so the server hash must be lowercase too.
			hashCode.Append(hashbytes[i].ToString("x2"));
		}

		hash = hashCode.ToString();
		// check hash string
		if (_svFileHash == hashCode.ToString())
		{
			return true;
		}

		return false;
	}

	IEnumerator DownloadFileListFromServer()
	{
		string infoFileUrl = String.Empty;

		infoFileUrl = BTBuildHelper.dataLoaderUrl + BTBuildHelper.infoFilePath;

		UnityEngine.Debug.Log("info.json address : " + infoFileUrl);

		// 서버로부터 info.json 파일 가져오기
		yield return Coroutines.TinyWWW.getText(infoFileUrl, timeout, (resultCode, resultText) =>
		{
			if (resultCode != 0)
			{
				this.loadingStatus = LoadingStatus.failDownloadFileList;
				if (resultCode == 1)
				{
					this.loadingStatus = LoadingStatus.timeOut;
				}
			}
			else
			{
				try
				{
					// A parse exception becomes failDownloadFileList instead of escaping the
					// callback.
					serverFileList = JsonReader.Deserialize<ServerFileList>(resultText);

					this.loadingStatus = LoadingStatus.completeDownloadFileList;
				}
				catch (Exception)
				{
					this.loadingStatus = LoadingStatus.failDownloadFileList;
				}
			}
		});

		if (this.loadingStatus != LoadingStatus.completeDownloadFileList)
		{
			yield break;
		}

		// Pruning runs only after the list parsed, since it keeps only names found in
		// serverFileList.
		DirectoryInfo di = new DirectoryInfo(Application.persistentDataPath);

		yield return DeleteNotExist(di);
	}

	IEnumerator DownloadFileListFromLocal()
	{
		// 폰내에 있는 에셋 경로설정
		string streamingPath = Application.streamingAssetsPath + "/info.json";

		if (Application.platform != RuntimePlatform.Android)
		{
			streamingPath = "file://" + streamingPath;
		}

		// 폰내에 있는 info.json 로드

		yield return Coroutines.TinyWWW.getText(streamingPath, timeout, (resultCode, resultText) =>
			{
				if (resultCode >= 1)
				{
					loadingStatus = LoadingStatus.failDownloadFileList;
					if (resultCode == 1)
					{
						loadingStatus = LoadingStatus.timeOut;
					}

				}
				else
				{
					serverFileList = JsonReader.Deserialize<ServerFileList>(resultText);
					loadingStatus = LoadingStatus.completeDownloadFileList;
				}
			});

		if (this.loadingStatus != LoadingStatus.completeDownloadFileList)
		{
			yield break;
		}

		DirectoryInfo di = new DirectoryInfo(Application.persistentDataPath);

		yield return DeleteNotExist(di);
	}

	/// <summary>
	/// Recurses through every subfolder and deletes each file whose name matches no listed
	/// basename; only the name is compared, so a file in any folder survives if some entry shares
	/// its name. Folders are never deleted. Yielding once per file and per subfolder spreads the
	/// work over frames.
	/// </summary>
	public IEnumerator DeleteNotExist(DirectoryInfo di)
	{
		FileInfo[] files = di.GetFiles();

		foreach (FileInfo file in files)
		{
			bool found = false;

			foreach (ServerFileList.ServerFile svFile in serverFileList.files)
			{
				if (file.Name == svFile.basename)
				{
					found = true;
					break;
				}
			}

			yield return null;

			if (!found)
			{
				file.Delete();
			}
		}

		DirectoryInfo[] childDis = di.GetDirectories();

		foreach (DirectoryInfo childDi in childDis)
		{
			yield return null;

			yield return DeleteNotExist(childDi);
		}
	}
	#endregion
}
