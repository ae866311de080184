/*
 * Supplies fixed connection values: a local server address, a login name and a password.
 */
using System;

namespace Symeza.Sync.Proom
{
	class LoginInformation
	{
		internal Uri Uri
		{
			get { return new Uri("http://localhost/Proom12"); }
		}

		internal string Login
		{
			get { return "demo-user"; }
		}

		internal string Password
		{
			get { return "<password>"; }
		}
	}
}
