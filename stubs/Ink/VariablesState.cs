// Stand-in for ink's VariablesState: the story's global variables by name, starting from the values the story
// declares.
using System.Collections.Generic;

namespace Ink.Runtime
{
    public class VariablesState
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public object this[string variableName]
        {
            get
            {
                object value;
                return values.TryGetValue(variableName, out value) ? value : null;
            }
            set { values[variableName] = value; }
        }
    }
}
