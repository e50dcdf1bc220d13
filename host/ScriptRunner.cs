// Reads the user's command script and plays it on the stand-in engine.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Pointer = StandIn.Pointer;
using StandIn;
using UnityEngine;

namespace Host
{
    public class ScriptRunner
    {
        readonly TextWriter output;

        public ScriptRunner(TextWriter output) { this.output = output; }

        /// <summary>
        /// Each line is trimmed, and blank lines and # comments are skipped. A failing line is
        /// reported as "! line: message" and counted while the run continues, so the result is 0
        /// only when no line threw, else 1.
        /// </summary>
        public int Run(TextReader script)
        {
            string line;
            int errors = 0;
            while ((line = script.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                try { Execute(line); }
                catch (Exception e) { errors++; output.WriteLine("! " + line + ": " + e.Message); }
            }
            return errors == 0 ? 0 : 1;
        }

        public void Execute(string line)
        {
            // A null separator splits on whitespace, and the count of 2 keeps the rest as one
            // argument. For example, "print Canvas/A Timings.AttemptTime" gives "print" and
            // "Canvas/A Timings.AttemptTime".
            string[] words = line.Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries);
            string arg = words.Length > 1 ? words[1].Trim() : "";
            switch (words[0])
            {
                case "wait": Engine.Run(float.Parse(arg, CultureInfo.InvariantCulture)); break;
                // A refused click is only reported, not thrown, so Run does not count it as an
                // error; the engine steps either way.
                case "click":
                    if (!Pointer.Click(Find(arg))) output.WriteLine("> " + arg + " is not clickable: " + Pointer.LastReason);
                    Engine.Step();
                    break;
                // down enters before pressing and up releases before exiting. hold and release
                // below change key state without stepping the engine.
                case "down": Pointer.Enter(Find(arg)); Pointer.Down(Find(arg)); Engine.Step(); break;
                case "up": Pointer.Up(Find(arg)); Pointer.Exit(Find(arg)); Engine.Step(); break;
                case "key": Keys.Press(Key(arg)); Engine.Step(); break;
                case "hold": Keys.Hold(Key(arg)); break;
                case "release": Keys.Release(Key(arg)); break;
                case "print": output.WriteLine("> " + arg + " = " + Print(arg)); break;
                default: throw new ArgumentException("unknown command " + words[0]);
            }
        }

        /// <summary>
        /// Names match case-insensitively; an unknown name throws from Enum.Parse and Run counts it
        /// as an error.
        /// </summary>
        static KeyCode Key(string name) => (KeyCode)Enum.Parse(typeof(KeyCode), name, true);

        public static GameObject Find(string path)
        {
            GameObject go = GameObject.Find(path);
            // GameObject.Find sees active objects only: an inactive one is found under its nearest active ancestor.
            string[] parts = path.Split('/');
            // Example: for "Canvas/RacingUI/Timings" with RacingUI inactive, i = 2 tries
            // "Canvas/RacingUI" and fails, then i = 1 finds "Canvas" and searches
            // "RacingUI/Timings" below it. The first segment is never searched below anything, so
            // it must be active.
            for (int i = parts.Length - 1; go == null && i > 0; i--)
            {
                GameObject above = GameObject.Find(string.Join("/", parts, 0, i));
                Transform below = above ? above.transform.Find(string.Join("/", parts, i, parts.Length - i)) : null;
                if (below) go = below.gameObject;
            }
            if (go == null) throw new ArgumentException("no object at " + path);
            return go;
        }

        public static string Print(string arg)
        {
            int space = arg.LastIndexOf(' ');
            // The member form needs a dot after the last space, as in "Canvas/Timings
            // Timings.AttemptTime.text". The first component whose type name equals the part
            // before the first dot is read, then each further part as a field or property.
            if (space > 0 && arg.IndexOf('.', space) > space)
            {
                GameObject target = Find(arg.Substring(0, space));
                string[] parts = arg.Substring(space + 1).Split('.');
                object value = target.GetComponents<Component>().FirstOrDefault(c => c.GetType().Name == parts[0]);
                if (value == null) throw new ArgumentException("no " + parts[0] + " on " + target.name);
                for (int i = 1; i < parts.Length; i++) value = Member(value, parts[i]);
                return Show(value);
            }
            // Otherwise TextMeshPro text wins over a UI Text, and an object with neither prints
            // its activeInHierarchy state.
            GameObject go = Find(arg);
            var tmp = go.GetComponent<TMPro.TMP_Text>();
            if (tmp != null) return tmp.text;
            var text = go.GetComponent<UnityEngine.UI.Text>();
            if (text != null) return text.text;
            return go.activeInHierarchy ? "active" : "inactive";
        }

        // A field or property of that name (any access) on the value or its base types.
        static object Member(object value, string name)
        {
            if (value == null) throw new ArgumentException("no member " + name + " on null");
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
            // Base types are walked one by one because GetField on a derived type does not return
            // a base type's private fields. At each level a field is preferred over a property.
            for (Type t = value.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo field = t.GetField(name, flags);
                if (field != null) return field.GetValue(value);
                PropertyInfo property = t.GetProperty(name, flags);
                if (property != null) return property.GetValue(value);
            }
            throw new ArgumentException("no member " + name + " on " + value.GetType().Name);
        }

        static string Show(object value)
        {
            if (value == null) return "null";
            // Unity's bool test makes a destroyed object print null. Strings are kept out of the
            // list case because they enumerate as chars.
            if (value is UnityEngine.Object o) return o ? o.name : "null";
            if (value is IFormattable f) return f.ToString(null, CultureInfo.InvariantCulture);
            if (value is System.Collections.IEnumerable list && !(value is string))
                return "[" + string.Join(", ", list.Cast<object>().Select(Show)) + "]";
            return value.ToString();
        }
    }
}
