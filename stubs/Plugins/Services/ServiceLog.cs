// Helper for the service stand-ins (not a plug-in itself): writes the parameters they log as {key=value, ...}.
using System.Collections.Generic;

internal static class ServiceLog
{
    public static string Pairs<TValue>(IEnumerable<KeyValuePair<string, TValue>> parameters)
    {
        List<string> pairs = new List<string>();
        if (parameters != null)
        {
            foreach (KeyValuePair<string, TValue> pair in parameters)
            {
                pairs.Add(pair.Key + "=" + pair.Value);
            }
        }
        return "{" + string.Join(", ", pairs) + "}";
    }
}
