/*
 * Renders a log record as "level: message (source)", lowercasing level names at or below 30 and
 * using Root when the record has no name.
 */
using System;
using Zenmetor.Plugins.ALogging;
using Logger=Zenmetor.Plugins.ALogging.ALogging;

public class Formatter : Logging.IFormatter
{
	public string Format(ref Logging.LogRecord record)
	{
		string	msg	= Logging.SimpleFormatter.FormatMessage(record.Format, record.Args);
		
		string levelName = Logging.GetLevelName(record.Level);
		if (record.Level <= 30)
		{
			levelName = levelName.ToLower();
		}
		
		string sourceName = string.IsNullOrEmpty(record.Name) ? "Root" : record.Name;
		
		return  string.Format("{0}: ", levelName)
			   + string.Format("{0} ({1})", msg, sourceName);
	}
}
