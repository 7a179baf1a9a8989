/*
 * Exception that can carry an array of extra values in its public data field alongside the
 * message.
 */
using System;

namespace PRIVIVAN.Model
{
	public class RPGException : Exception 
	{
		public object[] data;
		
		public RPGException()
			:base() 
		{}
		
		public RPGException (string message) 
			: base(message)
		{}
		
		/// <summary>
		/// Only this constructor fills data; the other constructors leave it null.
		/// </summary>
		public RPGException (string message, params object[] _data) 
			: base(message)
		{
			data = _data;   
		}
		
		public RPGException (string message, Exception innerException) 
			: base(message, innerException)
		{}
	}
}
