/*
 * Keeps a process-wide registry of app contexts, keyed by folder name and compared
 * case-insensitively with the invariant culture. Contexts are added or removed by name. A WCF
 * service operation attaches the caller's callback channel through RegisterApplicationContext.
 * TryCheckApplicationExists handles names not yet registered: it checks the disk, polls for the
 * registry to fill, and then adds the entry itself, leaving the other apps' entries.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;
using MelteTro.Core;
using System.Security.Cryptography;

namespace MelteTro.API.iDAPIInternal
{
	public class AppSystem
	{
		// has to be thread safe
		private readonly ConcurrentDictionary<string, AppContext> _applications;

		/// <summary>
		/// Built once at type load; Current is the shared registry that the lookup and polling code
		/// consults.
		/// </summary>
		private static AppSystem _systemInstance = new AppSystem();
		public static AppSystem Current => _systemInstance;

		public ConcurrentDictionary<string, AppContext> Applications => _applications;

		public AppSystem()
		{
			// always ignore case correctly with other-culture intranet administrators
			_applications = new ConcurrentDictionary<string, AppContext>(StringComparer.InvariantCultureIgnoreCase);
		}

		public int AppCount => Applications.Count;

		public void ClearApplications()
		{
			_applications.Clear();
		}

		public void AddApplicationContext(string appName)
		{
			// TryAdd leaves an existing context and its callback untouched when the name is
			// already present, in any letter case.
			Applications.TryAdd(appName, new AppContext() { AppFolderName = appName });
		}

		public void RemoveApplicationContext(string appName)
		{
			AppContext appContext;
			Applications.TryRemove(appName, out appContext);
		}

		/// <summary>
		/// Names not in the registry are ignored, so the app must be added first. This must run
		/// inside a WCF operation because it reads OperationContext.Current.
		/// </summary>
		public void RegisterApplicationContext(string appName)
		{
			AppContext appContext;
			if (Applications.TryGetValue(appName, out appContext))
			{
				IApiCallbackContract callback = OperationContext.Current.GetCallbackChannel<IApiCallbackContract>();
				appContext.CallbackContext = callback;
			}
		}

		public void UnRegisterApplicationContext(string appName)
		{
			AppContext appContext;
			if (Applications.TryGetValue(appName, out appContext))
			{
				appContext.CallbackContext = null;
			}
		}


		private void WaitUntilApplicationsPopulate(string appName)
		{
			DBSystemLog.WriteToLogFile(true, "APILog.log", "WaitUntilApplicationsPopulate waiting for API to initialize: " + appName);
			int waitedMillisecs = 0;
			// Polls every 250 ms while the name is absent. The <= test lets waitedMillisecs reach
			// 20250, so the worst case is 81 sleeps before giving up.
			while (!Current.Applications.ContainsKey(appName) && waitedMillisecs <= 20000) // wait 20s max
			{
				Thread.Sleep(250);
				waitedMillisecs += 250;
			}
			DBSystemLog.WriteToLogFile(true, "APILog.log", "WaitUntilApplicationsPopulate waited " + waitedMillisecs + "ms, AppCount now: " + Current.AppCount);
		}

		public bool TryCheckApplicationExists(string appName)
		{
			if (Current.Applications.ContainsKey(appName) == false)
			{
				// could not find app in system
				// a new app could have been installed since the system has started
				if (ApplicationList.ListApplicationsFileSystem().ContainsKey(appName) == false)
				{
					// there is no app that could be found that maps to appName
					return false;
				}

				// reload apps
				DBSystemLog.WriteToLogFile(true, "APILog.log", "TryCheckApplicationExists Could not find " + appName + " - Reloading Applications");
				this.WaitUntilApplicationsPopulate(appName);
				if (Current.Applications.ContainsKey(appName) == false) // timeout occurred most likely, add it
				{
					// Only this app's entry is added, so the other apps keep their contexts and
					// callbacks, and the second poll finds it at once.
					this.AddApplicationContext(appName);
					this.WaitUntilApplicationsPopulate(appName);
				}

				if (Current.Applications.ContainsKey(appName) == false)
				{
					// If polling never filled the entry, a context with no callback is added
					// directly, so a folder found on disk ends in true unless another thread
					// removes it meanwhile.
					this.AddApplicationContext(appName);
				}

				if (Current.Applications.ContainsKey(appName) == true)
				{
					return true;
				}
			}
			else
			{
				return true;
			}

			return false;
		}
	}
}
