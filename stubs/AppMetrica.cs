// Stand-in for the AppMetrica analytics plugin (AppMetrica.Instance.ReportEvent): sends nothing
// anywhere; it prints each event with its parameters as JSON on standard output and keeps it in
// `reported`.
using System;
using System.Collections.Generic;

public class AppMetrica
{
	public static readonly AppMetrica Instance = new AppMetrica();

	/// <summary>Every event reported so far, oldest first.</summary>
	public static List<KeyValuePair<string, Dictionary<string, object>>> reported = new List<KeyValuePair<string, Dictionary<string, object>>>();

	public void ReportEvent(string message, Dictionary<string, object> parameters)
	{
		reported.Add(new KeyValuePair<string, Dictionary<string, object>>(message, parameters));
		Console.WriteLine("AppMetrica: " + message + " " + JSON.JsonEncode(parameters));
	}
}
