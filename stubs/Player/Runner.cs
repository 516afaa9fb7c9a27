// Stand-in for the Unity player (not Unity's code): runs frames and reads scripted input.
using System;
using System.Globalization;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace Player
{
    /// <summary>
    /// Executes the player script of DESIGN.md §3, one command a line: wait, press, hold, axis,
    /// type, click and screen. Frames run at a fixed Step of game time.
    /// </summary>
    public class Runner
    {
        public const float Step = 1f / 30f;

        readonly TextWriter output;

        public Runner(WorldScript world, TextWriter output)
        {
            World = world;
            this.output = output;
        }

        public WorldScript World { get; private set; }

        /// <summary>True once the game has called Application.Quit; further lines are ignored.</summary>
        public bool Ended { get; private set; }

        public void Run(string script)
        {
            Run(new StringReader(script ?? string.Empty));
        }

        public void Run(TextReader script)
        {
            string line;
            while (!Ended && (line = script.ReadLine()) != null)
                Execute(line);
        }

        public void Execute(string line)
        {
            if (Ended || line == null)
                return;
            string text = line.TrimEnd('\r', '\n').TrimStart();
            int space = text.IndexOf(' ');
            string command = space < 0 ? text : text.Substring(0, space);
            if (command == "type")
            {
                // The rest of the line is the text as written, '#' included.
                Type(space < 0 ? string.Empty : text.Substring(space + 1));
                return;
            }
            int hash = text.IndexOf('#');
            if (hash >= 0)
                text = text.Substring(0, hash);
            text = text.Trim();
            if (text.Length == 0)
                return;
            space = text.IndexOf(' ');
            command = space < 0 ? text : text.Substring(0, space);
            string rest = space < 0 ? string.Empty : text.Substring(space + 1).Trim();
            string name;
            float number;

            switch (command)
            {
                case "wait":
                    if (!TryNumber(rest, out number))
                        break;
                    Frames(number);
                    return;
                case "press":
                    if (rest.Length == 0)
                        break;
                    InputState.Press(rest);
                    Frames(1);
                    return;
                case "hold":
                    if (!SplitNumber(rest, out name, out number))
                        break;
                    InputState.Hold(name, true);
                    Frames(number);
                    InputState.Hold(name, false);
                    return;
                case "axis":
                    if (!SplitNumber(rest, out name, out number))
                        break;
                    InputState.SetAxis(name, number);
                    return;
                case "click":
                    if (rest.Length == 0)
                        break;
                    Click(rest);
                    return;
                case "screen":
                    if (rest.Length != 0)
                        break;
                    Screen();
                    return;
            }
            output.WriteLine("unknown command: " + line.Trim());
        }

        static bool TryNumber(string text, out float value)
        {
            return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>"NAME WITH SPACES 1.5": the last word is the number.</summary>
        static bool SplitNumber(string text, out string name, out float value)
        {
            int last = text.LastIndexOf(' ');
            name = last < 0 ? string.Empty : text.Substring(0, last).Trim();
            value = 0;
            return name.Length > 0 && TryNumber(text.Substring(last + 1), out value);
        }

        /// <summary>Frames for the given seconds of game time: round(seconds / Step).</summary>
        void Frames(float seconds)
        {
            Frames((int)Math.Round(seconds / (double)Step));
        }

        /// <summary>
        /// Each frame advances game time by the fixed Step, whereas the Unity player's frame time
        /// follows the machine's frame rate.
        /// </summary>
        void Frames(int count)
        {
            for (int i = 0; i < count && !Ended; i++)
            {
                Engine.Frame(Step);
                if (Engine.QuitRequested)
                    Ended = true;
            }
        }

        /// <summary>
        /// Sets the field's whole text at once, whereas in the Unity player text reaches a focused
        /// field key by key.
        /// </summary>
        void Type(string text)
        {
            EventSystem events = EventSystem.current;
            GameObject selected = events != null ? events.currentSelectedGameObject : null;
            InputField field = selected != null ? selected.GetComponent<InputField>() : null;
            if (field != null)
                field.text = text;
            else
                output.WriteLine("type: no focused input field");
        }

        /// <summary>Left or right click on the first shown menu row whose text starts with the given text.</summary>
        void Click(string rest)
        {
            float x = 100;
            int last = rest.LastIndexOf(' ');
            string side = last < 0 ? string.Empty : rest.Substring(last + 1);
            if (side == "left" || side == "right")
            {
                x = side == "left" ? 100 : 600;
                rest = rest.Substring(0, last).TrimEnd();
            }
            foreach (GameObject go in Engine.AllObjects)
            {
                if (go == null || !go.activeInHierarchy)
                    continue;
                Text label = go.GetComponent<Text>();
                if (label == null || label.text == null || !label.text.StartsWith(rest, StringComparison.Ordinal))
                    continue;
                IPointerClickHandler handler = null;
                foreach (MonoBehaviour behaviour in go.GetComponents<MonoBehaviour>())
                    if (behaviour is IPointerClickHandler)
                    {
                        handler = (IPointerClickHandler)behaviour;
                        break;
                    }
                if (handler == null)
                    continue;
                // The click goes straight to the handler found on the labelled object, whereas the
                // Unity event system finds the object by raycasting from the pointer position;
                // here the position only carries the left or right choice.
                var data = new PointerEventData(EventSystem.current)
                {
                    pressPosition = new Vector2(x, 300),
                    position = new Vector2(x, 300),
                };
                var enter = handler as IPointerEnterHandler;
                if (enter != null)
                    enter.OnPointerEnter(data);
                handler.OnPointerClick(data);
                Frames(1);
                return;
            }
            output.WriteLine("click: no row '" + rest + "'");
        }

        /// <summary>Every text shown, one line each as "object: text", then "--".</summary>
        void Screen()
        {
            foreach (GameObject go in Engine.AllObjects)
            {
                if (go == null || !go.activeInHierarchy)
                    continue;
                Text text = go.GetComponent<Text>();
                if (text != null)
                    Show(go, text.text);
                TextMeshProUGUI tmp = go.GetComponent<TextMeshProUGUI>();
                if (tmp != null)
                    Show(go, tmp.text);
                TextMesh mesh = go.GetComponent<TextMesh>();
                if (mesh != null)
                    Show(go, mesh.text);
                InputField input = go.GetComponent<InputField>();
                if (input != null)
                    Show(go, input.text);
            }
            output.WriteLine("--");
        }

        void Show(GameObject go, string text)
        {
            if (string.IsNullOrEmpty(text))
                return;
            output.WriteLine(go.name + ": " + text.Replace("\r\n", "\n").Replace('\r', '\n').Replace("\n", " | "));
        }
    }
}
