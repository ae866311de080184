/*
 * Decides whether an exception or HRESULT matters: only zero and the sharing-violation HRESULT
 * count as ignorable.
 */
using System;
using System.Runtime.InteropServices;

namespace Symeza.Sync {
	internal static class ExceptionChecker {
		internal static bool IsImportant(Exception e) {
			// A null exception is never important.
			return e != null && IsImportant(Marshal.GetHRForException(e));
		}

		internal static bool IsImportant(int hResultError) {
			//HRESULTs that can be ignored
			//ERROR_SHARING_VIOLATION = 0x80070020
			//NO_ERROR = 0
			if (unchecked((int)0x80070020) == hResultError || hResultError == 0) {
				return false;
			} else {
				return true;
			}
		}
	}
}
