// Stand-in for ink's Story, reading a story's compiled JSON: the root container's named knots and their named
// stitches. ChoosePathString("knot" or "knot.stitch") gathers that container's '^' text in order (nested
// containers included, "\n" ending a line, "<>" glue joining lines, plain "->" diverts to a named path
// followed, a printed variable written out with its value) up to "done"/"end", and Continue hands the lines out
// one by one. Global variables start from the story's "global decl". Choices, conditions and logic of the ink
// language are not run.
using System.Collections.Generic;
using System.Text;
using System.Text.Json.Nodes;

namespace Ink.Runtime
{
    public class Story
    {
        readonly JsonArray root;
        readonly List<string> lines = new List<string>();
        int next;
        StringBuilder stringValue;

        public VariablesState variablesState { get; private set; }
        public string currentText { get; private set; }

        public bool canContinue
        {
            get { return next < lines.Count; }
        }

        /// <summary>
        /// Unlike ink, which reads the JSON's inkVersion and throws when it is missing or newer
        /// than it supports, this stub never looks at the version.
        /// </summary>
        public Story(string json)
        {
            JsonNode doc = JsonNode.Parse(json);
            root = doc["root"] as JsonArray;
            if (root == null) throw new StoryException("The story JSON has no root container.");
            variablesState = new VariablesState();
            JsonArray decl = Named(root, "global decl");
            if (decl != null) ReadDeclarations(decl);
        }

        /// <summary>
        /// Every line is worked out here, so printed variables take their values at this call,
        /// whereas ink evaluates content as each Continue runs.
        /// </summary>
        public void ChoosePathString(string path)
        {
            lines.Clear();
            next = 0;
            stringValue = null;
            JsonArray container = Find(path);
            // A knot with no content of its own runs into its first stitch.
            JsonObject named = NamedContents(container);
            if (container.Count == 1 && named != null)
            {
                foreach (KeyValuePair<string, JsonNode> pair in named)
                {
                    if (!pair.Key.StartsWith("#") && pair.Value is JsonArray first)
                    {
                        container = first;
                        break;
                    }
                }
            }
            StringBuilder line = new StringBuilder();
            Gather(container, line, new Stack<object>(), 0);
            EndLine(line);
        }

        public string Continue()
        {
            if (next >= lines.Count) throw new StoryException("Can't continue - should check canContinue before calling Continue.");
            currentText = lines[next++];
            return currentText;
        }

        JsonArray Find(string path)
        {
            JsonArray container = Resolve(path);
            if (container == null) throw new StoryException("Content at path not found: " + path);
            return container;
        }

        JsonArray Resolve(string path)
        {
            JsonArray container = root;
            foreach (string part in path.Split('.'))
            {
                if (container == null) break;
                container = Named(container, part);
            }
            return container;
        }

        // The named sub-containers of a container sit in a dictionary at its end.
        static JsonObject NamedContents(JsonArray container) =>
            container.Count > 0 ? container[container.Count - 1] as JsonObject : null;

        static JsonArray Named(JsonArray container, string name) => NamedContents(container)?[name] as JsonArray;

        // Returns false once "done" or "end" is met.
        bool Gather(JsonArray container, StringBuilder line, Stack<object> eval, int depth)
        {
            if (depth > 64) return false;
            foreach (JsonNode node in container)
            {
                if (node is JsonArray inner)
                {
                    if (!Gather(inner, line, eval, depth + 1)) return false;
                }
                else if (node is JsonObject obj)
                {
                    if (obj["VAR?"] != null) eval.Push(variablesState[(string)obj["VAR?"]]);
                    else if (obj["->"] != null && obj["c"] == null && obj["var"] == null)
                    {
                        string target = (string)obj["->"];
                        JsonArray to = target.StartsWith(".") ? null : Resolve(target);
                        if (to == null) continue;
                        Gather(to, line, eval, depth + 1);
                        return false;
                    }
                }
                else if (node is JsonValue value)
                {
                    object v = Value(value);
                    string s = v as string;
                    if (s == null) eval.Push(v);
                    else if (s.StartsWith("^")) (stringValue ?? line).Append(s, 1, s.Length - 1);
                    else if (s == "str") stringValue = new StringBuilder();
                    else if (s == "/str" && stringValue != null)
                    {
                        eval.Push(stringValue.ToString());
                        stringValue = null;
                    }
                    else if (s == "\n") EndLine(line);
                    else if (s == "<>" && line.Length == 0 && lines.Count > 0)
                    {
                        line.Append(lines[lines.Count - 1].TrimEnd('\n'));
                        lines.RemoveAt(lines.Count - 1);
                    }
                    else if (s == "out" && eval.Count > 0) line.Append(eval.Pop());
                    else if (s == "/ev") eval.Clear();
                    else if (s == "done" || s == "end") return false;
                }
            }
            return true;
        }

        // Blank lines are not handed out.
        void EndLine(StringBuilder line)
        {
            if (line.ToString().Trim().Length > 0) lines.Add(line.ToString() + "\n");
            line.Clear();
        }

        void ReadDeclarations(JsonArray decl)
        {
            object last = null;
            foreach (JsonNode node in decl)
            {
                if (node is JsonObject obj && obj["VAR="] != null) variablesState[(string)obj["VAR="]] = last;
                else if (node is JsonValue value)
                {
                    object v = Value(value);
                    string s = v as string;
                    if (s == null) last = v;
                    else if (s.StartsWith("^")) last = s.Substring(1);
                }
            }
        }

        static object Value(JsonValue value)
        {
            string str;
            int i;
            float f;
            bool b;
            if (value.TryGetValue(out str)) return str;
            if (value.TryGetValue(out b)) return b;
            if (value.TryGetValue(out i)) return i;
            if (value.TryGetValue(out f)) return f;
            return value.ToString();
        }
    }
}
