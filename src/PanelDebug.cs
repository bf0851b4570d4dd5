/*
 * Collects log messages raised anywhere in the app, shows them in an on-screen debug label and
 * appends them to a daily log file, while reporting errors and exceptions to the server. Init
 * registers logMessageReceivedThreaded once; each message goes through the Pomelo event manager's
 * InvokeCallback to AddLog, and error-level ones may also trigger a ServerLog call with user and
 * device details. AddLog keeps a bounded text buffer for the label and queues the file write on
 * the thread pool. ToggleDebug and Update only show or hide the scroll view.
 */
using UnityEngine;
using UnityEngine.Analytics;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using System;
using System.Text;
using System.Threading;
using System.IO;

public class PanelDebug : MonoBehaviour 
{
	/// <summary>
	/// Error reports sent per component lifetime are capped by this: logCount is incremented before
	/// the `&lt; LOG_LIMIT` test, so at most 49 reports go out.
	/// </summary>
	private const int LOG_LIMIT = 50;
	/// <summary>
	/// Soft size limit in characters for the on-screen buffer; AddLog trims the buffer when an
	/// incoming message would reach it.
	/// </summary>
	private const int MaxLogSize = 8192;
	/// <summary>
	/// Counts every Error or Exception message that reaches the callback, whether or not the user
	/// is logged in, so errors while logged out still use up the report budget.
	/// </summary>
	private int logCount = 0;
	public UILabel LbContent;
	public UIScrollView ScrollView;
	/// <summary>
	/// Volatile because a thread-pool write failure in AddLog clears it, and later AddLog calls
	/// must see that.
	/// </summary>
	[HideInInspector] public volatile bool LogToFile = true;
	private StringBuilder stringBuilder;
	public string FilePath;
	/// <summary>One pool thread at a time appends to the file; two at once fail to open it.</summary>
	private static readonly object fileLock = new object();


	public static PanelDebug Instance{ get; private set;}

	/// <summary>
	/// Only the first caller becomes Instance and subscribes to the log event; later calls do
	/// nothing, so the handler is never added twice.
	/// </summary>
	public void Init()
	{
		if (Instance == null) 
		{
			Instance = this;
			// The persistent path is saved to PlayerPrefs whenever it is available, so a later run
			// that gets an empty path can fall back to the last saved one.
			string persistPath = Application.persistentDataPath;
			if (!string.IsNullOrEmpty (persistPath)) {
				PlayerPrefs.SetString ("persistentDataPath", persistPath);
				PlayerPrefs.Save ();
			} else
				persistPath = PlayerPrefs.GetString ("persistentDataPath");
			stringBuilder = new StringBuilder (MaxLogSize);
			// One file per day, named with a day_month_two-digit-year pattern; every message
			// appended that day shares it.
			FilePath = persistPath + string.Format("/logs_{0}.txt",DateTime.Now.ToString("dd_MM_yy"));
			Application.logMessageReceivedThreaded += logMessageReceivedThreaded;
			// With no usable path at all, file logging is turned off for good, but the label still
			// gets messages.
			if (string.IsNullOrEmpty (persistPath)) 
			{
				LogToFile = false;
				Logger.Log ("Fail to write log to file, root path is empty");
			}
		}

	}

	/// <summary>
	/// Unity can call this from any thread; if there is no Pomelo client or event manager yet, the
	/// message is dropped entirely: no label, file or server report.
	/// </summary>
	private void logMessageReceivedThreaded (string condition, string stackTrace, LogType type)
	{
		Pomelo.DotNetClient.PomeloClient pomeloClient = NetworkService.GetInstance ().Pomelo;
		if (pomeloClient != null && pomeloClient.EventManager != null) 
		{
			pomeloClient.EventManager.InvokeCallback (() => 
			{
				AddLog (condition);
				if ((type == LogType.Error || type == LogType.Exception)) 
				{
					logCount += 1;
					if (NetworkService.GetInstance ().IsLogin && logCount < LOG_LIMIT)
					{
						string _username = NetworkService.GetInstance ().Username;
						// The report is sent only after the nickname lookup returns, and every
						// string field falls back to empty so the JSON never holds a null.
						NicknameUtil.GetNickname (_username, nn => 
						{
							JSONClass data = new JSONClass ();
							data.Add ("username", string.IsNullOrEmpty (_username) ? string.Empty : _username);
							data.Add ("nickname", string.IsNullOrEmpty (nn) ? string.Empty : nn);
							data.Add ("condition", string.IsNullOrEmpty (condition) ? string.Empty : condition);
							data.Add ("stackTrace", string.IsNullOrEmpty (stackTrace) ? string.Empty : stackTrace);
							data.Add ("deviceModel", string.IsNullOrEmpty (SystemInfo.deviceModel) ? string.Empty : SystemInfo.deviceModel);
							data.Add ("deviceName", string.IsNullOrEmpty (SystemInfo.deviceName) ? string.Empty : SystemInfo.deviceName);
							data.Add ("operatingSystem", string.IsNullOrEmpty (SystemInfo.operatingSystem) ? string.Empty : SystemInfo.operatingSystem);
							data.Add ("systemMemorySize", SystemInfo.systemMemorySize);
							data.Add ("ip", string.IsNullOrEmpty (Network.player.ipAddress) ? string.Empty : Network.player.ipAddress);
							data.Add ("externalIP", string.IsNullOrEmpty (Network.player.externalIP) ? string.Empty : Network.player.externalIP);
							NetworkService.GetInstance ().ServerLog (data, null);
						});
					
					}
				}
			});


		}
	}
		

	public void ToggleDebug()
	{
		// Reset and the delayed collider resize happen only when the panel is about to become
		// visible; hiding just deactivates it.
		if (!ScrollView.gameObject.activeSelf) 
		{
			ScrollView.ResetPosition ();
			Root.RootStartCoroutine (postShow ());
		}
		ScrollView.gameObject.SetActive (!ScrollView.gameObject.activeSelf);
	}
		

	/// <summary>
	/// Waits two frames after activation so ResizeCollider runs once the label has had frames to
	/// update with its content.
	/// </summary>
	IEnumerator postShow()
	{
		yield return 0;
		yield return 0;
		LbContent.ResizeCollider ();
	}


	public void AddLog (string msg)
	{
		// All buffering and file output is skipped unless Logger.DEBUG is set.
		if (Logger.DEBUG) 
		{
			try {
				// Trim before appending: a buffer shorter than 2048 is cleared, otherwise its
				// oldest 2048 characters are dropped. Example: buffer 7000, msg 1500 gives 8501 ≥
				// 8192, so 2048 go and 4952 remain before the new text is added.
				if (stringBuilder.Length + msg.Length + 1 >= MaxLogSize) 
				{
					if (stringBuilder.Length < 2048) 
					{
						stringBuilder.Length = 0;
					} else 
					{					
						stringBuilder.Remove (0, 2048);
					}
				}
				// msg is reassigned before the thread-pool lambda captures it, so the file
				// receives the same time-stamped text as the label.
				msg = string.Format ("{0}{1}{2}: {3}", '\n', '\n', NumberUtil.FormatTime (DateTime.Now, false, true), msg);
				stringBuilder.Append (msg);
				LbContent.text = stringBuilder.ToString ();
				if (LogToFile) 
				{
					ThreadPool.QueueUserWorkItem (o => 
					{
						try 
						{
							// Any failure to append disables LogToFile, so no further writes are
							// queued.
							lock (fileLock) File.AppendAllText (FilePath, msg);
						} catch {
							LogToFile = false;
						}
					});
				}
			} catch
			{
				return;
			}
		}
	}
		

	void Update()
	{
		// Escape only hides the scroll view; the debug component itself stays active.
		if (Input.GetKeyDown (KeyCode.Escape))
			ScrollView.gameObject.SetActive (false);
	}
}
