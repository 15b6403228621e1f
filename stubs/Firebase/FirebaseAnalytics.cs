// Stand-in for Firebase Analytics: records the events logged as "name k=v ...".
using System.Collections.Generic;
using System.Linq;

namespace Firebase.Analytics
{
    public class Parameter
    {
        internal readonly string Text;

        public Parameter(string parameterName, string parameterValue) => Text = parameterName + "=" + parameterValue;

        public Parameter(string parameterName, long parameterValue) => Text = parameterName + "=" + parameterValue;
    }

    public static class FirebaseAnalytics
    {
        /// <summary>Every event logged, in order (host side).</summary>
        public static readonly List<string> Logged = new List<string>();

        public static void LogEvent(string name, string parameterName, string parameterValue) => LogEvent(name, new Parameter(parameterName, parameterValue));

        /// <summary>
        /// Only records the text in Logged, unlike Firebase, which sends the event to Analytics.
        /// </summary>
        public static void LogEvent(string name, params Parameter[] parameters) => Logged.Add(string.Join(" ", new[] { name }.Concat(parameters.Select(p => p.Text))));
    }
}
