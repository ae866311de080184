using Symeza.Proom.ClientApi;
using System;

namespace Symeza.Sync.Proom
{
	public class ProomConnection
	{
		static Connection _Connection;
		static ConnectionSettings _Settings;

		/// <summary>
		/// Keeps one connection per process in static fields; a new one is built on first use, on
		/// forceCreate or when the settings differ.
		/// </summary>
		public static Connection Create(ConnectionSettings settings, bool forceCreate = false)
		{
			if (forceCreate || SettingsChanged(settings) || _Connection == null)
			{
				CreateConnection(settings);
			}
			return _Connection;
		}

		private static void CreateConnection(ConnectionSettings settings)
		{
			if (_Connection != null)
			{
				_Connection.Dispose();
			}
			try
			{
				_Connection = Symeza.Proom.ClientApi.Connection.Create(settings);
			}
			catch (NotCompatibleException exc)
			{
				throw new InvalidOperationException(exc.GetMessage());
			}
			// Stores a clone, so later edits to the caller's settings object still count as a
			// change on the next call.
			_Settings = settings.Clone() as ConnectionSettings;
		}

		static bool SettingsChanged(ConnectionSettings settings)
		{
			if (_Settings == null)
			{
				return settings != null;
			}
			
			// Fills in the locale on the caller's object before comparing; this runs only after a
			// first connection exists.
			if(String.IsNullOrEmpty(settings.Locale))
			{
				settings.Locale = "de";
			}

			return !_Settings.Equals(settings);
		}
	}

	public static class NotCompatibleExceptionExtension
	{
		public static string GetMessage(this NotCompatibleException exc)
		{
			if (exc != null)
			{
				if (exc.Url != null && exc.ApplicationKey != null)
				{
					return String.Format(LocalResources.Messages.NotCompatible,
										exc.Url);
				}
				else
					return exc.Message;
			}
			else
				return "invalid call if GetMessage on NotCompatibleException ";
		}
	}
}
