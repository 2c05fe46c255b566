// Stand-in for the maker's template engine.
using System.Collections.Generic;

namespace Bingo.Infrastructure.Template
{
    public static class TemplateFiller
    {
        // Replaces each {name} in the text with the parameter of that name.
        public static string Fill(string text, IDictionary<string, string> parameters)
        {
            foreach (KeyValuePair<string, string> parameter in parameters)
            {
                text = text.Replace("{" + parameter.Key + "}", parameter.Value);
            }
            return text;
        }
    }
}
