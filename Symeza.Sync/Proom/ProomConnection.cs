using Symeza.Proom.ClientApi;
using System;
using System.Collections.Generic;

namespace Symeza.Sync.Proom
{
	public class ProomConnection
	{
		// One connection per server and login: the service runs one provider per account.
		static readonly Dictionary<string, Connection> _Connections = new Dictionary<string, Connection>();

		/// <summary>
		/// Keeps one connection per server and login in a static table; a new one is built on first
		/// use, on forceCreate or when the settings differ.
		/// </summary>
		public static Connection Create(ConnectionSettings settings, bool forceCreate = false)
		{
			lock (_Connections)
			{
				Connection connection;
				if (forceCreate || !_Connections.TryGetValue(Key(settings), out connection) || SettingsChanged(connection.Settings, settings))
				{
					connection = CreateConnection(settings);
				}
				return connection;
			}
		}

		/// <summary>
		/// Runs a call on the settings' connection; when the server no longer knows the session
		/// (401, e.g. after a restart) logs in again once and repeats it. state is the call's outcome.
		/// </summary>
		internal static T Call<T>(ConnectionSettings settings, Func<Connection, T> call, out MethodResultState state)
		{
			var connection = Create(settings);
			var result = call(connection);
			if (connection.LastMethodResultState.HttpStatus == 401)
			{
				connection = Create(settings, true);
				if (connection.IsLoggedIn)
				{
					result = call(connection);
				}
			}
			state = connection.LastMethodResultState;
			return result;
		}

		/// <summary>
		/// Logs the settings' connection out and forgets it.
		/// </summary>
		internal static void Close(ConnectionSettings settings)
		{
			lock (_Connections)
			{
				Connection connection;
				if (_Connections.TryGetValue(Key(settings), out connection))
				{
					_Connections.Remove(Key(settings));
					connection.Dispose();
				}
			}
		}

		private static Connection CreateConnection(ConnectionSettings settings)
		{
			Close(settings);
			Connection connection;
			try
			{
				connection = Symeza.Proom.ClientApi.Connection.Create(settings);
			}
			catch (NotCompatibleException exc)
			{
				throw new InvalidOperationException(exc.GetMessage());
			}
			// The connection keeps a clone of the settings, so later edits to the caller's settings
			// object still count as a change on the next call.
			_Connections[Key(settings)] = connection;
			return connection;
		}

		static string Key(ConnectionSettings settings)
		{
			return settings.Url + "|" + settings.Login;
		}

		static bool SettingsChanged(ConnectionSettings stored, ConnectionSettings settings)
		{
			// Fills in the locale on the caller's object before comparing; this runs only after a
			// first connection exists.
			if(String.IsNullOrEmpty(settings.Locale))
			{
				settings.Locale = "de";
			}

			return !stored.Equals(settings);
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
