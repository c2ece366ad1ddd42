/*
 * Declares a one-method contract for writing a detail string to a log file.
 */
namespace LoggingManager
{
    public interface ILogging
	{
		void LogToFile(string strDetails);
	}
}
