/*
 * Application-level exception for DbView errors; the constructors pass an optional message and
 * optional inner system exception to ApplicationException.
 */
using System;

namespace DbView
{
	/// <summary>
	/// Summary description for DbViewApplicationException.
	/// </summary>
	public class DbViewApplicationException : System.ApplicationException
	{
		public DbViewApplicationException()
		{
		}

		public DbViewApplicationException(string message)
			: base(message)
		{
		}

		public DbViewApplicationException(string message, System.SystemException InnerException)
			: base(message, InnerException)
		{
		}
	}
}
