using System;
namespace LandeRa.Log
{
	/// <summary>
	/// Interface définissant les primitives du manager de log du Manager Experience
	/// </summary>
	public interface ILogger
	{
        void Debug(string message);
        void Info(string message);
        void Warning(string message, Exception ex = null);
        void Error(string message, Exception ex = null);
	}
}
