/*
 * Receives error reports: a control's status code and message, or a sender's exception.
 */
using System;

namespace TalroRix  
{
	public interface ITalroRixErrorCatcher 
	{
		void ProcessErrorCode(string strControl, int nStatusCode, string strMessage);
		void ProcessException(object objSender, Exception exception);
	}
}
